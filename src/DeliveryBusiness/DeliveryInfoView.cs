/*
 * Data carrier for one delivery's summary: the event, customer and location, an optional room and
 * on-site time, and the driver's id and name.
 */
using System;

namespace DeliveryBusiness
{
    public class DeliveryInfoView
    {
        public int EventId { get; set; }
        public string Customer { get; set; }
        public string Location { get; set; }
        public int? RoomPk { get; set; }
        public string Type { get; set; }
        public DateTime? OnSite { get; set; }
        public string DriverId { get; set; }
        public string DriverName { get; set; }
    }
}
