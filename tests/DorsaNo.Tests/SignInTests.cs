/*
 * Covers starting the app and signing in against the API server. It checks the first screen, the
 * stored user after a good sign-in, the error shown for a bad one, and the login page's links. It
 * also checks a second start that either reuses or rejects the stored user. Settings persist in
 * the test's data directory between launches within one test.
 */
using System;
using System.Linq;
using DorsaNo.Droid;
using DorsaNo.Helpers;
using DorsaNo.Services;
using DorsaNo.Views;
using HockeyApp.Android;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DorsaNo.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void StartShowsTheLoginPageWithCrashReportingRegistered()
        {
            // Launch returns the activity it started, and that activity is the one registered for
            // crash reporting.
            var activity = AndroidHost.Launch(typeof(MainActivity).Assembly);

            Assert.IsType<App>(AndroidHost.Application);
            Assert.IsType<LoginPage>(AndroidHost.Screen);
            Assert.Same(activity, CrashManager.RegisteredActivity);
        }

        [Fact]
        public void SigningInStoresTheUserAndShowsTheMediaList()
        {
            var page = SignIn("ana@harbour.example", "tide-2026");

            Assert.IsType<MediaItemsPage>(page);
            Assert.IsType<RootPage>(((NavigationPage)AndroidHost.Application.MainPage).CurrentPage);
            // The user id and company id are the ones the API server returns for this account.
            Assert.Equal((Guid.Parse("6f1c2a4e-3b1d-4c55-9a0e-0d2f6b7c8a11"), "ana@harbour.example", 1), (Settings.UserId, Settings.UserEmail, Settings.CompanyId));
        }

        /// <summary>
        /// A wrong password and an empty email both keep the login page and store no user.
        /// </summary>
        [Theory]
        [InlineData("ana@harbour.example", "wrong")]
        [InlineData("", "tide-2026")]
        public void AWrongPasswordOrAnEmptyFieldShowsTheErrorLabel(string email, string password)
        {
            var page = SignIn(email, password);

            Assert.IsType<LoginPage>(page);
            // The error label is found as the first red label on the page.
            Assert.True(Find<Label>(l => l.TextColor == Color.Red).IsVisible);
            Assert.False(Find<ActivityIndicator>().IsRunning);
            Assert.False(LoginHelpers.IsLoggedIn());
        }

        [Fact]
        public void LoginLinksShowTheirTextAndOpenTheirAddresses()
        {
            Launch();
            // Only the link labels use FormattedText, and they come back in tree order.
            var links = All(AndroidHost.Screen).OfType<Label>().Where(l => l.FormattedText != null).ToList();

            Assert.Equal(new[] { "Forgotten your password? Reset it here.", "By continuing you accept our privacy notice." }, links.Select(l => l.FormattedText.ToString()));
            Assert.Equal(new[] { "Reset it here", "privacy notice" }, links.Select(l => l.FormattedText.Spans.Single(s => s.TextDecorations == TextDecorations.Underline).Text));
            // Each link opens its own path under ApiServices.BaseUrl.
            links.ForEach(Tap);
            Assert.Equal(new[] { ApiServices.BaseUrl + "/password-reset", ApiServices.BaseUrl + "/privacy-notice" }, AndroidHost.OpenedUris.Select(u => u.ToString()));
        }

        [Fact]
        public void StartingAgainWithAStoredUserShowsTheMediaListModally()
        {
            SignIn("ana@harbour.example", "tide-2026");
            // The second Launch finds the user stored by the first sign-in and shows the list as
            // the only modal page.
            var page = Launch();

            Assert.IsType<MediaItemsPage>(page);
            Assert.Single(AndroidHost.Application.MainPage.Navigation.ModalStack);
            Assert.Contains(All(page).OfType<Label>(), l => l.Text == "Harbour Sounds");
        }

        [Fact]
        public void ARefusedSessionLogsOutAlertsAndShowsTheLoginPage()
        {
            // A user id the API server does not know, stored with company 1 before launch.
            Settings.UserId = Guid.NewGuid();
            Settings.CompanyId = 1;
            Launch();

            var alert = Assert.Single(AndroidHost.Alerts);
            Assert.Equal("Unable to login", alert.Title);
            alert.SetResult(true);
            AndroidHost.RunUntilIdle();
            Assert.IsType<LoginPage>(AndroidHost.Screen);
            Assert.False(LoginHelpers.IsLoggedIn());
        }
    }
}
