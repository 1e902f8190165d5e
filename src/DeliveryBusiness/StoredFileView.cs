/*
 * Describes one file stored against an event and a staff member, giving its filename, its kind and
 * its contents.
 */
namespace DeliveryBusiness
{
    public class StoredFileView
    {
        public int EventId { get; set; }
        public int StaffId { get; set; }
        public string Filename { get; set; }
        public StoredFileType StoredFileType { get; set; }
        /// <summary>
        /// The file's bytes, base64 encoded.
        /// </summary>
        public string Data { get; set; }
    }
}
