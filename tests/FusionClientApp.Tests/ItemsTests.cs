/*
 * Tests the order items of event 1002: a photo fetched and shown, a video page, and a signature
 * stored for the event. OpenItemsAsync signs in, opens the details page and then its item list,
 * and waits until three items have loaded. TapImage fires the tap gesture on one image of one row.
 * Image 0 opens the item's photo overlay and image 1 opens its video page. The photo is saved to a
 * file under GetImagePath and shown from that file. Leaving the page deletes the file and stops
 * media playback.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeliveryBusiness;
using FusionClientApp.DependencyServices_Portable;
using FusionClientApp.Views;
using Plugin.MediaManager.Forms;
using Xamarin.Forms;
using Xunit;

namespace FusionClientApp.Tests
{
    public class ItemsTests
    {
        /// <summary>
        /// Signs in, opens event 1002 and its order items.
        /// </summary>
        static async Task<(AppDriver, ItemsPage)> OpenItemsAsync()
        {
            var driver = await AppDriver.SignedInAsync();
            var details = await driver.OpenEventAsync(1002);
            var pushed = driver.Pushed();
            driver.Tap(details, "list");
            var items = (ItemsPage)await pushed;
            // Items load asynchronously, so the helper waits for the count to reach three before
            // returning.
            await AppDriver.Until(items.ViewModel.Items, () => items.ViewModel.Items.Count == 3);
            return (driver, items);
        }

        static void TapImage(ItemsPage page, int row, int image)
        {
            var view = AppDriver.Rows(page.FindByName<ListView>("MainListView"))[row];
            var tapped = AppDriver.Descendants(view).OfType<Image>().ElementAt(image);
            // Single also asserts that the image has exactly one tap recognizer.
            tapped.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(tapped);
        }

        [Fact]
        public async Task ItemPhotoIsFetchedSavedAndShownThenDeletedOnLeaving()
        {
            var (driver, page) = await OpenItemsAsync();
            await using var _ = driver;
            var rows = AppDriver.Rows(page.FindByName<ListView>("MainListView")).Select(r => string.Join("|", AppDriver.Descendants(r).OfType<Label>().Select(l => l.Text)));
            Assert.Equal(new[] { "Chafing dish|4|Return clean", "Round table|2|Seats eight", "Linen|6|White" }, rows);
            var grid = page.FindByName<Grid>("MainGrid");

            // ChildAdded is created before the taps, so the first view added to the grid is
            // caught.
            var added = AppDriver.ChildAdded(grid);
            TapImage(page, 1, 0);
            TapImage(page, 0, 0);
            // After taps on row 1 and then row 0, the grid holds one image view. It shows row 0's
            // photo, from the file for id "1".
            var shown = (ItemImageView)await added;
            var path = DependencyService.Get<IDependencyMethods>().GetImagePath("1");
            Assert.Equal(path, ((FileImageSource)shown.FindByName<Image>("imgOrderItem").Source).File);
            // The file bytes, Base64-encoded, equal the stored file with id 1, so the photo was
            // saved without changes.
            Assert.Equal(driver.Store.StoredFiles.Single(f => f.Id == 1).Data, System.Convert.ToBase64String(File.ReadAllBytes(path)));
            Assert.Single(grid.Children.OfType<ItemImageView>());

            added = AppDriver.ChildAdded(grid);
            TapImage(page, 2, 0);
            TapImage(page, 1, 0);
            Assert.Equal("Linen", ((ItemImageView)await added).FindByName<Label>("lblItemName").Text);
            // Showing the Linen photo leaves a non-empty path for id "3".
            Assert.NotEqual("", DependencyService.Get<IDependencyMethods>().GetImagePath("3"));

            // With the store's equipment cleared, row 0 still shows from the same path, so the
            // saved file is used again.
            driver.Store.Equipment.Clear();
            added = AppDriver.ChildAdded(grid);
            TapImage(page, 0, 0);
            Assert.Equal(path, ((FileImageSource)((ItemImageView)await added).FindByName<Image>("imgOrderItem").Source).File);

            var popped = driver.Popped();
            driver.Tap(page, "cancel");
            await popped;
            // Leaving the items page removes the saved photo file.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task ItemVideoPlaysItsYoutubeAddressAndStopsOnLeaving()
        {
            var (driver, page) = await OpenItemsAsync();
            await using var _ = driver;
            foreach (var (row, title, url) in new[] { (0, "Chafing dish", "https://www.youtube.com/watch?v=chafing01"), (2, "Linen", "https://www.youtube.com/watch?v=linen0002") })
            {
                var pushed = driver.Pushed();
                // Row 1's video is tapped before the chosen row's. The page that is pushed belongs
                // to the chosen row and carries its title and video address.
                TapImage(page, 1, 1);
                TapImage(page, row, 1);
                var video = (YoutubeVideoPage)await pushed;
                Assert.Equal(title, video.Title);
                Assert.Equal(url, video.FindByName<VideoView>("videoView").Source);

                var popped = driver.Popped();
                // Popping the video page stops the media manager, which the driver logs.
                await driver.Navigation.PopAsync();
                await popped;
                Assert.Contains("MediaManager: stopped", driver.Output);
            }
        }

        [Fact]
        public async Task SignatureNeedsStrokesAndASignerThenIsStoredForTheEvent()
        {
            var (driver, page) = await OpenItemsAsync();
            await using var _ = driver;
            var pushed = driver.Pushed();
            driver.Tap(page, "approve");
            var signature = (SignaturePage)await pushed;

            // Save refuses with the same prompt both when nothing is drawn and when strokes exist
            // but no signer is named. No signature is stored in either case.
            var alert = AppDriver.Alert();
            driver.Tap(signature, "save");
            Assert.Equal("Delivery App: Please sign and enter the signer's name.", await alert);

            AppDriver.Draw(signature, new Point(4, 8));
            alert = AppDriver.Alert();
            driver.Tap(signature, "save");
            Assert.Equal("Delivery App: Please sign and enter the signer's name.", await alert);
            Assert.DoesNotContain(driver.Store.StoredFiles, f => f.StoredFileType == StoredFileType.Signature);

            var signer = await driver.OverlayAsync<SignatureSignerView>(signature, "signer");
            signer.FindByName<Entry>("txtSignerName").Text = "Pat Lee";
            driver.Tap(signer, "Accept");
            alert = AppDriver.Alert();
            // With strokes and a signer, save stores the signature under the event id, with the
            // signer's name as the filename.
            driver.Tap(signature, "save");
            Assert.Equal("Delivery App: Signature send successfully.", await alert);
            var file = driver.Store.StoredFiles.Single(f => f.StoredFileType == StoredFileType.Signature);
            Assert.Equal((1002, "Pat Lee"), (file.EventId, file.Filename));
        }
    }
}
