using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FusionClientApp;
using FusionClientApp.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using StandInServer;
using Program = FusionClientApp.Host.Program;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FusionClientApp.Tests
{
    /// <summary>
    /// Starts stubs/Server in-process with a fresh copy of its data, points the app's settings at it
    /// and starts the app through the host, then drives it as a phone user would.
    /// </summary>
    public sealed class AppDriver : IAsyncDisposable
    {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        static AppDriver()
        {
            // Settings and saved images go to a folder of the test run, not the user's own.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("fusion-tests").FullName);
        }

        WebApplication _server;
        readonly TextWriter _stdout = Console.Out;
        readonly StringWriter _output = new StringWriter();

        /// <summary>
        /// What the app and its stand-ins wrote to stdout since the start.
        /// </summary>
        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }
        public Store Store { get; private set; }
        public App App { get; private set; }
        public string ServerUrl { get; private set; }
        public NavigationPage Navigation => (NavigationPage)App.MainPage;
        public Page CurrentPage => Navigation.CurrentPage;

        public static async Task<AppDriver> StartAsync()
        {
            var driver = new AppDriver();
            Console.SetOut(TextWriter.Synchronized(driver._output));
            driver._server = ServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" }, Path.Combine(AppContext.BaseDirectory, "data.json"));
            await driver._server.StartAsync();
            driver.Store = driver._server.Services.GetRequiredService<Store>();
            driver.ServerUrl = driver._server.Urls.First();
            var settings = new AppSettings
            {
                WebServiceUrl = driver.ServerUrl + "/api/",
                VerificationServiceUrl = driver.ServerUrl + "/verification/api/",
                DatabaseName = "catering"
            };
            driver.App = Program.Start();
            return driver;
        }

        /// <summary>
        /// Starts the app and signs in as the customer, landing on the events page with its data.
        /// </summary>
        public static async Task<AppDriver> SignedInAsync(string email = "orders@acme.example", string password = "acme-pass")
        {
            var driver = await StartAsync();
            var logon = driver.CurrentPage;
            Find<Entry>(logon, e => e.Placeholder == "e-mail").Text = email;
            Find<Entry>(logon, e => e.Placeholder == "password").Text = password;
            var pushed = driver.Pushed();
            driver.Tap(logon, "logon");
            var page = (Views.DeliveriesPage)await pushed;
            await Until(page.ViewModel, () => page.ViewModel.TodayAndFutureItemsList?.Count == 3);
            return driver;
        }

        public async ValueTask DisposeAsync()
        {
            await _server.StopAsync();
            await _server.DisposeAsync();
            Console.SetOut(_stdout);
        }

        /// <summary>
        /// Taps what shows the text: a Button with it, or the view with a tap recognizer around a
        /// Label with it.
        /// </summary>
        public void Tap(Element root, string text)
        {
            var button = Descendants(root).OfType<Button>().FirstOrDefault(b => b.Text == text);
            if (button != null)
            {
                button.SendClicked();
                return;
            }
            var label = Descendants(root).OfType<Label>().First(l => l.Text == text);
            for (Element e = label; e != null; e = e.Parent)
            {
                var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped((View)e);
                    return;
                }
            }
            throw new InvalidOperationException("Nothing to tap around " + text);
        }

        public static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            return Descendants(root).OfType<T>().First(match ?? (_ => true));
        }

        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in Descendants(child))
                    yield return e;
        }

        /// <summary>
        /// The carousel's page for the item, created from its template as a renderer does.
        /// </summary>
        public static View CarouselPage(CarouselView carousel, object item)
        {
            var view = (View)carousel.ItemTemplate.CreateContent();
            view.BindingContext = item;
            carousel.AddLogicalChild(view);
            return view;
        }

        /// <summary>
        /// The rows of a list, created from its template as a renderer does.
        /// </summary>
        public static View[] Rows(ListView list)
        {
            return list.TemplatedItems.Cast<ViewCell>().Select(c => c.View).ToArray();
        }

        public Task<Page> Pushed()
        {
            var done = new TaskCompletionSource<Page>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<NavigationEventArgs> handler = null;
            handler = (s, e) => { Navigation.Pushed -= handler; done.TrySetResult(e.Page); };
            Navigation.Pushed += handler;
            return done.Task.WaitAsync(Timeout);
        }

        public Task<Page> Popped()
        {
            var done = new TaskCompletionSource<Page>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<NavigationEventArgs> handler = null;
            handler = (s, e) => { Navigation.Popped -= handler; done.TrySetResult(e.Page); };
            Navigation.Popped += handler;
            return done.Task.WaitAsync(Timeout);
        }

        /// <summary>
        /// The next alert any page shows, as "Title: message".
        /// </summary>
        public static Task<string> Alert()
        {
            var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var subscriber = new object();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
                done.TrySetResult(a.Title + ": " + a.Message);
            });
            return done.Task.WaitAsync(Timeout).ContinueWith(t => { GC.KeepAlive(subscriber); return t.Result; });
        }

        /// <summary>
        /// Completes once the condition holds, checked now and at each change of the source, a
        /// property or a collection.
        /// </summary>
        public static Task Until(object source, Func<bool> condition)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var properties = source as INotifyPropertyChanged;
            var collection = source as INotifyCollectionChanged;
            PropertyChangedEventHandler onProperty = null;
            NotifyCollectionChangedEventHandler onCollection = null;
            Action check = () =>
            {
                if (!done.Task.IsCompleted && condition())
                {
                    if (properties != null) properties.PropertyChanged -= onProperty;
                    if (collection != null) collection.CollectionChanged -= onCollection;
                    done.TrySetResult(true);
                }
            };
            onProperty = (s, e) => check();
            onCollection = (s, e) => check();
            if (properties != null) properties.PropertyChanged += onProperty;
            if (collection != null) collection.CollectionChanged += onCollection;
            check();
            return done.Task.WaitAsync(Timeout);
        }

        /// <summary>
        /// Completes once the condition holds, checked every few milliseconds, for state that
        /// raises no event when it changes.
        /// </summary>
        public static async Task Eventually(Func<bool> condition)
        {
            var until = DateTime.Now + Timeout;
            while (!condition())
            {
                if (DateTime.Now > until)
                    throw new TimeoutException();
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Completes once a label under the root shows the text.
        /// </summary>
        public static Task Shows(Element root, string text)
        {
            var labels = Descendants(root).OfType<Label>().ToList();
            return Task.WhenAny(labels.Select(l => Until(l, () => labels.Any(x => x.Text == text)))).Unwrap();
        }

        /// <summary>
        /// Completes at the first raise of the event after which the condition holds.
        /// </summary>
        public static Task Raised(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe, Func<bool> condition = null)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler handler = null;
            handler = (s, e) =>
            {
                if (condition == null || condition())
                {
                    unsubscribe(handler);
                    done.TrySetResult(true);
                }
            };
            subscribe(handler);
            return done.Task.WaitAsync(Timeout);
        }

        /// <summary>
        /// Taps one of today's events on the events page and waits for its details.
        /// </summary>
        public async Task<Views.DetailsPage> OpenEventAsync(int eventId)
        {
            var events = (Views.DeliveriesPage)Navigation.Navigation.NavigationStack[1];
            var list = Find<ListView>(CarouselPage(events.FindByName<CarouselView>("CarouselEvents"), events.ViewModel.TodayItemView));
            var pushed = Pushed();
            list.SelectedItem = events.ViewModel.TodayItemView.TodayAndFutureItems.First(i => i.Id == eventId);
            var page = (Views.DetailsPage)await pushed;
            await Shows(page, Store.FindEvent(eventId).Event.Notes);
            return page;
        }

        /// <summary>
        /// Opens the locations page from the current page's menu and waits for its stops.
        /// </summary>
        public async Task<Views.LocationsPage> OpenLocationsAsync()
        {
            var pushed = Pushed();
            Tap(CurrentPage, "...");
            Tap(CurrentPage, "display mode");
            var locations = (Views.LocationsPage)await pushed;
            await Until(locations.ViewModel, () => locations.ViewModel.TodayAndFutureItemsList.Count == 2);
            return locations;
        }

        /// <summary>
        /// Taps the text and waits for the view it lays over the page's MainGrid.
        /// </summary>
        public async Task<T> OverlayAsync<T>(Page page, string text) where T : Element
        {
            var added = ChildAdded(page.FindByName<Grid>("MainGrid"));
            Tap(page, text);
            return (T)await added;
        }

        /// <summary>
        /// Draws one stroke through the points on a signature page's pad.
        /// </summary>
        public static void Draw(Page signature, params Point[] points)
        {
            var pad = signature.FindByName<Grid>("SignaturePad");
            var pan = pad.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
            pan.SendPanStarted(pad, 1);
            foreach (var point in points)
                pan.SendPan(pad, point.X, point.Y, 1);
            pan.SendPanCompleted(pad, 1);
        }

        /// <summary>
        /// Completes with the next child added to the grid.
        /// </summary>
        public static Task<Element> ChildAdded(Grid grid)
        {
            var done = new TaskCompletionSource<Element>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<ElementEventArgs> handler = null;
            handler = (s, e) => { grid.ChildAdded -= handler; done.TrySetResult(e.Element); };
            grid.ChildAdded += handler;
            return done.Task.WaitAsync(Timeout);
        }
    }
}
