/*
 * Drives the media list page after signing in to the harbour account, whose company lists three
 * audio tracks; the third track's download fails. Each test starts with an empty data directory,
 * and PutOnDisk copies fixture tracks there first so the app finds them already on disk. Outcomes
 * are read from page elements, AndroidHost's alerts and opened addresses, and the player's printed
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorsaNo.Helpers;
using DorsaNo.Models;
using DorsaNo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DorsaNo.Tests
{
    public class MediaListTests : AppTest
    {
        /// <summary>
        /// Looked up afresh on each use, as the first ListView in tree order.
        /// </summary>
        static ListView List => Find<ListView>();
        static List<MediaItemModel> Tracks => List.ItemsSource.Cast<MediaItemModel>().ToList();

        [Fact]
        public void MediaListShowsTheCompanyItsAudioTracksAndWhatIsOnDisk()
        {
            PutOnDisk("gull.wav");
            var page = SignIn("ana@harbour.example", "tide-2026");

            Assert.Contains(All(page).OfType<Label>(), l => l.Text == "Field recordings from the harbour, made at first light.");
            Assert.True(page.FindByName<Button>("WebBtn").IsVisible && page.FindByName<Button>("EmailBtn").IsVisible);
            Assert.Equal(new[] { "Morning Tide", "Gull Song", "Night Ferry" }, Tracks.Select(t => t.Title));
            var rows = Enumerable.Range(0, 3).Select(i => Row(List, i)).ToList();
            // The second label of each row shows a duration only for a track on disk, here
            // gull.wav at two seconds. The row's image, the download icon, shows only for tracks
            // that are not on disk.
            Assert.Equal(new[] { null, "0:02", null }, rows.Select(r => All(r).OfType<Label>().ElementAt(1).Text));
            Assert.Equal(new[] { true, false, true }, rows.Select(r => All(r).OfType<Image>().Single().IsVisible));
            // The first track is selected on arrival, and its title fills selectedTrackName.
            Assert.Same(Tracks[0], List.SelectedItem);
            Assert.Equal("Morning Tide", page.FindByName<Label>("selectedTrackName").Text);

            // A second account, signed in after the first is logged out, gets a hidden website
            // button.
            LoginHelpers.FlagUserAsLoggedOut();
            page = SignIn("ben@pines.example", "pines-2026");
            Assert.False(page.FindByName<Button>("WebBtn").IsVisible);
        }

        [Fact]
        public void TappingTheDownloadIconDownloadsTheTrack()
        {
            SignIn("ana@harbour.example", "tide-2026");
            var row = Row(List, 0);
            var progress = new List<double>();
            var bar = All(row).OfType<ProgressBar>().Single();
            // Records Progress on every property change of the bar, so repeated values are
            // expected. The checks below need the values never to fall and to end at 1.
            bar.PropertyChanged += (s, e) => progress.Add(bar.Progress);

            Tap(All(row).OfType<Image>().Single());

            Assert.Equal(1, progress.Last());
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "media", "tide.wav")), File.ReadAllBytes(Path.Combine(AppDirectory, "tide.wav")));
            Assert.Equal("0:01", All(row).OfType<Label>().ElementAt(1).Text);
            Assert.False(All(row).OfType<Image>().Single().IsVisible || bar.IsVisible);
            // Downloading from the icon does not start playback.
            Assert.Empty(Played());
        }

        [Fact]
        public void ATrackTappedWhileItDownloadsIsNeitherDownloadedAgainNorPlayed()
        {
            SignIn("ana@harbour.example", "tide-2026");
            var icon = All(Row(List, 1)).OfType<Image>().Single();

            ((TapGestureRecognizer)icon.GestureRecognizers[0]).SendTapped(icon);
            List.SelectedItem = Tracks[1];
            AndroidHost.RunUntilIdle();

            Assert.Empty(AndroidHost.Alerts);
            Assert.DoesNotContain("[player]", Output.ToString());
            Assert.True(File.Exists(Path.Combine(AppDirectory, "gull.wav")));
        }

        [Fact]
        public void AFailedDownloadAlertsAndSelectsTheLastTrackAgain()
        {
            var page = SignIn("ana@harbour.example", "tide-2026");

            // Night Ferry's download fails, the selection goes back to the track selected before,
            // and no partial ferry file is left.
            List.SelectedItem = Tracks[2];
            AndroidHost.RunUntilIdle();

            Assert.Equal("Unable to download track", Assert.Single(AndroidHost.Alerts).Title);
            Assert.Same(Tracks[0], List.SelectedItem);
            Assert.Equal("Morning Tide", page.FindByName<Label>("selectedTrackName").Text);
            Assert.Empty(Directory.GetFiles(AppDirectory, "ferry*"));
        }

        [Fact]
        public void SelectingATrackDownloadsAndPlaysItAndThePlayButtonToggles()
        {
            var page = SignIn("ana@harbour.example", "tide-2026");
            var play = page.FindByName<Image>("playButton");

            List.SelectedItem = Tracks[1];
            AndroidHost.RunUntilIdle();
            Assert.Equal(new[] { "gull.wav" }, Played());
            Assert.True(File.Exists(Path.Combine(AppDirectory, "gull.wav")));
            Assert.Equal("roundedpausebutton.png", ((FileImageSource)play.Source).File);

            Tap(play);
            Assert.EndsWith("[player] pause", Output.ToString().Trim());
            Assert.Equal("playbutton3.png", ((FileImageSource)play.Source).File);

            // The second tap resumes instead of playing again, so Played, which counts only play
            // lines, still holds one entry.
            Tap(play);
            Assert.Equal(new[] { "gull.wav" }, Played());
            Assert.StartsWith("[player] resume", Output.ToString().Trim().Split('\n').Last());
        }

        [Fact]
        public void NextAndPreviousSkipTracksNotDownloadedWrapRoundAndFollowTheEndOfATrack()
        {
            // Morning Tide and Gull Song are on disk, Night Ferry is not, and Morning Tide starts
            // selected. Previous from index 0 wraps to Night Ferry, skips it and plays Gull Song.
            // Next from there skips Night Ferry, wraps and plays Morning Tide.
            PutOnDisk("tide.wav");
            PutOnDisk("gull.wav");
            var page = SignIn("ana@harbour.example", "tide-2026");

            Tap(page.FindByName<Image>("prevButton"));
            Assert.Equal("gull.wav", Played().Last());
            Tap(page.FindByName<Image>("nextButton"));
            Assert.Equal("tide.wav", Played().Last());
            // Morning Tide lasts about a second, so after 1.5 s the player stub has raised
            // MediaFinished. The app should then have moved to the next track on disk, Gull Song.
            Thread.Sleep(1500);
            AndroidHost.RunUntilIdle();
            Assert.Equal("gull.wav", Played().Last());
        }

        [Fact]
        public async Task WithNothingDownloadedNextAndPreviousEndTheirSearch()
        {
            // Runs off the test thread so that WaitAsync can fail the test with a TimeoutException
            // after 20 seconds if either search never ends.
            await Task.Run(() =>
            {
                var page = SignIn("ana@harbour.example", "tide-2026");
                Tap(page.FindByName<Image>("nextButton"));
                Tap(page.FindByName<Image>("prevButton"));
            }).WaitAsync(TimeSpan.FromSeconds(20));

            Assert.Empty(Played());
        }

        [Fact]
        public void WebsiteAndEmailButtonsOpenTheCompanysAddresses()
        {
            var page = SignIn("ana@harbour.example", "tide-2026");

            page.FindByName<Button>("WebBtn").SendClicked();
            page.FindByName<Button>("EmailBtn").SendClicked();

            // Uri.ToString adds a slash after a host with no path.
            Assert.Equal(new[] { "http://harbour.example/", "mailto:hello@harbour.example" }, AndroidHost.OpenedUris.Select(u => u.ToString()));
        }

        [Fact]
        public void LogoutButtonAsksThenLogsOutToTheLoginPage()
        {
            var page = SignIn("ana@harbour.example", "tide-2026");

            page.FindByName<Button>("LogoutBtn").SendClicked();
            AndroidHost.RunUntilIdle();
            var alert = Assert.Single(AndroidHost.Alerts);
            Assert.Equal("Logout", alert.Title);
            alert.SetResult(true);
            AndroidHost.RunUntilIdle();

            Assert.IsType<LoginPage>(AndroidHost.Screen);
            // Logging out resets the stored user to Guid.Empty and the company to -1. A back press
            // afterwards stays on the login page.
            Assert.Equal((Guid.Empty, -1), (Settings.UserId, Settings.CompanyId));
            AndroidHost.Application.MainPage.SendBackButtonPressed();
            AndroidHost.RunUntilIdle();
            Assert.IsType<LoginPage>(AndroidHost.Screen);
        }

        [Fact]
        public void SideMenuLogoutLogsOutAndPushesTheLoginPage()
        {
            SignIn("ana@harbour.example", "tide-2026");
            // The main page is a NavigationPage showing the RootPage, whose master holds the menu
            // list.
            var root = (RootPage)((NavigationPage)AndroidHost.Application.MainPage).CurrentPage;
            var menu = ((RootPageMaster)root.Master).ListView;

            menu.SelectedItem = menu.ItemsSource.Cast<RootPageMenuItem>().Single(i => i.Title == "Logout");
            AndroidHost.RunUntilIdle();

            Assert.IsType<LoginPage>(AndroidHost.Screen);
            Assert.False(LoginHelpers.IsLoggedIn());
            Assert.Null(menu.SelectedItem);
            AndroidHost.Application.MainPage.SendBackButtonPressed();
            AndroidHost.RunUntilIdle();
            Assert.IsType<LoginPage>(AndroidHost.Screen);
        }
    }
}
