/*
 * Covers the events screens. DeliveriesPage shows a carousel of past, today and future pages, with
 * sort, search, pending-contract and menu controls. LocationsPage groups stops per day and opens
 * the details for a stop. Tests sign in, read the view model's item lists and carousel rows, and
 * tap the named controls through AppDriver. FirstLines turns a carousel page into its LineOne
 * texts for comparisons. MoveCarouselTo changes the shown page, because the sort buttons act only
 * on the page currently shown.
 */
using System.Linq;
using System.Threading.Tasks;
using FusionClientApp.Models;
using FusionClientApp.Views;
using Xamarin.Forms;
using Xunit;

namespace FusionClientApp.Tests
{
    public class EventsTests
    {
        /// <summary>
        /// Reads the first visible line of each item, in the page's current order.
        /// </summary>
        static string[] FirstLines(TodayAndFutureItemView page) => page.TodayAndFutureItems.Select(i => i.LineOne).ToArray();

        /// <summary>
        /// Sets both the current item and the position to the same index, so the carousel reports
        /// one consistent page.
        /// </summary>
        static void MoveCarouselTo(DeliveriesPage page, int position)
        {
            var carousel = page.FindByName<CarouselView>("CarouselEvents");
            carousel.CurrentItem = page.ViewModel.TodayAndFutureItemsList[position];
            carousel.Position = position;
        }

        [Fact]
        public async Task EventsPageShowsTheCustomersEventsByDayAndOpensOnToday()
        {
            await using var driver = await AppDriver.SignedInAsync();
            var page = (DeliveriesPage)driver.CurrentPage;
            var model = page.ViewModel;

            // The events page has three carousel pages in a fixed order, and it opens on index 1,
            // today's page.
            Assert.Equal(new[] { "past events", "events today", "future events" }, model.TodayAndFutureItemsList.Select(p => p.Title));
            Assert.Equal(new[] { "Acme Spring Picnic" }, FirstLines(model.PastItemView));
            Assert.Equal(new[] { "Acme Board Meeting", "Acme Board Meeting", "Acme Training Day" }, FirstLines(model.TodayItemView));
            Assert.Equal(new[] { "Acme Winter Gala", "Acme Sales Kickoff" }, FirstLines(model.FutureItemView));
            Assert.Equal(1, page.FindByName<CarouselView>("CarouselEvents").Position);

            // Row 2 is the third of today's rows. Its second label is the location, and its fourth
            // label starts with the driver name and the delivery time.
            var row = AppDriver.Rows(AppDriver.Find<ListView>(AppDriver.CarouselPage(page.FindByName<CarouselView>("CarouselEvents"), model.TodayItemView)))[2];
            var lines = AppDriver.Descendants(row).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Equal("Acme Annex", lines[1]);
            Assert.StartsWith("Lee Brown, Delivery Time - ", lines[3]);

            // With the carousel on the future page at index 2, the customer sort puts the future
            // events in name order, while today's list keeps its order.
            MoveCarouselTo(page, 2);
            driver.Tap(page, "customer");
            Assert.Equal(new[] { "Acme Sales Kickoff", "Acme Winter Gala" }, FirstLines(model.FutureItemView));
            Assert.Equal(new[] { "Acme Board Meeting", "Acme Board Meeting", "Acme Training Day" }, FirstLines(model.TodayItemView));
        }

