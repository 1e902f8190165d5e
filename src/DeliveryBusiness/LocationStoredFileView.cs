using System.Collections.Generic;

namespace DeliveryBusiness
{
    public class LocationStoredFileView
    {
        /// <summary>
        /// One pair a delivery: the event id and the delivery type.
        /// </summary>
        public List<Pair<int, string>> EventInfo { get; set; }
        public StoredFileView StoredFileView { get; set; }
    }
}
