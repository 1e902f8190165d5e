/*
 * Data carrier for a staff member: a numeric id and a name.
 */
namespace DeliveryBusiness
{
    public class StaffView
    {
        public int StaffId { get; set; }
        public string Name { get; set; }
    }
}