        [Fact]
        public async Task SortStacksSortTheCurrentPageAndReverseOnASecondTap()
        {
            await using var driver = await AppDriver.SignedInAsync();
            var page = (DeliveriesPage)driver.CurrentPage;
            var today = page.ViewModel.TodayItemView;

            // The first driver tap gives 1004, 1002, 1003. The second tap sorts the other way,
            // which yields 1002, 1003, 1004 and not a plain reversal of the list.
            driver.Tap(page, "driver");
            Assert.Equal(new[] { 1004, 1002, 1003 }, today.TodayAndFutureItems.Select(i => i.Id));
            driver.Tap(page, "driver");
            Assert.Equal(new[] { 1002, 1003, 1004 }, today.TodayAndFutureItems.Select(i => i.Id));
            // The time and customer buttons also flip direction on each tap. Event 1004 (Training
            // Day) moves from last place to first.
            driver.Tap(page, "time");
            Assert.Equal(1004, today.TodayAndFutureItems.Last().Id);
            driver.Tap(page, "time");
            Assert.Equal(1004, today.TodayAndFutureItems.First().Id);
            driver.Tap(page, "customer");
            Assert.Equal("Acme Training Day", today.TodayAndFutureItems.Last().LineOne);
            driver.Tap(page, "customer");
            Assert.Equal("Acme Training Day", today.TodayAndFutureItems.First().LineOne);

            // The locations page has its own customer sort over four stops. Ascending order puts
            // "Acme Annex" first and "Riverside Park" last, and a second tap reverses this.
            var locations = await driver.OpenLocationsAsync();
            var stops = locations.ViewModel.TodayItemView.TodayAndFutureItems;
            driver.Tap(locations, "customer");
            Assert.Equal(new[] { "Acme Annex", "Acme Tower", "Acme Tower", "Riverside Park" }, stops.Select(i => i.LineOne));
            driver.Tap(locations, "customer");
            Assert.Equal(new[] { "Riverside Park", "Acme Tower", "Acme Tower", "Acme Annex" }, stops.Select(i => i.LineOne));
        }

        [Fact]
        public async Task SearchKeepsThePrefixAndTheSearchStackRestores()
        {
            await using var driver = await AppDriver.SignedInAsync();
            var page = (DeliveriesPage)driver.CurrentPage;
            var today = page.ViewModel.TodayItemView;
            // The search box on today's carousel page stays hidden until search is tapped.
            var box = AppDriver.Find<Entry>(AppDriver.CarouselPage(page.FindByName<CarouselView>("CarouselEvents"), today));
            Assert.False(box.IsVisible);

            driver.Tap(page, "search");
            Assert.True(box.IsVisible);
            // "acme t" matches only names that begin with it, ignoring case. So of today's three
            // events only the Training Day remains.
            box.Text = "acme t";
            Assert.Equal(new[] { "Acme Training Day" }, FirstLines(today));
            // Tapping search again hides the box, clears its text and brings back all three of
            // today's events.
            driver.Tap(page, "search");
            Assert.False(box.IsVisible);
            Assert.Equal("", box.Text);
            Assert.Equal(3, today.TodayAndFutureItems.Count);
        }

        [Fact]
        public async Task PendingEventsContractIsAcceptedAndTheListReloads()
        {
            await using var driver = await AppDriver.SignedInAsync();
            var page = (DeliveriesPage)driver.CurrentPage;
            var carousel = page.FindByName<CarouselView>("CarouselEvents");
            // Finds, in a row of the future page, the button that has a CommandParameter. That is
            // the status button.
            Button StatusButton(int row) => AppDriver.Find<Button>(AppDriver.Rows(AppDriver.Find<ListView>(
                AppDriver.CarouselPage(carousel, page.ViewModel.FutureItemView)))[row], b => b.CommandParameter != null);

            // Row 1 is already Confirmed, so clicking its button opens nothing and the events page
            // stays current.
            var confirmed = StatusButton(1);
            Assert.Equal("Confirmed", confirmed.Text);
            confirmed.SendClicked();
            Assert.Same(page, driver.CurrentPage);

            var pushed = driver.Pushed();
            // Row 0 is the pending event 1005, and its button pushes the contract page.
            StatusButton(0).SendClicked();
            var contract = (ClickThroughContractPage)await pushed;
            var list = AppDriver.Find<ListView>(contract);
            // The contract rows load asynchronously. Two rows with two labels each give the four
            // texts that are checked.
            await AppDriver.Until(list.TemplatedItems, () => list.TemplatedItems.Count == 2);
            var items = AppDriver.Rows(list).SelectMany(r => AppDriver.Descendants(r).OfType<Label>().Select(l => l.Text)).ToArray();
            Assert.Equal(new[] { "Three course dinner", "Final numbers due two days ahead", "Linen", "Gold" }, items);

            // Cancelling the contract keeps the status Pending, and the events list reloads until
            // IsDataLoaded.
            var popped = driver.Popped();
            driver.Tap(contract, "cancel");
            await popped;
            Assert.Equal("Pending", driver.Store.FindEvent(1005).Event.Status);
            await AppDriver.Until(page.ViewModel, () => page.ViewModel.IsDataLoaded);

            pushed = driver.Pushed();
            StatusButton(0).SendClicked();
            contract = (ClickThroughContractPage)await pushed;
            popped = driver.Popped();
            // Accepting sets the status to Confirmed in the store. The reloaded future list then
            // shows 1005 as Confirmed.
            driver.Tap(contract, "accept");
            await popped;
            Assert.Equal("Confirmed", driver.Store.FindEvent(1005).Event.Status);
            await AppDriver.Until(page.ViewModel, () => page.ViewModel.FutureItemView.TodayAndFutureItems.Any(i => i.Id == 1005 && i.Status == "Confirmed"));
        }

