/*
 * Delivery states with explicit numbers, so each integer value stays fixed when the state is sent
 * or stored.
 */
namespace DeliveryBusiness
{
    public enum DeliveryStatus
    {
        Scheduled = 0,
        Enroute = 1,
        Arrived = 2,
        Completed = 3,
        PartialDelivery = 4,
        UpdateWeight = 5,
        Note = 6,
        LoadedOnToVehicle = 7,
        POD = 8
    }
}
