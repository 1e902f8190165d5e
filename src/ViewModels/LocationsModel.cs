/*
 * Builds the bindable lists for the delivery screen from events fetched by
 * DeliveryInfo.GetCustomerEvents, splitting them into a today and a future section by start date.
 * LoadData requests the events and DataLoaded turns each into a DeliveryInfoView for
 * App.TodaysDeliveries and an ItemView for the screen. Each section keeps a master list in load
 * order beside the displayed collection in its TodayAndFutureItemView. Sort, SearchTextChanged and
 * RestoreItems rewrite only the displayed collection of the section chosen by isTodayEvents.
 * DataLoaded must run before those three, since they dereference the section views it creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FusionClientApp.Models;
using System.ComponentModel;
using DeliveryBusiness;
using ItemView = FusionClientApp.Models.ItemView;

namespace FusionClientApp.ViewModels
{
    public class LocationsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to Ascending, the first enum value; together with _currentSort it decides
        /// whether a repeated Sort call flips the order.
        /// </summary>
        private ListSortDirection _sortDirection;
        /// <summary>
        /// Starts as Time, so the very first Sort(SortType.Time) counts as a repeat of an ascending
        /// time sort and produces descending order.
        /// </summary>
        private SortType _currentSort = SortType.Time;
        private IEnumerable<ItemView> _originalViews;
        private ObservableCollection<TodayAndFutureItemView> _TodayAndFutureItemsList;
        private TodayAndFutureItemView _TodayItemView;
        private TodayAndFutureItemView _FutureItemView;
        private bool _searchMode;
        /// <summary>
        /// Chooses which section Sort, RestoreItems and SearchTextChanged act on; DataLoaded sets
        /// it back to true.
        /// </summary>
        private bool _isTodayEvents = true;
        public ObservableCollection<TodayAndFutureItemView> TodayAndFutureItemsList
        {
            get
            {
                return _TodayAndFutureItemsList;
            }
            set
            {
                _TodayAndFutureItemsList = value;
                this.NotifyPropertyChanged("TodayAndFutureItemsList");
            }
        }
        public bool isTodayEvents
        {
            get
            {
                return _isTodayEvents;
            }
            set
            {
                _isTodayEvents = value;
                this.NotifyPropertyChanged("isTodayEvents");
            }
        }
        /// <summary>
        /// Master list of today's items in load order; DataLoaded fills it, and search and restore
        /// read from it without changing it.
        /// </summary>
        public ObservableCollection<ItemView> TodayItems { get; private set; }
        public TodayAndFutureItemView TodayItemView
        {
            get
            {
                return _TodayItemView;
            }
            set
            {
                _TodayItemView = value;
                this.NotifyPropertyChanged("TodayItemView");
            }
        }
        public ObservableCollection<ItemView> FutureItems { get; private set; }
        public TodayAndFutureItemView FutureItemView
        {
            get
            {
                return _FutureItemView;
            }
            set
            {
                _FutureItemView = value;
                this.NotifyPropertyChanged("FutureItemView");
            }
        }
        /// <summary>
        /// SearchTextChanged reads the SearchMode of the section view, not this property.
        /// </summary>
        public bool SearchMode
        {
            get
            {
                return _searchMode;
            }
            set
            {
                if (_searchMode != value)
                {
                    _searchMode = value;
                    this.NotifyPropertyChanged("SearchMode");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public LocationsModel()
        {
            TodayAndFutureItemsList = new ObservableCollection<TodayAndFutureItemView>();
            this.TodayItems = new ObservableCollection<ItemView>();
            this.FutureItems = new ObservableCollection<ItemView>();
        }

        /// <summary>
        /// Set true only after a non-null event list has been processed, so a failed or null fetch
        /// lets LoadData try again.
        /// </summary>
        public bool IsDataLoaded { get; private set; }

        public async void LoadData()
        {
            if (!this.IsDataLoaded)
            {
                // GetCustomerEvents invokes DataLoaded only on success; on failure it records
                // DeliveryInfo.ErrorMsg and returns without calling back.
                await DeliveryInfo.GetCustomerEvents(DataLoaded);
            }
        }

        public void DataLoaded(IEnumerable<EventModel> data)
        {
            // A null list is ignored, leaving earlier data and IsDataLoaded untouched.
            if (data != null)
            {
                // The shared delivery list is rebuilt from scratch, while TodayItems and
                // FutureItems are only appended to, so they hold a single load only if this body
                // runs once per model.
                App.TodaysDeliveries.Clear();
                // Fresh section views are created on each load, replacing any earlier ones and
                // raising change notifications for both properties.
                TodayItemView = new TodayAndFutureItemView();
                TodayItemView.Title = "deliver today";
                FutureItemView = new TodayAndFutureItemView();
                FutureItemView.Title = "future events";
                foreach (EventModel item in data)
                {
                    var deliveryInfo = new DeliveryInfoView()
                    {
                        Customer = item.EventName,
                        Location = item.Location.TrimOrDefault(),
                        EventId = item.EventId,
                        RoomPk = item.Delivery.RoomPk,
                        Type = item.Delivery.Type,
                    };
                    // The delivery Type code picks which onsite time, driver id and driver name
                    // apply: E uses the Equipment fields, F the Food fields and P the Pickup
                    // fields.
                    switch (deliveryInfo.Type)
                    {
                        case "E":
                            deliveryInfo.OnSite = item.Delivery.EquipmentOnsite;
                            deliveryInfo.DriverId = item.Delivery.EquipmentDriverId.ToString();
                            if (!string.IsNullOrEmpty(item.Delivery.EquipmentDriver))
                            {
                                deliveryInfo.DriverName = item.Delivery.EquipmentDriver;
                            }
                            else
                            {
                                deliveryInfo.DriverName = "";
                            }
                            break;
                        case "F":
                            deliveryInfo.OnSite = item.Delivery.FoodOnsite;
                            deliveryInfo.DriverId = item.Delivery.FoodDriverId.ToString();
                            if (!string.IsNullOrEmpty(item.Delivery.FoodDriver))
                            {
                                deliveryInfo.DriverName = item.Delivery.FoodDriver;
                            }
                            else
                            {
                                deliveryInfo.DriverName = "";
                            }
                            break;
                        case "P":
                            deliveryInfo.OnSite = item.Delivery.PickupOnsite;
                            deliveryInfo.DriverId = item.Delivery.PickupDriverId.ToString();
                            if (!string.IsNullOrEmpty(item.Delivery.PickupDriver))
                            {
                                deliveryInfo.DriverName = item.Delivery.PickupDriver;
                            }
                            else
                            {
                                deliveryInfo.DriverName = "";
                            }
                            break;
                        // Any other code keeps an empty driver name and leaves OnSite and DriverId
                        // unset.
                        default:
                            deliveryInfo.DriverName = "";
                            break;
                    }
                    App.TodaysDeliveries.Add(deliveryInfo);

                    var location = new ItemView();
                    location.DriverName = deliveryInfo.DriverName;
                    location.Id = item.Delivery.RoomPk ?? 0;
                    location.LineOne = item.Location.TrimOrDefault();
                    location.LineTwo = item.EventName;
                    location.Status = item.Status;
                    location.Type = item.Delivery.Type;
                    // Repeats the Type choice for the displayed item; an unknown code leaves
                    // OnSite at its default.
                    switch (location.Type)
                    {
                        case "E":
                            location.OnSite = item.Delivery.EquipmentOnsite;
                            break;
                        case "F":
                            location.OnSite = item.Delivery.FoodOnsite;
                            break;
                        case "P":
                            location.OnSite = item.Delivery.PickupOnsite;
                            break;
                    }
                    // Driver name, OnSite with the "t" short-time pattern of the current culture,
                    // then the type code; a date-time OnSite of 14:30 with an empty driver name
                    // and Type F reads " - 2:30 PM F" under en-US.
                    location.LineThree = string.Format("{0} - {1:t} {2}", location.DriverName, location.OnSite, location.Type);

                    // Events without a start time stay in App.TodaysDeliveries but appear in
                    // neither section.
                    if (item.EventStart != null)
                    {
                        // Compares calendar dates in local time: an event starting tomorrow goes
                        // to future, while one starting today or on any earlier day goes to today.
                        if (item.EventStart.Value.Date > DateTime.Now.Date)
                        {
                            FutureItems.Add(location);
                            FutureItemView.TodayAndFutureItems.Add(location);
                        }
                        else
                        {
                            TodayItems.Add(location);
                            TodayItemView.TodayAndFutureItems.Add(location);

                        }
                    }
                }
                IsDataLoaded = true;
                // Today's view is added first and the future view second, so they sit in that
                // order in the combined list.
                TodayAndFutureItemsList.Add(TodayItemView);
                TodayAndFutureItemsList.Add(FutureItemView);
                // Resets the active section to today after each load.
                isTodayEvents = true;
            }
        }

        /// <summary>
        /// Sorts the displayed items of the active section; repeating the current key toggles
        /// direction, and a different key starts ascending, so Customer three times gives
        /// ascending, descending, ascending.
        /// </summary>
        public void Sort(SortType sortBy)
        {

            // ToList snapshots the items because the LINQ ordering below is lazy and runs only
            // after the displayed collection is cleared; it holds whatever is displayed, so
            // sorting after a search keeps just the matches.
            IEnumerable<ItemView> sortedList = isTodayEvents ? TodayItemView.TodayAndFutureItems.ToList() :
                FutureItemView.TodayAndFutureItems.ToList();
            switch (sortBy)
            {
                case SortType.Customer:
                    // Customer ordering uses LineOne, the trimmed location text, with OnSite
                    // breaking ties; the descending branch keeps _currentSort since it already
                    // matches.
                    if (_currentSort == SortType.Customer && _sortDirection == ListSortDirection.Ascending)
                    {
                        sortedList = sortedList.OrderByDescending(e => e.LineOne).ThenByDescending(e => e.OnSite);
                        _sortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sortedList = sortedList.OrderBy(e => e.LineOne).ThenBy(e => e.OnSite);
                        _sortDirection = ListSortDirection.Ascending;
                        _currentSort = SortType.Customer;
                    }
                    break;
                case SortType.Driver:
                    if (_currentSort == SortType.Driver && _sortDirection == ListSortDirection.Ascending)
                    {
                        sortedList = sortedList.OrderByDescending(e => e.DriverName).ThenByDescending(e => e.OnSite);
                        _sortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sortedList = sortedList.OrderBy(e => e.DriverName).ThenBy(e => e.OnSite);
                        _sortDirection = ListSortDirection.Ascending;
                        _currentSort = SortType.Driver;
                    }
                    break;
                case SortType.Time:
                    if (_currentSort == SortType.Time && _sortDirection == ListSortDirection.Ascending)
                    {
                        sortedList = sortedList.OrderByDescending(e => e.OnSite).ThenByDescending(e => e.DriverName);
                        _sortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sortedList = sortedList.OrderBy(e => e.OnSite).ThenBy(e => e.DriverName);
                        _sortDirection = ListSortDirection.Ascending;
                        _currentSort = SortType.Time;
                    }
                    break;
                default:
                    throw new ArgumentException("sortBy", "Invalid sortBy");
            }

            // Refills the same collection instance instead of replacing it, so anything bound to
            // it sees the new order through its change notifications.
            if (isTodayEvents)
            {
                TodayItemView.TodayAndFutureItems.Clear();
                foreach (ItemView location in sortedList)
                {
                    TodayItemView.TodayAndFutureItems.Add(location);
                }
            }
            else
            {
                FutureItemView.TodayAndFutureItems.Clear();
                foreach (ItemView location in sortedList)
                {
                    FutureItemView.TodayAndFutureItems.Add(location);
                }
            }
        }

        /// <summary>
        /// Undoes any sort or search on the active section by copying its master list back in load
        /// order.
        /// </summary>
        public void RestoreItems()
        {
            try
            {
                if (isTodayEvents)
                {
                    TodayItemView.TodayAndFutureItems.Clear();
                    foreach (ItemView location in this.TodayItems)
                    {
                        TodayItemView.TodayAndFutureItems.Add(location);
                    }
                }
                else
                {
                    FutureItemView.TodayAndFutureItems.Clear();
                    foreach (ItemView location in this.FutureItems)
                    {
                        FutureItemView.TodayAndFutureItems.Add(location);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Filters the active section to items whose LineOne starts with the text, ignoring case
        /// under the current culture, and does nothing unless that section's view has SearchMode
        /// set. It rebuilds from the master list each time, discarding any sort; "ma" keeps "Main
        /// Hall" and "MAPLE Room", and an empty string matches every item.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            if (isTodayEvents)
            {
                if (TodayItemView.SearchMode)
                {
                    this.TodayItemView.TodayAndFutureItems.Clear();
                    foreach (ItemView location in this.TodayItems)
                    {
                        if (location.LineOne.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.TodayItemView.TodayAndFutureItems.Add(location);
                        }
                    }
                }
            }
            else
            {
                if (FutureItemView.SearchMode)
                {
                    this.FutureItemView.TodayAndFutureItems.Clear();
                    foreach (ItemView location in this.FutureItems)
                    {
                        if (location.LineOne.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                        {
                            this.FutureItemView.TodayAndFutureItems.Add(location);
                        }
                    }
                }
            }
        }
    }
}
