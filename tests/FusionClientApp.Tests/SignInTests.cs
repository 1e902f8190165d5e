/*
 * Tests the way into the app: the settings page and its saved addresses, sign-in for a customer
 * and for staff, failed sign-ins, and the about page. StartAsync leaves the driver on the sign-in
 * page. SignedInAsync has already signed a customer in. Failed attempts are judged after
 * LogonButtonIsEnabled turns true again, which marks the end of a login attempt.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FusionClientApp.ViewModels;
using FusionClientApp.Views;
using Xamarin.Forms;
using Xunit;

namespace FusionClientApp.Tests
{
    public class SignInTests
    {
        [Fact]
        public async Task SettingsPageShowsAndKeepsTheAddresses()
        {
            await using var driver = await AppDriver.StartAsync();
            var pushed = driver.Pushed();
            driver.Tap(driver.CurrentPage, "settings");
            var page = (SettingsPage)await pushed;
            var web = page.FindByName<Entry>("txtWebServiceUrl");
            // The web service address shown is the driver's server address plus "/api/".
            Assert.Equal(driver.ServerUrl + "/api/", web.Text);
            Assert.Equal("catering", page.FindByName<Entry>("txtDatabaseName").Text);

            web.Text = "http://127.0.0.1:6000/api/";
            page.FindByName<Entry>("txtVerificationServiceUrl").Text = "http://127.0.0.1:6000/verification/api/";
            page.FindByName<Entry>("txtDatabaseName").Text = "banquets";
            var popped = driver.Popped();
            driver.Tap(page, "save");
            await popped;

            // Save pops back to the sign-in page. A new AppSettings then reads back all three
            // edited values.
            Assert.IsType<Logon>(driver.CurrentPage);
            var kept = new AppSettings();
            Assert.Equal("http://127.0.0.1:6000/api/", kept.WebServiceUrl);
            Assert.Equal("http://127.0.0.1:6000/verification/api/", kept.VerificationServiceUrl);
            Assert.Equal("banquets", kept.DatabaseName);
        }

        [Fact]
        public async Task CustomerSignsInToTheEventsPage()
        {
            await using var driver = await AppDriver.SignedInAsync();

            Assert.IsType<DeliveriesPage>(driver.CurrentPage);
            Assert.Equal(101, App.CurrentUser.StaffId);
            Assert.Equal("Acme Corp", App.CurrentUser.Name);
        }

        [Theory]
        [InlineData("orders@acme.example", "wrong")]
        [InlineData("", "")]
        public async Task WrongOrMissingCredentialsStayOnTheSignInPage(string email, string password)
        {
            await using var driver = await AppDriver.StartAsync();
            var logon = (Logon)driver.CurrentPage;
            // The entries have no names, so they are found by placeholder.
            AppDriver.Find<Entry>(logon, e => e.Placeholder == "e-mail").Text = email;
            AppDriver.Find<Entry>(logon, e => e.Placeholder == "password").Text = password;

            driver.Tap(logon, "logon");
            await AppDriver.Until(logon.ViewModel, () => logon.ViewModel.LogonButtonIsEnabled);

            // Wrong credentials and empty ones give the same message prefix, and no user is set.
            Assert.StartsWith("Unable to login: Please check the Username & Password.", logon.ViewModel.MessageText);
            Assert.True(logon.ViewModel.MessageFieldIsVisible);
            Assert.Same(logon, driver.CurrentPage);
            Assert.Null(App.CurrentUser);
        }

        [Fact]
        public async Task SignInSaysWhenTheCustomerCannotBeLoaded()
        {
            await using var driver = await AppDriver.StartAsync();
            // The settings object is thrown away, so the test relies on setting WebServiceUrl to
            // store the value where the login reads it. The missing path makes the customer lookup
            // fail with NotFound.
            new AppSettings { WebServiceUrl = driver.ServerUrl + "/missing/" };
            var logon = (Logon)driver.CurrentPage;
            AppDriver.Find<Entry>(logon, e => e.Placeholder == "e-mail").Text = "orders@acme.example";
            AppDriver.Find<Entry>(logon, e => e.Placeholder == "password").Text = "acme-pass";

            driver.Tap(logon, "logon");
            await AppDriver.Until(logon.ViewModel, () => logon.ViewModel.LogonButtonIsEnabled);

            Assert.Equal("Unable to login: NotFound", logon.ViewModel.MessageText);
            Assert.Same(logon, driver.CurrentPage);
        }

        [Fact]
        public async Task StaffSignInSetsTheUserOrSaysUnauthorized()
        {
            await using var driver = await AppDriver.StartAsync();
            // Staff sign in through the view model directly. Success sets staff id 7 and an empty
            // message. A wrong password gives "Unauthorized", which is worded unlike the customer
            // failure.
            var model = new LogonViewModel { EmailAddress = "dana@catering.example", Password = "drive-safe" };

            await model.Login();
            Assert.Equal(7, App.CurrentUser.StaffId);
            Assert.Equal("", model.MessageText);

            model.Password = "wrong";
            await model.Login();
            Assert.Equal("Unable to login: Unauthorized", model.MessageText);
        }

        [Fact]
        public async Task AboutShowsTheAppAndItsService()
        {
            await using var driver = await AppDriver.SignedInAsync();
            var pushed = driver.Pushed();
            driver.Tap(driver.CurrentPage, "...");
            // "..." shows the slider menu, and about is picked from it.
            Assert.True(driver.CurrentPage.FindByName<StackLayout>("stackSlider").IsVisible);
            driver.Tap(driver.CurrentPage, "about");
            var about = await pushed;

            var texts = AppDriver.Descendants(about).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains(LocalizedStrings.ApplicationTitle, texts);
            Assert.Contains("Android phone application", texts);
            Assert.Contains(typeof(App).Assembly.GetName().Version.ToString(), texts);
            Assert.Contains(driver.ServerUrl + "/api/", texts);
            Assert.Contains($"Copyright © {DateTime.Now.Year} Contoso Systems. All rights reserved.", texts);
        }
    }
}
