/*
 * Drives the event details screen through AppDriver, in the same way a user would. Each test signs
 * in, opens an event, and works its buttons, overlays and view model. It then checks what reached
 * the service store, what the driver logged, or what the page shows. OpenDetailsAsync returns the
 * driver with the opened page. StatusSent returns a task that completes when the view model raises
 * DeliveryStatusChanged. Tests create that task before the action that sends, so the handler is
 * already attached when the status goes out. Every test disposes the driver through await using.
 */
using System.Linq;
using System.Threading.Tasks;
using DeliveryBusiness;
using FusionClientApp.Views;
using Xamarin.Forms;
using Xunit;

namespace FusionClientApp.Tests
{
    public class DetailsTests
    {
        /// <summary>
        /// Signs in and opens one of today's events. App.DeliveryCache lasts the whole process, and
        /// each status sent changes the cached item, so tests that read the status use their own event.
        /// </summary>
        static async Task<(AppDriver, DetailsPage)> OpenDetailsAsync(int eventId = 1002)
        {
            var driver = await AppDriver.SignedInAsync();
            // The driver is returned along with the page because the caller owns it and disposes
            // it when the test ends.
            return (driver, await driver.OpenEventAsync(eventId));
        }

        static Task StatusSent(DetailsPage page, System.Func<bool> condition = null)
        {
            // The add and remove lambdas let Raised attach its own handler to
            // DeliveryStatusChanged and detach it later. When a condition is given, it is passed
            // on so that the wait can ignore raises that come too early.
            return AppDriver.Raised(h => page.ViewModel.DeliveryStatusChanged += h, h => page.ViewModel.DeliveryStatusChanged -= h, condition);
        }

        [Fact]
        public async Task DetailsShowTheEventAndComeFromTheCacheTheSecondTime()
        {
            // Event 1004 is used here because the test edits that event in the store, and other
            // tests must not see the edit.
            var (driver, page) = await OpenDetailsAsync(1004);
            await using var _ = driver;

            var texts = AppDriver.Descendants(page).OfType<Label>().Select(l => l.Text).ToList();
            foreach (var text in new[] { "Acme Training Day", "20 Oak Avenue", "Springfield", "Chris Young", "555-0199", "Lee Brown", "Scheduled" })
                Assert.Contains(text, texts);
            // The date is compared in MM/dd/yyyy form against today, because 1004 is one of
            // today's events.
            Assert.Contains(System.DateTime.Today.ToString("MM/dd/yyyy"), texts);

            // The in-charge name is changed only in the store after the first open. If reopening
            // still shows the old name and not the new one, the second page was built from the
            // cache and not from a new fetch.
            driver.Store.FindEvent(1004).Event.InCharge = "Changed on the service";
            // Popped is created before the cancel tap so that the pop it waits for is not missed.
            var popped = driver.Popped();
            driver.Tap(page, "cancel");
            await popped;
            page = await driver.OpenEventAsync(1004);
            Assert.Contains("Chris Young", AppDriver.Descendants(page).OfType<Label>().Select(l => l.Text));
            Assert.DoesNotContain("Changed on the service", AppDriver.Descendants(page).OfType<Label>().Select(l => l.Text));
        }

        [Fact]
        public async Task CallDialsTheContactAndMapOpensTheAddress()
        {
            var (driver, page) = await OpenDetailsAsync();
            await using var _ = driver;
            var pushed = driver.Pushed();
            driver.Tap(page, "call");
            var call = (DetailsCallPage)await pushed;
            var number = call.FindByName<Entry>("txtEditCall");
            // The stored number is shown already formatted in the call page's entry.
            Assert.Equal("(555) 123-4567", number.Text);

            // A blank number dials nothing, so no "Phone:" line appears. An edited number is
            // dialed exactly as typed, with the contact name added in parentheses.
            number.Text = " ";
            driver.Tap(call, "call");
            Assert.DoesNotContain("Phone:", driver.Output);
            number.Text = "+1 555 123 4567";
            driver.Tap(call, "call");
            Assert.Contains("Phone: calling +1 555 123 4567 (Morgan Diaz)", driver.Output);

            var popped = driver.Popped();
            driver.Tap(call, "cancel");
            await popped;
            // CallCustomer dials the event's stored number directly, without going through the
            // call page.
            page.ViewModel.CallCustomer();
            Assert.Contains("Phone: calling (555) 123-4567 (Morgan Diaz)", driver.Output);

            driver.Tap(page, "map");
            // The map button writes the full address, including postal code and country, to the
            // driver output.
            Assert.Contains("Maps: Acme Tower, 100 Main Street, Springfield, IL 62704, USA", driver.Output);
        }

