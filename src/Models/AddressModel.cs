/*
 * Holds a postal address as six independent string properties, with no validation, defaults or
 * behaviour of its own.
 */
namespace FusionClientApp.Models
{
    public class AddressModel
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
    }
}
