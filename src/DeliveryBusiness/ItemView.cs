/*
 * Data carrier for one ordered item: its key, description, notes and quantity.
 */
namespace DeliveryBusiness
{
    public class ItemView
    {
        public int ItemPk { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public int Quantity { get; set; }
    }
}
