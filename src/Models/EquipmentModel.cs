/*
 * Holds an optional photo key and an equipment address as text.
 */
namespace FusionClientApp.Models
{
    public class EquipmentModel
    {
        public int? PhotoFk { get; set; }
        public string EquipmentUrl { get; set; }
    }
}
