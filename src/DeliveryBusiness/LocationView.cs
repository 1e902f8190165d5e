/*
 * Data carrier holding a list of event keys together with a single EventView.
 */
using System.Collections.Generic;

namespace DeliveryBusiness
{
    public class LocationView
    {
        public List<int> EventPks { get; set; }
        public EventView EventView { get; set; }
    }
}
