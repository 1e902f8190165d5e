/*
 * One ordered item of an event, with the contract notes shown for the customer to accept.
 */
namespace FusionClientApp.Models
{
    public class OrderItemModel
    {
        public int ItemPk { get; set; }
        public string Description { get; set; }
        public string ContractNotes { get; set; }
        public int Quantity { get; set; }
    }
}
