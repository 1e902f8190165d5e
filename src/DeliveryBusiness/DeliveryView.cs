/*
 * Data carrier for the full view of one delivery: event and contact details, the address as
 * separate text fields, instructions, status, weight and coordinates.
 */
namespace DeliveryBusiness
{
    public class DeliveryView
    {
        public int EventId { get; set; }
        public string EventName { get; set; }
        public string Location { get; set; }
        public string Room { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// EventStart and TimeStart are plain text, not DateTime, so they keep whatever format they
        /// are given.
        /// </summary>
        public string EventStart { get; set; }
        public string TimeStart { get; set; }
        public string InCharge { get; set; }
        public string Phone { get; set; }
        public string Type { get; set; }
        public string DriverName { get; set; }
        public string Instructions { get; set; }
        public DeliveryStatus Status { get; set; }
        public decimal Weight { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longtitude { get; set; }
    }
}