        [Fact]
        public async Task MenusOpenTheirPagesAndCancelGoesBack()
        {
            await using var driver = await AppDriver.SignedInAsync();
            var events = driver.CurrentPage;

            // Each pass opens the "..." menu on the events page and picks one item: settings
            // pushes SettingsPage, and display mode pushes LocationsPage. After a pick the slider
            // menu is hidden again.
            foreach (var (item, type) in new[] { ("settings", typeof(SettingsPage)), ("display mode", typeof(LocationsPage)) })
            {
                var pushed = driver.Pushed();
                driver.Tap(events, "...");
                driver.Tap(events, item);
                Assert.IsType(type, await pushed);
                Assert.False(events.FindByName<StackLayout>("stackSlider").IsVisible);
            }
            // The last push made LocationsPage current. Its own display mode pushes a
            // DeliveriesPage, and cancel pops back to it.
            var locations = driver.CurrentPage;
            var deliveries = driver.Pushed();
            driver.Tap(locations, "...");
            driver.Tap(locations, "display mode");
            Assert.IsType<DeliveriesPage>(await deliveries);

            var popped = driver.Popped();
            driver.Tap(driver.CurrentPage, "cancel");
            await popped;
            Assert.Same(locations, driver.CurrentPage);
        }

        [Fact]
        public async Task LocationsPageGroupsStopsAndOpensAStop()
        {
            await using var driver = await AppDriver.SignedInAsync();
            var locations = await driver.OpenLocationsAsync();

            var today = locations.ViewModel.TodayItemView.TodayAndFutureItems;
            // Skip(1) leaves out the first item of today's list. The other three items carry event
            // names in LineTwo.
            Assert.Equal(new[] { "Acme Board Meeting", "Acme Board Meeting", "Acme Training Day" }, today.Select(i => i.LineTwo).Skip(1));
            // A stop's third line starts with the driver name followed by " - ".
            Assert.StartsWith("Sam Carter - ", today[1].LineThree);
            Assert.Equal(new[] { "Acme Winter Gala", "Acme Sales Kickoff" }, locations.ViewModel.FutureItemView.TodayAndFutureItems.Select(i => i.LineTwo));

            var box = AppDriver.Find<Entry>(AppDriver.CarouselPage(locations.FindByName<CarouselView>("CarouselEvents"), locations.ViewModel.TodayItemView));
            driver.Tap(locations, "search");
            // "acme a" keeps only the Annex stop. Closing search brings back all four stops.
            box.Text = "acme a";
            Assert.Equal(new[] { "Acme Annex" }, today.Select(i => i.LineOne));
            driver.Tap(locations, "search");
            Assert.Equal(4, today.Count);

            var pushed = driver.Pushed();
            // Selecting a row opens its LocationDetailPage, which loads its item asynchronously.
            // This stop holds two events, 1002 and 1003.
            AppDriver.Find<ListView>(AppDriver.CarouselPage(locations.FindByName<CarouselView>("CarouselEvents"), locations.ViewModel.TodayItemView)).SelectedItem = today[1];
            var stop = (LocationDetailPage)await pushed;
            await AppDriver.Until(stop.ViewModel, () => stop.ViewModel.Item != null);
            Assert.Equal(new[] { 1002, 1003 }, stop.ViewModel.Items.Select(i => i.EventId));
        }
    }
}
