/*
 * Loads customer events through DeliveryInfo.GetCustomerEvents, turns each into an ItemView and
 * files it as past, today or future by comparing its start date with the local current date. Each
 * group is held twice: a list kept in load order (PastItems, TodayItems, FutureItems) and a
 * displayed collection inside a TodayAndFutureItemView that Sort, SearchTextChanged and
 * RestoreItems rewrite. CarouselEventsPosition is cast to IsTodayPastFuture, which chooses the
 * group those three methods act on. DataLoaded has to run before any of them, because they
 * dereference the views it creates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FusionClientApp.Models;
using DeliveryBusiness;
using ItemView = FusionClientApp.Models.ItemView;

namespace FusionClientApp.ViewModels
{
    public class DeliveriesModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Together with _currentSort this decides whether a repeated sort on the same key flips
        /// direction. Its default is Ascending (the enum's zero value), so with _currentSort
        /// starting at Time the first Sort(SortType.Time) gives descending order.
        /// </summary>
        private ListSortDirection _sortDirection;
        private IEnumerable<ItemView> _originalViews;
        private ObservableCollection<TodayAndFutureItemView> _TodayAndFutureItemsList;
        private IsTodayPastFuture _IsTodayPastFuture;
        private TodayAndFutureItemView _TodayItemView;
        private TodayAndFutureItemView _FutureItemView;
        private TodayAndFutureItemView _PastItemView;
        private int _CarouselEventsPosition;
        private bool _searchMode;
        /// <summary>
        /// Holds the three group views that feed the carousel; DataLoaded replaces it on each
        /// successful load.
        /// </summary>
        public ObservableCollection<TodayAndFutureItemView> TodayAndFutureItemsList {
            get { return _TodayAndFutureItemsList; }
            set {
                _TodayAndFutureItemsList = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The setter raises no PropertyChanged; the value is normally changed through
        /// CarouselEventsPosition.
        /// </summary>
        public IsTodayPastFuture IsTodayPastFuture {
            get { return _IsTodayPastFuture; }
            set {_IsTodayPastFuture = value; }
        }

        /// <summary>
        /// Today's events in load order; restore and search rebuild the displayed list from it.
        /// Replacing it raises no notification.
        /// </summary>
        public ObservableCollection<ItemView> TodayItems { get; private set; }

        public TodayAndFutureItemView TodayItemView {
            get { return _TodayItemView; }
            set {
                _TodayItemView = value;
                NotifyPropertyChanged("TodayItemView");
            }
        }

        public ObservableCollection<ItemView> FutureItems { get; private set; }

        public TodayAndFutureItemView FutureItemView {
            get { return _FutureItemView; }
            set {
                _FutureItemView = value;
                NotifyPropertyChanged("FutureItemView");
            }
        }

        public ObservableCollection<ItemView> PastItems { get; private set; }

        public TodayAndFutureItemView PastItemView {
            get { return _PastItemView; }
            set {
                _PastItemView = value;
                NotifyPropertyChanged("PastItemView");
            }
        }

        /// <summary>
        /// The page index is cast to IsTodayPastFuture only when it actually changes; on Android a
        /// "SetCarouselItemsPosition" message is also sent through MessagingCenter.
        /// </summary>
        public int CarouselEventsPosition
        {
            get { return _CarouselEventsPosition; }
            set {
                if (value != _CarouselEventsPosition)
                {
                    _CarouselEventsPosition = value;

                    // The number is reinterpreted as an enum value, so a position matching no
                    // defined member leaves the switch statements in Sort, RestoreItems and
                    // SearchTextChanged with no matching case.
                    IsTodayPastFuture = (IsTodayPastFuture)_CarouselEventsPosition;

                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                    {
                        Xamarin.Forms.MessagingCenter.Send<DeliveriesModel>(this, "SetCarouselItemsPosition");
                    }
                }
                // Raised outside the change check, so bindings hear about the position even when
                // the same value is set again.
                NotifyPropertyChanged("CarouselEventsPosition");
            }
        }

        /// <summary>
        /// Notifies only on a real change. SearchTextChanged reads the SearchMode of each group
        /// view, not this one.
        /// </summary>
        public bool SearchMode {
            get { return _searchMode; }
            set
            {
                if (_searchMode != value) { _searchMode = value; NotifyPropertyChanged(); }
            }
        }

        SortType _currentSort = SortType.Time;

        String _sampleProperty = "Sample Runtime Property Value";

        public DeliveriesModel()
        {
        }

        public String SampleProperty
        {
            get
            {
                return _sampleProperty;
            }
            set
            {
                if (value != _sampleProperty)
                {
                    _sampleProperty = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public String LocalizedSampleProperty
        {
            get
            {
                return LocalizedStrings.SampleProperty;
            }
        }

        /// <summary>
        /// Set only by DataLoaded and only for non-null data; once true, LoadData no longer
        /// fetches.
        /// </summary>
        public Boolean IsDataLoaded { get; set; }

        /// <summary>
        /// The caller cannot await this; results come back through DataLoaded, passed in as the
        /// callback.
        /// </summary>
        public async void LoadData()
        {
            if (!IsDataLoaded)
            {
                await DeliveryInfo.GetCustomerEvents(DataLoaded);
            }
        }

        /// <summary>
        /// Null data changes nothing and leaves IsDataLoaded false, so a later LoadData call
        /// fetches again.
        /// </summary>
        public void DataLoaded(IEnumerable<EventModel> data)
        {
            if (data != null)
            {
                // Fresh collections on every load, so loading again replaces earlier items instead
                // of adding to them.
                TodayAndFutureItemsList = new ObservableCollection<TodayAndFutureItemView>();
                TodayItems = new ObservableCollection<ItemView>();
                FutureItems = new ObservableCollection<ItemView>();
                PastItems = new ObservableCollection<ItemView>();

                TodayItemView = new TodayAndFutureItemView();
                TodayItemView.Title = "events today";

                FutureItemView = new TodayAndFutureItemView();
                FutureItemView.Title = "future events";

                PastItemView = new TodayAndFutureItemView();
                PastItemView.Title = "past events";

                foreach (var d in data)
                {
                    var item = new ItemView();
                    item.Id = d.EventId;
                    item.LineOne = d.EventName;
                    item.LineTwo = d.Location.TrimOrDefault();
                    item.Status = d.Status;
                    item.Type = d.Delivery.Type;
                    // Only types E, F and P choose an on-site time and driver; any other type
                    // leaves OnSite and DriverName at their ItemView defaults.
                    switch (item.Type)
                    {
                        case "E":
                            item.OnSite = d.Delivery.EquipmentOnsite;                            
                            item.DriverName = d.Delivery.EquipmentDriver.TrimOrDefault();
                            break;
                        case "F":
                            item.OnSite = d.Delivery.FoodOnsite;                            
                            item.DriverName = d.Delivery.FoodDriver.TrimOrDefault();
                            break;
                        case "P":
                            item.OnSite = d.Delivery.PickupOnsite;                            
                            item.DriverName = d.Delivery.PickupDriver.TrimOrDefault();
                            break;
                    }

                    // {1:t} is the culture's short time; for example, driver "Driver1", on-site
                    // 14:30 and type F give "Driver1, Delivery Time - 2:30 PM F" under en-US.
                    item.LineFour = string.Format("{0}, Delivery Time - {1:t} {2}",
                        item.DriverName, item.OnSite, item.Type);

                    // Events with no start are mapped but joined to no group, so they never
                    // appear.
                    if (d.EventStart.HasValue) {
                        // In a .NET custom format "/" becomes the current culture's date
                        // separator.
                        item.LineThree = string.Format("Event Date: {0}", d.EventStart.Value.Date.ToString("MM/dd/yyyy"));
                        
                        DateTime eventStart = d.EventStart.Value;
                        // Only the dates are compared, so time of day does not matter: a start at
                        // 23:00 today counts as today, one at 00:01 tomorrow as future.
                        if (eventStart.Date > DateTime.Now.Date)
                        {
                            FutureItems.Add(item);
                            FutureItemView.TodayAndFutureItems.Add(item);
                        }
                        else if (eventStart.Date == DateTime.Now.Date)
                        {
                            TodayItems.Add(item);
                            TodayItemView.TodayAndFutureItems.Add(item);
                        }
                        else
                        {
                            PastItems.Add(item);
                            PastItemView.TodayAndFutureItems.Add(item);
                        }
                    }
                }

                IsDataLoaded = true;

                // The order past, today, future sets each group's carousel page, so position 1 is
                // today's page.
                TodayAndFutureItemsList.Add(PastItemView);
                TodayAndFutureItemsList.Add(TodayItemView);                
                TodayAndFutureItemsList.Add(FutureItemView);
                
                // Set after the list is filled so the carousel moves to today's page, which also
                // sets IsTodayPastFuture when the position changes.
                CarouselEventsPosition = 1;
            }
        }

        public void Sort(SortType sortBy)
        {
            // Each ToList copies the displayed items. The later OrderBy is deferred and only runs
            // during the foreach after Clear, so without the copy it would read an empty
            // collection.
            IEnumerable<ItemView> eventsToSort = null;
            switch (IsTodayPastFuture)
            {
                case IsTodayPastFuture.Past:
                    eventsToSort = PastItemView.TodayAndFutureItems.ToList();
                    break;
                case IsTodayPastFuture.Today:
                    eventsToSort = TodayItemView.TodayAndFutureItems.ToList();
                    break;
                case IsTodayPastFuture.Future:
                    eventsToSort = FutureItemView.TodayAndFutureItems.ToList();
                    break;
            }
            // Choosing the current key while ascending flips to descending; any other case sorts
            // ascending and records the key. For example, Customer three times gives ascending,
            // descending, ascending. The descending branch leaves _currentSort as it is because it
            // already equals the key.
            switch (sortBy)
            {
                case SortType.Customer:
                    if (_currentSort == SortType.Customer && _sortDirection == ListSortDirection.Ascending)
                    {
                        // Ties on the main key are broken by the second key in the same direction.
                        eventsToSort = eventsToSort.OrderByDescending(e => e.LineOne).ThenByDescending(e => e.OnSite);
                        _sortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        eventsToSort = eventsToSort.OrderBy(e => e.LineOne).ThenBy(e => e.OnSite);
                        _sortDirection = ListSortDirection.Ascending;
                        _currentSort = SortType.Customer;
                    }
                    break;
                case SortType.Driver:
                    if (_currentSort == SortType.Driver && _sortDirection == ListSortDirection.Ascending)
                    {
                        eventsToSort = eventsToSort.OrderByDescending(e => e.DriverName).ThenByDescending(e => e.OnSite);
                        _sortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        eventsToSort = eventsToSort.OrderBy(e => e.DriverName).ThenBy(e => e.OnSite);
                        _sortDirection = ListSortDirection.Ascending;
                        _currentSort = SortType.Driver;
                    }
                    break;
                case SortType.Time:
                    if (_currentSort == SortType.Time && _sortDirection == ListSortDirection.Ascending)
                    {
                        eventsToSort = eventsToSort.OrderByDescending(e => e.OnSite).ThenByDescending(e => e.DriverName);
                        _sortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        eventsToSort = eventsToSort.OrderBy(e => e.OnSite).ThenBy(e => e.DriverName);
                        _sortDirection = ListSortDirection.Ascending;
                        _currentSort = SortType.Time;
                    }
                    break;
                default:
                    // Unknown SortType values throw before any displayed collection is touched.
                    throw new ArgumentException("sortBy", "Invalid sortBy");
            }

            // The sorted copy goes back into the same group it came from. Because the source was
            // the displayed contents, a list filtered by search stays filtered after sorting.
            switch (IsTodayPastFuture)
            {
                case IsTodayPastFuture.Past:
                    PastItemView.TodayAndFutureItems.Clear();
                    foreach (var e in eventsToSort)
                    {
                        PastItemView.TodayAndFutureItems.Add(e);
                    }
                    break;
                case IsTodayPastFuture.Today:
                    TodayItemView.TodayAndFutureItems.Clear();
                    foreach (var e in eventsToSort)
                    {
                        TodayItemView.TodayAndFutureItems.Add(e);
                    }
                    break;
                case IsTodayPastFuture.Future:
                    FutureItemView.TodayAndFutureItems.Clear();
                    foreach (var e in eventsToSort)
                    {
                        FutureItemView.TodayAndFutureItems.Add(e);
                    }
                    break;
            }
        }

       /// <summary>
        /// Give original Order to current displayed views
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void RestoreItems()
        {
            // Rebuilds the displayed collection from the load-order list, undoing both sorting and
            // search filtering for the current group.
            try
            {
                switch (IsTodayPastFuture)
                {
                    case IsTodayPastFuture.Past:
                        PastItemView.TodayAndFutureItems.Clear();
                        foreach (var e in PastItems)
                        {
                            PastItemView.TodayAndFutureItems.Add(e);
                        }
                        break;
                    case IsTodayPastFuture.Today:
                        TodayItemView.TodayAndFutureItems.Clear();
                        foreach (var e in TodayItems)
                        {
                            TodayItemView.TodayAndFutureItems.Add(e);
                        }

                        break;
                    case IsTodayPastFuture.Future:
                        FutureItemView.TodayAndFutureItems.Clear();
                        foreach (var e in FutureItems)
                        {
                            FutureItemView.TodayAndFutureItems.Add(e);
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Does nothing unless the current group's view is in search mode. It filters the full
        /// load-order list rather than what is shown, so deleting characters widens the results
        /// again. Results come in load order, dropping any earlier sort, and empty text matches
        /// every item because StartsWith("") is true.
        /// </summary>
        public void SearchTextChanged(string text)
        {
            switch (IsTodayPastFuture)
            {   
                case IsTodayPastFuture.Past:
                    if (PastItemView.SearchMode)
                    {
                        PastItemView.TodayAndFutureItems.Clear();
                        foreach (var e in PastItems)
                        {
                            // Prefix match on LineOne, the event name, ignoring case under the
                            // current culture.
                            if (e.LineOne.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                PastItemView.TodayAndFutureItems.Add(e);
                            }
                        }
                    }
                    break;
                case IsTodayPastFuture.Today:
                    if (TodayItemView.SearchMode)
                    {
                        TodayItemView.TodayAndFutureItems.Clear();
                        foreach (var e in TodayItems)
                        {
                            if (e.LineOne.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                TodayItemView.TodayAndFutureItems.Add(e);
                            }
                        }
                    }

                    break;
                case IsTodayPastFuture.Future:
                    if (FutureItemView.SearchMode)
                    {
                        FutureItemView.TodayAndFutureItems.Clear();
                        foreach (var e in FutureItems)
                        {
                            if (e.LineOne.StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                FutureItemView.TodayAndFutureItems.Add(e);
                            }
                        }
                    }

                    break;
            }
        }
        /// <summary>
        /// INotifyPropertyChanged implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the property name when a setter calls with no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
        {
            // Copying the handler first means a subscriber leaving between the null check and the
            // call cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
