/*
 * Checks the host start-up and the locations grouping without any service. Program.Start builds an
 * App whose main page is a NavigationPage on the sign-in page, with settings loaded. The second
 * test feeds events straight to LocationsPage's view model through DataLoaded. It then checks the
 * day pages, App.TodaysDeliveries and the customer sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FusionClientApp.Host;
using FusionClientApp.Models;
using FusionClientApp.Views;
using Xamarin.Forms;
using Xunit;

namespace FusionClientApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void HostStartShowsTheSignInPageWithSettingsLoaded()
        {
            var app = Program.Start();

            var page = ((NavigationPage)app.MainPage).CurrentPage;
            Assert.IsType<Logon>(page);
            Assert.Equal(LocalizedStrings.ApplicationTitle, page.Title);
            // The title must be set and not empty, on top of matching the localized title.
            Assert.False(string.IsNullOrEmpty(page.Title));
            Assert.NotNull(App.CurrentSettings);
            Assert.EndsWith("/api/", App.CurrentSettings.WebServiceUrl);
        }

        [Fact]
        public void LocationsModelPutsEventsOnTheirDayAndSortsByCustomerBothWays()
        {
            Program.Start();
            var page = new LocationsPage();
            // 9:00 today, so events 1 and 2 fall on today and event 3 falls two days ahead.
            var today = DateTime.Today.AddHours(9);
            EventModel Event(int id, string name, DateTime start, int room) => new EventModel
            {
                EventId = id, EventName = name, Location = name + " Hall", EventStart = start,
                Delivery = new DeliveryModel { Type = "F", RoomPk = room, FoodOnsite = start, FoodDriver = "Sam" }
            };

            page.ViewModel.DataLoaded(new List<EventModel>
            {
                Event(1, "Beta", today, 1), Event(2, "Alpha", today, 2), Event(3, "Gamma", today.AddDays(2), 3)
            });

            var pages = page.ViewModel.TodayAndFutureItemsList;
            // With no past events there are only two pages: "deliver today" holds two stops, and
            // "future events" holds Gamma.
            Assert.Equal(new[] { "deliver today", "future events" }, pages.Select(p => p.Title));
            Assert.Equal(2, pages[0].TodayAndFutureItems.Count);
            Assert.Equal("Gamma", pages[1].TodayAndFutureItems.Single().LineTwo);
            // App.TodaysDeliveries lists all three fed events, in id order 1, 2, 3.
            Assert.Equal(new[] { 1, 2, 3 }, App.TodaysDeliveries.Select(d => d.EventId));

            // The customer sort orders by location, "Alpha Hall" before "Beta Hall", and a second
            // call reverses the order.
            page.ViewModel.Sort(SortType.Customer);
            Assert.Equal(new[] { "Alpha Hall", "Beta Hall" }, pages[0].TodayAndFutureItems.Select(i => i.LineOne));
            page.ViewModel.Sort(SortType.Customer);
            Assert.Equal(new[] { "Beta Hall", "Alpha Hall" }, pages[0].TodayAndFutureItems.Select(i => i.LineOne));
        }
    }
}
