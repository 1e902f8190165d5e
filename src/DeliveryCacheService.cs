using System.Collections.Generic;
using DeliveryBusiness;

namespace FusionClientApp
{
    /// <summary>
    /// Keeps the loaded deliveries by event id and delivery type, so a page opened again shows at once.
    /// </summary>
    public class DeliveryCacheService
    {
        private readonly Dictionary<string, DeliveryView> _deliveries = new Dictionary<string, DeliveryView>();

        public void Add(DeliveryView delivery)
        {
            _deliveries[Key(delivery.EventId, delivery.Type)] = delivery;
        }

        public DeliveryView Retreive(int eventId, string type)
        {
            DeliveryView delivery;
            return _deliveries.TryGetValue(Key(eventId, type), out delivery) ? delivery : null;
        }

        private static string Key(int eventId, string type)
        {
            return eventId + ":" + type;
        }
    }
}
