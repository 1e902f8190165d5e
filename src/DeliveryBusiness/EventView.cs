/*
 * Data carrier for one staff member's update to an event. Unlike DeliveryView, it holds the status
 * as a plain int rather than the DeliveryStatus enum.
 */
namespace DeliveryBusiness
{
    public class EventView
    {
        public int EventId { get; set; }
        public int StaffId { get; set; }
        public int DeliveryStatus { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longtitude { get; set; }
        public decimal Weight { get; set; }
        public string Note { get; set; }
        public string Type { get; set; }
    }
}
