/*
 * Holds one event as deserialized from the web service by ClickThroughContractPage: names,
 * contacts, status, its DeliveryModel and its order items.
 */
using System;
using System.Collections.Generic;

namespace FusionClientApp.Models
{
    public class EventModel
    {
        public int EventId { get; set; }
        public string EventName { get; set; }
        public string Location { get; set; }
        public DateTime? EventStart { get; set; }
        public string InCharge { get; set; }
        public string InChargePhone { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public DeliveryModel Delivery { get; set; }
        public List<OrderItemModel> OrderItems { get; set; }
    }
}
