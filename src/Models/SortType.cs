/*
 * Sort orders for lists; the values are implicit and start at 0.
 */
namespace FusionClientApp.Models
{
    public enum SortType
    {
        Customer,
        Time,
        Driver
    }
}
