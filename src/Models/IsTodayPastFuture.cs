/*
 * Places a date relative to today as one of three fixed values.
 */
namespace FusionClientApp.Models
{
    public enum IsTodayPastFuture
    {
        Past = 0,
        Today = 1,
        Future = 2
    }
}
