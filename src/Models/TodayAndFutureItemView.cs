using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FusionClientApp.Models
{
    /// <summary>
    /// One page of a carousel: its title, its rows and whether its search box shows.
    /// </summary>
    public class TodayAndFutureItemView : INotifyPropertyChanged
    {
        private bool _searchMode;

        public string Title { get; set; }

        public ObservableCollection<ItemView> TodayAndFutureItems { get; } = new ObservableCollection<ItemView>();

        public bool SearchMode
        {
            get { return _searchMode; }
            set
            {
                if (_searchMode != value)
                {
                    _searchMode = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SearchMode"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
