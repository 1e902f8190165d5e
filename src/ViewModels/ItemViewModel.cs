/*
 * Holds a bindable collection of order items plus one item image for a Xamarin.Forms page,
 * notifying listeners when either changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DeliveryBusiness;
using Xamarin.Forms;

namespace FusionClientApp.ViewModels
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<ItemView> Items { get; private set; }

        public ItemViewModel()
        {
            Items = new ObservableCollection<ItemView>();
        }

        public string LocalizedSampleProperty
        {
            get { return LocalizedStrings.SampleProperty; }
        }

        /// <summary>
        /// Refills the existing collection in place, so bindings to Items keep the same instance,
        /// and each Clear and Add raises its own change notification. A null argument leaves the
        /// list untouched, while an empty one clears it.
        /// </summary>
        public void LoadData(IEnumerable<ItemView> data)
        {
            if (data == null) return;
            Items.Clear();
            foreach (var i in data)
                Items.Add(i);
        }

        ImageSource _OrderItemImage;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the same image is assigned again.
        /// </summary>
        public ImageSource OrderItemImage
        {
            get { return _OrderItemImage; }
            set
            {
                _OrderItemImage = value;
                NotifyPropertyChanged("OrderItemImage");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