        [Fact]
        public async Task WeightIsSentRoundedUpAndOnlyWhenPositive()
        {
            var (driver, page) = await OpenDetailsAsync();
            await using var _ = driver;
            async Task EnterWeight(string text)
            {
                var view = await driver.OverlayAsync<DetailsWeightView>(page, "enter weight");
                view.FindByName<Entry>("txtWeight").Text = text;
                driver.Tap(view, "done");
            }
            // The list of updates is the store's own, so reads further down see each update the
            // app sends.
            var updates = driver.Store.FindEvent(1002).Updates;

            // 12.3 goes out as 13, because the weight is rounded up.
            var sent = StatusSent(page);
            await EnterWeight("12.3");
            await sent;
            // This wait is tied to the update with weight 20, because "heavy" sends nothing. Any
            // raise that happens before 20 arrives is therefore ignored.
            sent = StatusSent(page, () => updates.Any(u => u.Weight == 20));
            await EnterWeight("heavy");
            await EnterWeight("20");
            await sent;

            // Only two updates exist: 13 from 12.3 and 20 from "20". The text that is not a number
            // added none.
            Assert.Equal(new decimal?[] { 13, 20 }, updates.Select(u => u.Weight));
            Assert.All(updates, u => Assert.Equal(DeliveryStatus.UpdateWeight, u.Status));
            // The first update carries a latitude and the signed-in user's staff id 101, along
            // with the weight.
            Assert.Equal(40.7128m, updates[0].Latitude);
            Assert.Equal(101, updates[0].StaffId);

            // Clearing the store's tokens makes the service reply 401. The view model shows that
            // as ErrorMsg, and the update count stays at 2.
            driver.Store.Tokens.Clear();
            await EnterWeight("30");
            await AppDriver.Eventually(() => !string.IsNullOrEmpty(page.ViewModel.ErrorMsg));
            Assert.Equal("Problem updating event status: The remote server returned an error: (401) Unauthorized.", page.ViewModel.ErrorMsg);
            Assert.Equal(2, updates.Count);
        }

        [Fact]
        public async Task NoteIsSentAndACancelledNoteSendsNothing()
        {
            var (driver, page) = await OpenDetailsAsync();
            await using var _ = driver;
            Task<DetailsNoteView> OpenNote() => driver.OverlayAsync<DetailsNoteView>(page, "enter note");
            var updates = driver.Store.FindEvent(1002).Updates;

            // The first wait accepts any raise. The second wait, keyed on "Second note", lets the
            // test show that the cancelled note in between sent nothing.
            var sent = StatusSent(page);
            var note = await OpenNote();
            note.FindByName<Editor>("txtNote").Text = "Left at reception";
            driver.Tap(note, "Accept");
            await sent;
            sent = StatusSent(page, () => updates.Any(u => u.Note == "Second note"));
            driver.Tap(await OpenNote(), "Cancel");
            note = await OpenNote();
            note.FindByName<Editor>("txtNote").Text = "Second note";
            driver.Tap(note, "Accept");
            await sent;

            // Exactly two notes arrived, in the order they were accepted, so the cancelled overlay
            // added no update.
            Assert.Equal(new[] { "Left at reception", "Second note" }, updates.Select(u => u.Note));
            Assert.All(updates, u => Assert.Equal(DeliveryStatus.Note, u.Status));
        }

        [Fact]
        public async Task PhotoIsTakenAndStoredForTheEvent()
        {
            var (driver, page) = await OpenDetailsAsync();
            await using var _ = driver;
            // The alert task is created before the tap, so the confirmation message is caught.
            var alert = AppDriver.Alert();
            driver.Tap(page, "take photo");
            Assert.Equal("Delivery App: Photograph send successfully.", await alert);
            // Single also asserts that exactly one file was stored for event 1002.
            var file = driver.Store.StoredFiles.Single(f => f.EventId == 1002);
            Assert.Equal(StoredFileType.Photo, file.StoredFileType);
            Assert.Equal("Photo", file.Filename);
        }

        [Fact]
        public async Task StatusMovesForwardUntilCompleted()
        {
            // Event 1003 is used on its own because each sent status changes the cached item.
            var (driver, page) = await OpenDetailsAsync(1003);
            await using var _ = driver;
            var delivery = driver.Store.FindEvent(1003).Event.Delivery;

            // Each UpdateEventStatus call moves the status one step: Enroute, then Arrived, then
            // Completed.
            foreach (var status in new[] { DeliveryStatus.Enroute, DeliveryStatus.Arrived, DeliveryStatus.Completed })
            {
                var sent = StatusSent(page);
                page.ViewModel.UpdateEventStatus();
                await sent;
                Assert.Equal(status, page.ViewModel.Item.Status);
            }
            // Each of the three steps stamps its own time on the store's delivery: leave, arrive
            // and complete.
            Assert.NotNull(delivery.FdActLeave);
            Assert.NotNull(delivery.FdActArrive);
            Assert.NotNull(delivery.FdActComplete);

            // After Completed, another call sends no update, so the store still holds three.
            page.ViewModel.UpdateEventStatus();
            Assert.Equal(3, driver.Store.FindEvent(1003).Updates.Count);
        }
    }
}
