/*
 * Collects a drawn signature as Polyline strokes on the pad and takes the signer's name from a
 * SignatureSignerView overlay. On Save it checks that at least one stroke has points and that a
 * name is set. It then turns the strokes into one SVG document, Base64-encodes it and posts it as
 * JSON with the shared authorization header. The page closes only when the service answers with
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Acr.UserDialogs;
using DeliveryBusiness;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using static FusionClientApp.HttpWebRequestExtensions;

namespace FusionClientApp.Views
{
    /// <summary>
    /// Takes the signature for one event, or for every delivery in App.SelectedDeliveries when the
    /// event id is -1, and sends it to the web service as an SVG image.
    /// </summary>
    public partial class SignaturePage : ContentPage
    {
        private readonly int _eventId;
        /// <summary>
        /// The stroke that the current pan adds points to; it is replaced each time a pan starts.
        /// </summary>
        private Polyline _stroke;

        public SignaturePage(int eventId)
        {
            InitializeComponent();
            _eventId = eventId;
            // The signer name is a static shared value, so it is cleared here. Otherwise, closing
            // the signer view without entering a name could show a name left from an earlier
            // signature.
            SignatureSignerView.SignerNameToUpdate = null;
        }

        /// <summary>
        /// Each pan draws one stroke; its points are the pan's offsets from where it started.
        /// </summary>
        void SignaturePad_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Started adds an empty stroke and only Running adds points, so a tap without
                    // movement leaves an empty stroke that Save filters out.
                    _stroke = new Polyline { Stroke = Brush.Black, StrokeThickness = 2 };
                    SignaturePad.Children.Add(_stroke);
                    break;
                case GestureStatus.Running:
                    _stroke.Points.Add(new Point(e.TotalX, e.TotalY));
                    break;
            }
        }

        void btnSignerClicked(object sender, EventArgs e)
        {
            var view = new SignatureSignerView();
            // The overlay sits in cell 0,0 and spans three rows so that it covers the page;
            // MainGrid_ChildRemoved reads the name once the overlay is removed.
            MainGrid.Children.Add(view, 0, 0);
            Grid.SetRowSpan(view, 3);
        }

        void MainGrid_ChildRemoved(object sender, ElementEventArgs e)
        {
            // Only the removal of the signer view updates the label, using the name it left in
            // SignerNameToUpdate.
            if (e.Element is SignatureSignerView)
                lblSigner.Text = SignatureSignerView.SignerNameToUpdate;
        }

        void btnClearClicked(object sender, EventArgs e)
        {
            // Removes every stroke; the next pan starts a fresh one.
            SignaturePad.Children.Clear();
        }

        async void btnSaveClicked(object sender, EventArgs e)
        {
            // Strokes without points are dropped, so a pad holding only taps counts as unsigned.
            var strokes = SignaturePad.Children.OfType<Polyline>().Where(p => p.Points.Count > 0).ToList();
            if (strokes.Count == 0 || string.IsNullOrWhiteSpace(lblSigner.Text))
            {
                await DisplayAlert("Delivery App", "Please sign and enter the signer's name.", "Ok");
                return;
            }

            var svg = new StringBuilder("<svg xmlns=\"http://www.w3.org/2000/svg\">");
            foreach (var stroke in strokes)
            {
                // Invariant formatting keeps a '.' decimal point in any culture; a stroke through
                // (0,0) and (12.5,3) becomes points="0,0 12.5,3".
                svg.AppendFormat("<polyline fill=\"none\" stroke=\"black\" points=\"{0}\"/>",
                    string.Join(" ", stroke.Points.Select(p => FormattableString.Invariant($"{p.X},{p.Y}"))));
            }
            svg.Append("</svg>");

            // For a multi-delivery signature the file's own EventId is 0, and the events travel in
            // EventInfo instead.
            var storedFile = new StoredFileView
            {
                EventId = _eventId == -1 ? 0 : _eventId,
                StaffId = App.CurrentUser.StaffId,
                Filename = lblSigner.Text,
                StoredFileType = StoredFileType.Signature,
                Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(svg.ToString()))
            };
            // By default the single StoredFileView goes to StoredFile. When the event id is -1 it
            // is wrapped with one event id and type pair per selected delivery and goes to
            // LocationStoredFile.
            object body = storedFile;
            string path = "StoredFile";
            if (_eventId == -1)
            {
                body = new LocationStoredFileView
                {
                    EventInfo = App.SelectedDeliveries.Select(d => new Pair<int, string>(d.EventId, d.Type)).ToList(),
                    StoredFileView = storedFile
                };
                path = "LocationStoredFile";
            }

            UserDialogs.Instance.ShowLoading("Loading...");
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(App.CurrentSettings.WebServiceUrl + path);
                request.Method = HttpMethod.Post;
                request.ContentType = "application/json";
                request.Headers["Authorization"] = App.AuthorizationHeader;
                // The JSON is written as UTF-8 bytes, and the using closes the request stream
                // before the response is requested.
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                using (var stream = await request.GetRequestStreamAsync())
                    stream.Write(bytes, 0, bytes.Length);
                string answer;
                using (var response = await request.GetResponseAsync())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    answer = reader.ReadToEnd();
                // Only a non-empty answer counts as success; an empty one leaves the page open
                // without any message.
                if (!string.IsNullOrWhiteSpace(answer))
                {
                    await DisplayAlert("Delivery App", "Signature send successfully.", "Ok");
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Problem sending signature: " + ex.Message, "Cancel");
            }
            finally
            {
                // Hides the loading dialog on every path, after any error alert.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
