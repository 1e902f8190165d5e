/*
 * Code-behind for a page that shows location items in a today carousel and a future carousel. It
 * also has a sortable, searchable list and a slide-out menu panel. Every handler works through one
 * lazily created view model, which is also the page's binding context. The carousel handler sets
 * that view model's isTodayEvents flag, and the search handlers read the flag to decide which
 * entry and which item view they act on. Most handlers catch exceptions and show the message in an
 * alert; a few rethrow instead.
 */
using FusionClientApp.Resx;
using FusionClientApp.ViewModels;
using System;
using Xamarin.Forms;
using FusionClientApp.Models;

namespace FusionClientApp.Views
{
    public partial class LocationsPage : ContentPage
    {
        /// <summary>
        /// Backing field for ViewModel, created on first access, so the bindings and the handlers
        /// share one instance.
        /// </summary>
        private LocationsModel _viewModel;
        #region Declaration
        /// <summary>
        /// These are filled from the sender in txtSearchTextChanged, not by the XAML. Each stays
        /// null until the user has typed in that entry, which is why stackSearchTapped checks for
        /// null.
        /// </summary>
        Entry txtSearchTodaysEvent, txtSearchFutureEvent;
        #endregion
        public LocationsModel ViewModel
        {
            get
            {
                // Lazy creation: the constructor's BindingContext assignment is normally the first
                // access.
                if (_viewModel == null)
                {
                    _viewModel = new LocationsModel();
                }
                return _viewModel;
            }
        }

        public LocationsPage()
        {
            try
            {
                InitializeComponent();
                // The bar is hidden because the page supplies its own title label and app bar
                // button.
                NavigationPage.SetHasNavigationBar(this, false);
                this.lblApplicationTitle.Text = LocalizedStrings.ApplicationTitle;
                // This is set after InitializeComponent so the XAML bindings resolve against the
                // same view model the handlers use.
                this.BindingContext = this.ViewModel;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }

        }

        /// <summary>
        /// Loads the data on the first appearance; IsDataLoaded keeps later appearances from reloading.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // This runs on every appearance, including returns from the detail, deliveries,
                // about and settings pages that this page pushes.
                ViewModel.LoadData();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void MainGridClicked(object sender, EventArgs e)
        {
            try
            {
                // A tap anywhere on the main grid closes the menu panel that btnAppBarClicked
                // opens.
                this.stackSlider.IsVisible = false;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void MainListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // don't do anything if we just de-selected the row.
                if (e.SelectedItem == null) { return; }
                // The as-cast gives null for any other item type, so the exception below is raised
                // and then shown as an alert by the catch.
                var selected = e.SelectedItem as FusionClientApp.Models.ItemView;

                if (selected == null)
                    throw new InvalidOperationException("MainLongListSelector.SelectedItem must be an ItemView");

                // The detail page receives the item's Id, LineTwo, OnSite and DriverName as they
                // are at the moment of selection.
                LocationDetailPage detail = new LocationDetailPage(selected.Id, selected.LineTwo, selected.OnSite, selected.DriverName);
                Navigation.PushAsync(detail, true);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void CarouselEvents_ItemSelected(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (e.CurrentItem != null)
                {
                    var selected = (TodayAndFutureItemView)e.CurrentItem;
                    if (selected != null)
                    {
                        // Only a title equal to "deliver today" (case-sensitive) selects today
                        // mode; any other title selects future mode. The search handlers rely on
                        // this flag.
                        if (selected.Title.Equals("deliver today"))
                        {
                            ViewModel.isTodayEvents = true;
                        }
                        else
                        {
                            ViewModel.isTodayEvents = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void stackCustomerSortTapped(object sender, EventArgs e)
        {
            try
            {
                ViewModel.Sort(SortType.Customer);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void stackTimeSortTapped(object sender, EventArgs e)
        {
            try
            {
                ViewModel.Sort(SortType.Time);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void stackDriverSortTapped(object sender, EventArgs e)
        {
            try
            {
                ViewModel.Sort(SortType.Driver);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void stackSearchTapped(object sender, EventArgs e)
        {
            try
            {
                // Each tap clears the entry for the current carousel, calls RestoreItems, and then
                // flips SearchMode on the matching item view. Two taps return search to its
                // starting state.
                if (ViewModel.isTodayEvents)
                {
                    if (txtSearchTodaysEvent != null)
                    {
                        txtSearchTodaysEvent.Text = String.Empty;
                    }
                    ViewModel.RestoreItems();
                    ViewModel.TodayItemView.SearchMode = !ViewModel.TodayItemView.SearchMode;

                }
                else
                {
                    if (txtSearchFutureEvent != null)
                    {
                        txtSearchFutureEvent.Text = String.Empty;
                    }
                    ViewModel.RestoreItems();
                    ViewModel.FutureItemView.SearchMode = !ViewModel.FutureItemView.SearchMode;
                }
            }
            catch(Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }

        }

        private void txtSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (ViewModel.isTodayEvents)
                {
                    // Both entries can share this handler. The field that stores the sender is
                    // chosen by isTodayEvents, not by checking which entry fired.
                    txtSearchTodaysEvent = (Entry)sender;

                    if (txtSearchTodaysEvent != null)
                    {
                        ViewModel.SearchTextChanged(txtSearchTodaysEvent.Text);
                    }
                }
                else
                {
                    txtSearchFutureEvent = (Entry)sender;
                    if (txtSearchFutureEvent != null)
                    {
                        ViewModel.SearchTextChanged(txtSearchFutureEvent.Text);
                    }
                }
            }
            catch(Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }

        private void stackCancelTapped(object sender, EventArgs e)
        {
            try
            {
                // Removes this page from the navigation stack with animation.
                Navigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void btnAppBarClicked(object sender, EventArgs e)
        {
            try
            {
                // Opening the menu animates its height from 0 to 110 over 250 ms in 16 ms steps
                // with CubicOut easing. Closing it hides the panel at once, with no animation.
                if (!stackSlider.IsVisible)
                {
                    stackSlider.IsVisible = true;
                    stackSlider.Animate("invis", (input) => stackSlider.HeightRequest = input, 0, 110, 16, 250, Easing.CubicOut);
                }
                else
                {
                    stackSlider.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void DisplayModeClicked(object sender, EventArgs e)
        {
            try
            {
                // The menu is closed before navigating, so it is hidden when the user comes back
                // to this page.
                this.stackSlider.IsVisible = false;
                Navigation.PushAsync(new DeliveriesPage(), true);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Cancel");
            }
        }
        private void aboutClicked(object sender, EventArgs e)
        {
            try
            {
                // Same pattern as DisplayModeClicked: close the menu, then push the about page.
                this.stackSlider.IsVisible = false;
                Navigation.PushAsync(new About(), true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void settingsClicked(object sender, EventArgs e)
        {
            try
            {
                // Same pattern again, pushing the settings page; exceptions here are rethrown
                // rather than shown in an alert.
                this.stackSlider.IsVisible = false;
                Navigation.PushAsync(new SettingsPage(), true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
