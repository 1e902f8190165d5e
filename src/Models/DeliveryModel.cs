/*
 * Holds one event's delivery details. It keeps a separate on-site time, driver name and driver id
 * for each of three deliveries, and three timestamps per prefix group.
 */
using System;

namespace FusionClientApp.Models
{
    public class DeliveryModel
    {
        /// <summary>
        /// "E" equipment, "F" food, "P" pickup.
        /// </summary>
        public string Type { get; set; }
        public int? RoomPk { get; set; }
        public AddressModel Address { get; set; }
        public DateTime? EquipmentOnsite { get; set; }
        public DateTime? FoodOnsite { get; set; }
        public DateTime? PickupOnsite { get; set; }
        public string EquipmentDriver { get; set; }
        public string FoodDriver { get; set; }
        public string PickupDriver { get; set; }
        /// <summary>
        /// Driver ids are nullable, so a delivery with no driver assigned holds null rather than 0.
        /// </summary>
        public int? EquipmentDriverId { get; set; }
        public int? FoodDriverId { get; set; }
        public int? PickupDriverId { get; set; }
        /// <summary>
        /// Each of the Eq, Fd and Pu groups records leave, arrive and complete times; an unset step
        /// stays null.
        /// </summary>
        public DateTime? EqActLeave { get; set; }
        public DateTime? EqActArrive { get; set; }
        public DateTime? EqActComplete { get; set; }
        public DateTime? FdActLeave { get; set; }
        public DateTime? FdActArrive { get; set; }
        public DateTime? FdActComplete { get; set; }
        public DateTime? PuActLeave { get; set; }
        public DateTime? PuActArrive { get; set; }
        public DateTime? PuActComplete { get; set; }
    }
}
