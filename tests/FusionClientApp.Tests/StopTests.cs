/*
 * Exercises the combined stop for events 1002 and 1003 from end to end. Each test signs in through
 * AppDriver, opens the Acme Tower stop, acts on the page, then checks what reached driver.Store or
 * driver.Output. OpenStopAsync is the shared entry point, and each test disposes the driver with
 * await using. StatusSent must be called before the action that raises DeliveryStatusChanged, so
 * the raised event is not missed.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DeliveryBusiness;
using FusionClientApp.Views;
using Xamarin.Forms;
using Xunit;

namespace FusionClientApp.Tests
{
    public class StopTests
    {
        /// <summary>
        /// Signs in, opens the locations page and taps today's stop of events 1002 and 1003.
        /// </summary>
        static async Task<(AppDriver, LocationDetailPage)> OpenStopAsync(System.Action<StandInServer.Store> change = null)
        {
            var driver = await AppDriver.SignedInAsync();
            // The change runs after sign-in but before the locations page opens, so store edits
            // are in place when the stop loads.
            change?.Invoke(driver.Store);
            var locations = await driver.OpenLocationsAsync();
            var today = locations.ViewModel.TodayItemView;
            // The push task is taken before the tap so that the navigation it waits for cannot
            // happen first.
            var pushed = driver.Pushed();
            // Setting SelectedItem on the list inside today's carousel page stands for the user's
            // tap, and the row is picked by its LineOne text.
            AppDriver.Find<ListView>(AppDriver.CarouselPage(locations.FindByName<CarouselView>("CarouselEvents"), today)).SelectedItem =
                today.TodayAndFutureItems.First(i => i.LineOne == "Acme Tower");
            var stop = (LocationDetailPage)await pushed;
            // The page binds its view model only after the deliveries have loaded.
            var list = AppDriver.Find<ListView>(stop);
            // Waiting for ItemsSource keeps later lookups from running against an unbound page.
            await AppDriver.Until(list, () => list.ItemsSource != null);
            return (driver, stop);
        }

        static Task StatusSent(LocationDetailPage page)
        {
            // The returned task completes on the next DeliveryStatusChanged, with the handler
            // attached and detached through the two lambdas.
            return AppDriver.Raised(h => page.ViewModel.DeliveryStatusChanged += h, h => page.ViewModel.DeliveryStatusChanged -= h);
        }

        [Fact]
        public async Task StopListsItsDeliveriesAndIsSignedForAsOne()
        {
            // Event 1004 loses its RoomPk before the page loads, while the rows checked below
            // still hold only two deliveries.
            var (driver, stop) = await OpenStopAsync(store => store.FindEvent(1004).Event.Delivery.RoomPk = null);
            await using var _ = driver;
            // Each row becomes its label texts joined by "|", for example "Acme Board
            // Meeting|E|Sam Carter|Scheduled".
            var rows = AppDriver.Rows(AppDriver.Find<ListView>(stop)).Select(r => string.Join("|", AppDriver.Descendants(r).OfType<Label>().Select(l => l.Text)));
            Assert.Equal(new[] { "Acme Board Meeting|E|Sam Carter|Scheduled", "Acme Board Meeting|F|Sam Carter|Scheduled" }, rows);

            var pushed = driver.Pushed();
            driver.Tap(stop, "approve");
            var signature = (SignaturePage)await pushed;
            // Approving selects both of the stop's deliveries, so one signature is meant to cover
            // events 1002 and 1003.
            Assert.Equal(new[] { 1002, 1003 }, App.SelectedDeliveries.Select(d => d.EventId));

            // The two drawn points reappear in the saved data as points="10,5 30,12.5".
            AppDriver.Draw(signature, new Point(10, 5), new Point(30, 12.5));
            var signer = await driver.OverlayAsync<SignatureSignerView>(signature, "signer");
            signer.FindByName<Entry>("txtSignerName").Text = "Morgan Diaz";
            driver.Tap(signer, "Accept");

            var alert = AppDriver.Alert();
            var popped = driver.Popped();
            driver.Tap(signature, "save");
            Assert.Equal("Delivery App: Signature send successfully.", await alert);
            await popped;
            // One signature file is expected per event, with the signer's name carried in Filename
            // and the drawing held base64-encoded in Data.
            var files = driver.Store.StoredFiles.Where(f => f.StoredFileType == StoredFileType.Signature).ToList();
            Assert.Equal(new[] { 1002, 1003 }, files.Select(f => f.EventId));
            Assert.All(files, f => Assert.Equal("Morgan Diaz", f.Filename));
            Assert.Contains("points=\"10,5 30,12.5\"", Encoding.UTF8.GetString(System.Convert.FromBase64String(files[0].Data)));
        }

        [Fact]
        public async Task StopCallsAndMapsItsAddress()
        {
            var (driver, stop) = await OpenStopAsync();
            await using var _ = driver;
            driver.Tap(stop, "map");
            Assert.Contains("Maps: Acme Tower, 100 Main Street, Springfield, IL 62704, ", driver.Output);

            var pushed = driver.Pushed();
            driver.Tap(stop, "call");
            var call = await pushed;
            Assert.Equal("(555) 123-4567", call.FindByName<Entry>("txtEditCall").Text);
            driver.Tap(call, "call");
            // Tapping call in the edit page and calling CallCustomer directly should each log a
            // call, so Split yields three parts and the count is two.
            stop.ViewModel.CallCustomer();
            Assert.Equal(2, driver.Output.Split("Phone: calling (555) 123-4567 (Morgan Diaz)").Length - 1);
        }

        [Fact]
        public async Task StopWeightAndNoteGoToEachDelivery()
        {
            var (driver, stop) = await OpenStopAsync();
            await using var _ = driver;
            var sent = StatusSent(stop);
            // Entering "12.3" is expected to arrive at the server as a weight of 13.
            var weight = await driver.OverlayAsync<DetailsWeightView>(stop, "enter weight");
            weight.FindByName<Entry>("txtWeight").Text = "12.3";
            driver.Tap(weight, "done");
            await sent;

            sent = StatusSent(stop);
            var note = await driver.OverlayAsync<DetailsNoteView>(stop, "enter note");
            note.FindByName<Editor>("txtNote").Text = "Signed by reception";
            driver.Tap(note, "Accept");
            await sent;

            foreach (var id in new[] { 1002, 1003 })
            {
                var updates = driver.Store.FindEvent(id).Updates;
                // The weight produces a LoadedOnToVehicle update and the note a POD update, in
                // that order, on each event.
                Assert.Equal(new[] { DeliveryStatus.LoadedOnToVehicle, DeliveryStatus.POD }, updates.Select(u => u.Status));
                Assert.Equal(13m, updates[0].Weight);
                Assert.Equal("Signed by reception", updates[1].Note);
            }

            // With the tokens cleared, the next update comes back 401 and surfaces in ErrorMsg,
            // which Eventually polls for.
            driver.Store.Tokens.Clear();
            note = await driver.OverlayAsync<DetailsNoteView>(stop, "enter note");
            note.FindByName<Editor>("txtNote").Text = "Second note";
            driver.Tap(note, "Accept");
            await AppDriver.Eventually(() => !string.IsNullOrEmpty(stop.ViewModel.ErrorMsg));
            Assert.Equal("Problem updating event status: The remote server returned an error: (401) Unauthorized.", stop.ViewModel.ErrorMsg);
        }

        [Fact]
        public async Task StopPhotoIsStoredForEachDelivery()
        {
            var (driver, stop) = await OpenStopAsync();
            await using var _ = driver;
            var alert = AppDriver.Alert();
            driver.Tap(stop, "take photo");
            Assert.Equal("Delivery App: Photograph send successfully.", await alert);
            // The EventId > 0 filter keeps only photos tied to an event.
            Assert.Equal(new[] { 1002, 1003 }, driver.Store.StoredFiles.Where(f => f.StoredFileType == StoredFileType.Photo && f.EventId > 0).Select(f => f.EventId));
        }

        [Fact]
        public async Task StopStatusMovesEveryDeliveryForward()
        {
            var (driver, stop) = await OpenStopAsync();
            await using var _ = driver;
            // Each UpdateEventStatus call moves the stop one step, through Enroute, Arrived and
            // then Completed.
            foreach (var status in new[] { DeliveryStatus.Enroute, DeliveryStatus.Arrived, DeliveryStatus.Completed })
            {
                var sent = StatusSent(stop);
                stop.ViewModel.UpdateEventStatus();
                await sent;
                Assert.Equal(status, stop.ViewModel.Item.Status);
            }
            // A fourth call follows without waiting for a status event. The asserts then check the
            // completion stamps on both deliveries and that event 1003 holds three updates.
            stop.ViewModel.UpdateEventStatus();

            var equipment = driver.Store.FindEvent(1002).Event.Delivery;
            var food = driver.Store.FindEvent(1003).Event.Delivery;
            Assert.NotNull(equipment.EqActComplete);
            Assert.NotNull(food.FdActComplete);
            Assert.Equal(3, driver.Store.FindEvent(1003).Updates.Count);
        }
    }
}
