/*
 * Plays a list of audio tracks through the shared CrossMediaManager player and downloads any track
 * file that is not yet on the device before playing it. OnAppearing loads the view model once and
 * selects the first item. List selection, the play/pause, previous and next buttons, and the
 * player's MediaFinished event all lead into Play. Play then starts the local file from the app
 * directory through DoPlay, resumes the current track, or calls DownloadMediaAndPlay. The fields
 * _lastSelectedItem, _lastPlayedTrackTitle, _bypassItemSelected and _isInitialTrackSelection keep
 * selection changes made from code in step with the ItemSelected handler.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DorsaNo.Downloader;
using DorsaNo.Downloader.Interfaces;
using DorsaNo.Helpers;
using DorsaNo.Models;
using DorsaNo.ViewModels;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MediaItemsPage : ContentPage
    {
        /// <summary>
        /// Item to fall back to when a download fails. It is set on the first selection, or when a
        /// track that needs no download is picked, and SetLastTrackInfoInPlayer restores it.
        /// </summary>
        MediaItemModel _lastSelectedItem;
        bool _bypassItemSelected;
        /// <summary>
        /// Stays true until the first selection is handled. That selection only shows track info
        /// and never plays or downloads, so opening the page is silent.
        /// </summary>
        bool _isInitialTrackSelection;
        /// <summary>
        /// Title of the track last started from its beginning. IsSelectedTrack compares by title,
        /// so two items with equal titles count as the same track.
        /// </summary>
        string _lastPlayedTrackTitle;
        bool _isPlaying;
        /// <summary>
        /// The setter only swaps the play button image to match the state. It never starts or stops
        /// the player, so every caller must drive the player separately.
        /// </summary>
        public bool IsPlaying { get { return _isPlaying; } set { _isPlaying = value; playButton.Source = _isPlaying ? "roundedpausebutton.png" : "playbutton3.png"; } }
        bool _isDownloading;

        public MediaItemsPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            // Each finished track moves on to the next downloaded track via Current_MediaFinished.
            CrossMediaManager.Current.MediaFinished += Current_MediaFinished;

            // SO: https://stackoverflow.com/questions/18910300/xamarin-forms-listview-first-item-is-not-highlighting-on-start-up
            _isInitialTrackSelection = true;

            this.AdjustViewElements();

            // Assigning through the property, not the field, makes the button show the play image
            // from the start.
            IsPlaying = false;
        }

        /// <summary>
        /// Adjust view attributes according to the devices we support
        /// </summary>
        private void AdjustViewElements()
        {
            var screenMargin = new Thickness(0);

            var titleStackMargin = new Thickness(10, 15, 10, 0);

            var audioBoardPadding = new Thickness(0, 7, 0, 6);

            var AudioBoardGridHeight = 90;

            var audioBoardGridMargin = new Thickness(10, 12, 10, 14);


            // Scale shrinks what each icon button draws, while its layout slot keeps the 28-unit
            // WidthRequest. A 28-wide button is therefore drawn about 19.6 units wide.
            this.WebBtn.Scale = 0.7;
            this.EmailBtn.Scale = 0.7;
            this.LogoutBtn.Scale = 0.7;
            this.WebBtn.WidthRequest = 28;
            this.EmailBtn.WidthRequest = 28;
            this.LogoutBtn.WidthRequest = 28;

            this.MainStackLayout.Margin = screenMargin;
            this.TitleStackLayout.Margin = titleStackMargin;
            this.audioBoard.Padding = audioBoardPadding;
            this.AudioBoardGrid.Margin = audioBoardGridMargin;
            this.AudioBoardGrid.HeightRequest = AudioBoardGridHeight;

        }

        /// <summary>
        /// Runs on every appearance. The view model is built and loaded only while BindingContext
        /// is null, so returning to the page reuses the loaded list. If loading fails, the user is
        /// flagged as logged out, shown an alert and sent to a modal login page, and the selection
        /// and scroll steps are skipped.
        /// </summary>
        protected async override void OnAppearing()
        {
            var abortLoading = false;

            NavigationPage.SetHasBackButton(this, false);

            // Set up view model.
            if (BindingContext == null)
            {
                // The indicator is hidden again only on the success path further down, so it keeps
                // spinning while the login page is in front.
                a_indicator.IsRunning = true;
                a_indicator.IsVisible = true;
                var viewModel = new MediaItemViewModel();

                if (await viewModel.StartLoad())
                {
                    BindingContext = viewModel;
                    // Chain to the base class OnAppearing.
                    base.OnAppearing();
                }
                else
                {
                    LoginHelpers.FlagUserAsLoggedOut();
                    await DisplayAlert("Unable to login", "A problem has occurred while logging in. Please check your internet connection and password and try again.", "OK");
                    await Navigation.PushModalAsync(new NavigationPage(new LoginPage()));
                    abortLoading = true;
                }
            }

            if (!abortLoading)
            {
                ((MediaItemViewModel)BindingContext).SelectFirstItem();
                await DescriptionScrollView.ScrollToAsync(0, -1000, false);
                ScrollToFirstMediaItem();
                NavigationPage.SetHasBackButton(this, false);
                a_indicator.IsRunning = false;
                a_indicator.IsVisible = false;
                // The page content is revealed only here, after the list is bound and scrolled.
                MainStackLayout.IsVisible = true;
            }

        }

        /// <summary>
        /// Expects ItemsSource to be an ObservableCollection&lt;MediaItemModel&gt;; any other
        /// collection type makes the cast throw. An empty list scrolls to a null item.
        /// </summary>
        private void ScrollToFirstMediaItem()
        {
            // When the view appears, we want the first media item to be visible in the list.
            if (this.MediaListView.ItemsSource != null)
            {
                var observableItems = (System.Collections.ObjectModel.ObservableCollection<MediaItemModel>)this.MediaListView.ItemsSource;
                MediaListView.ScrollTo(observableItems.FirstOrDefault(), ScrollToPosition.MakeVisible, false);
            }
        }

        /// <summary>
        /// Sets the last playback track  
        /// </summary>
        private void SetLastTrackInfoInPlayer()
        {
            // Setting SelectedItem from code raises ItemSelected when it changes; this flag makes
            // that one event only clear the flag instead of stopping playback or starting a download.
            _bypassItemSelected = MediaListView.SelectedItem != _lastSelectedItem;
            MediaListView.SelectedItem = _lastSelectedItem;
            SetTrackInfoInPlayer(_lastSelectedItem);
        }

        /// <summary>
        /// The previous and next buttons are updated only for items already on the device. For an
        /// item that still needs a download, they keep their earlier enabled state. A button is
        /// enabled whenever the wrapping search finds any downloaded track, including the current
        /// one.
        /// </summary>
        private void SetTrackInfoInPlayer(MediaItemModel item)
        {
            selectedTrackName.Text = item.Title;

            if (!item.DownloadRequired)
            {
                nextButton.IsEnabled = this.GetNextMediaIndex(item).HasValue;
                prevButton.IsEnabled = this.GetPrevMediaIndex(item).HasValue;
            }
        }

        /// <summary>
        /// Ignores the event while a code-made selection is being bypassed, or when the item is the
        /// track already playing. Otherwise it branches on download state: an undownloaded item
        /// shows its info and, after the first selection, is downloaded and played. A downloaded
        /// item stops current playback and, after the first selection, plays via Play, which reads
        /// the list's SelectedItem.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e != null && e.SelectedItem != null && !IsSelectedTrack((MediaItemModel)e.SelectedItem) && !_bypassItemSelected)
            {
                var item = (MediaItemModel)e.SelectedItem;

                if (item.DownloadRequired && !item.IsDownloading)
                {
                    SetTrackInfoInPlayer(item);
                    if (_isInitialTrackSelection)
                        _lastSelectedItem = item;
                    else
                    {
                        await DownloadMediaAndPlay(item, true);
                    }
                    _isInitialTrackSelection = false;
                }
                // A track still downloading is left to that download.
                else if (!item.IsDownloading)
                {
                    _lastSelectedItem = item;
                    // Cease playback of current track.
                    await CrossMediaManager.Current.Stop();

                    if (_isInitialTrackSelection)
                    {
                        _isInitialTrackSelection = false;
                        SetTrackInfoInPlayer(item);
                    }
                    else
                        await Play();
                }
            }
            else if (_bypassItemSelected)
            {
                _bypassItemSelected = false;
            }
        }

        /// <summary>
        /// Downloads the media.
        /// </summary>
        async Task DownloadMediaAndPlay(MediaItemModel item, bool playAfterDownload)
        {
            _isDownloading = true;

            // If the item is already downloading, nothing happens, so a second tap on the same row
            // starts no second transfer.
            if (item != null && !item.IsDownloading)
            {
                // Display loader on UI.
                try
                {
                    item.IsDownloading = true;

                    var progressReporter = new Progress<DownloadBytesProgress>();

                    // Progress can be reported off the UI thread, so each percentage is posted to
                    // the main thread before it is written to the item.
                    progressReporter.ProgressChanged += (s, _args) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            item.DownloadProgress = _args.PercentComplete;
                        });
                    };

                    // The transfer is started on a worker thread. The await resumes here, so the
                    // alerts and Play that follow run after it completes.
                    var downloadResult = await Task.Run(async () =>
                    {
                        var downloadSuccessful = await MediaDownloadAsync(progressReporter, item);
                        return downloadSuccessful;

                    });

                    // A false result and a thrown exception end the same way: selection falls back
                    // to the last item and the same alert is shown. The finally block clears
                    // IsDownloading in every case, so the item can be retried.
                    if (!downloadResult)
                    {
                        SetLastTrackInfoInPlayer();
                        await DisplayAlert("Unable to download track", "An error occurred while downloading the track. Please try again.", "OK");
                    }
                    else if (playAfterDownload)
                    {
                        // Download successful, begin playing track.
                        await Play(item);
                    }
                }
                catch (Exception)
                {
                    SetLastTrackInfoInPlayer();
                    await DisplayAlert("Unable to download track", "An error occurred while downloading the track. Please try again.", "OK");
                }
                finally
                {
                    item.IsDownloading = false;
                }
            }

            _isDownloading = false;
        }


        /// <summary>
        /// Downloads the media async.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <returns>A true boolean value if the file was downloaded successfully.</returns>
        async Task<bool> MediaDownloadAsync(Progress<DownloadBytesProgress> progressReporter, MediaItemModel item)
        {
            // The manager is the global platform instance from DependencyService.
            var manager = DependencyService.Get<IDownloadManager>(DependencyFetchTarget.GlobalInstance);
            var downloadTask = manager.CreateDownloadTask(
                progressReporter,
                Settings.CompanyId,
                0,
                item.FileName,
                item.SAS);

            var downloadResult = await downloadTask;

            // On success, the duration is read from the file at app directory plus FileName, the
            // same path Play builds. Clearing DownloadRequired makes the item reachable by the
            // previous and next searches.
            if (downloadResult)
            {
                item.Duration = manager.GetTrackDuration(Path.Combine(manager.GetAppDirectory(), item.FileName));
                item.DownloadRequired = false;
            }

            return downloadResult;
        }

        private bool IsSelectedTrack(MediaItemModel item)
        {
            // Before any track has played, the stored title is null, so only an item with a null
            // Title would match.
            return _lastPlayedTrackTitle == item.Title;
        }

        protected override bool OnBackButtonPressed()
        {
            // Stop is started without awaiting because this override must return synchronously.
            if (IsPlaying)
                CrossMediaManager.Current.Stop();

            return base.OnBackButtonPressed();
        }

        #region UI Interactions
        async void Logout_Clicked(object sender, EventArgs e)
        {
            var result = await DisplayAlert("Logout", "Are you sure you would like to logout?", "Yes", "No");
            if (result)
            {
                await Logout();
            }
        }

        async Task Logout()
        {
            // Cease playback of current track.
            if (IsPlaying)
                await CrossMediaManager.Current.Stop();

            // The logged-out flag is set before navigating, so it is already in place when the
            // login page appears.
            LoginHelpers.FlagUserAsLoggedOut();

            // If a LoginPage is already on the stack it is popped back to; otherwise a new one is
            // pushed and this page leaves the stack, so back cannot return to it.
            var loginPage = Navigation.NavigationStack.FirstOrDefault(p => p is LoginPage);
            if (loginPage != null)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PushAsync(new LoginPage());
                Navigation.RemovePage(this);
            }
        }


        async void playButton_Clicked(object sender, EventArgs e)
        {
            // The button toggles on the page's IsPlaying flag, not on a state queried from the
            // player.
            if (IsPlaying)
                await Pause();
            else
                await Play();
        }

        /// <summary>
        /// Defaults to the list's current selection; with no selection it does nothing. For a new
        /// track, it plays the local file if present, or downloads it. That download then calls
        /// Play again with the item, and this time the file exists. For the track already started,
        /// it only resumes, and only when paused.
        /// </summary>
        private async Task Play(MediaItemModel item = null)
        {
            if (item == null)
                item = (MediaItemModel)MediaListView.SelectedItem;

            if (item != null)
            {
                var downloadService = DependencyService.Get<IDownloadManager>(DependencyFetchTarget.GlobalInstance);
                var url = Path.Combine(downloadService.GetAppDirectory(), item.FileName);

                if (!IsSelectedTrack(item))
                {
                    // Validate file exists before trying to play.
                    if (File.Exists(url))
                        await DoPlay(true, item, url);
                    else
                        // Start downloading file.
                        await DownloadMediaAndPlay(item, true);
                }
                else
                {
                    // Don't try to restart the track if it is already playing.
                    if (!IsPlaying)
                        await DoPlay(false, item, url);
                }
            }
        }

        async Task DoPlay(bool playFromBeginning, MediaItemModel item = null, string url = null)
        {
            IsPlaying = true;
            var uri = new Uri(url).AbsolutePath;
            var file = "file://"+uri;

            if (playFromBeginning)
            {
                SetTrackInfoInPlayer(item);

                // Storing the title makes later selections of this same track resume instead of
                // restart.
                _lastPlayedTrackTitle = item.Title;
                await CrossMediaManager.Current.Play(file);
            }
            else
                await CrossMediaManager.Current.PlayPause();
        }

        async Task Pause()
            {
            // The player keeps its position, so Play on the same track resumes it.
            IsPlaying = false;
            await CrossMediaManager.Current.Pause();
            }

        async void Current_MediaFinished(object sender, Plugin.MediaManager.Abstractions.EventArguments.MediaFinishedEventArgs e)
        {
            // After the last downloaded track, the search in Next wraps to the first downloaded
            // one. When the finished track is the only one downloaded, Next returns early and
            // playback stays stopped.
            IsPlaying = false;
            // Audio finished playing - play next item.
            await Next();
        }

        /// <summary>
        /// Walks backward from the item with wrap-around and returns the first index whose file is
        /// downloaded. Example: four items, current 0, downloaded at 0 and 2. The walk goes x=3
        /// (wrapped, needs download), then x=2 (downloaded), so it returns 2.
        /// </summary>
        int? GetPrevMediaIndex(MediaItemModel mediaItem)
            {
            var vm = (MediaItemViewModel)BindingContext;

            if (mediaItem != null)
            {
                var currentIndex = vm.MediaItems.IndexOf(mediaItem);
                var x = currentIndex;

                var stillSearching = true;
                do
                {
                    // Find previous song.
                    if (x > 0)
                    {
                        x--;
                    }
                    else
                        // Wrap round.
                        x = vm.MediaItems.Count - 1;

                    // If no track in the list is downloaded and the current one is not either,
                    // this condition never holds, and the search ends with null once it is back
                    // at the current index.
                    if (!vm.MediaItems[x].DownloadRequired)
                    {
                        stillSearching = false;
                        return x;
                    }
                }
                while (stillSearching && x != currentIndex);
            }

            return null;
            }

        /// <summary>
        /// Walks forward with wrap-around. On its way back to the current index it tests that item
        /// too, so a downloaded current item can be returned. Example: three items, only index 1
        /// downloaded, current 1. The walk goes x=2, then x=0, then x=1, so it returns 1.
        /// </summary>
        int? GetNextMediaIndex(MediaItemModel mediaItem)
            {
            var vm = (MediaItemViewModel)BindingContext;

            if (mediaItem != null)
            {
                var currentIndex = vm.MediaItems.IndexOf(mediaItem);
                var x = currentIndex;

                var stillSearching = true;
                do
                {
                    if (x < vm.MediaItems.Count - 1)
                    {
                        x++;
                    }
                    else
                        x = 0;

                    if (!vm.MediaItems[x].DownloadRequired)
                    {
                        stillSearching = false;
                        return x;
                    }
                }
                while (stillSearching && x != currentIndex);
            }

            return null;
            }

        async void prevButton_Clicked(object sender, EventArgs e)
        {
            await Prev();
        }

        /// <summary>
        /// Unlike Next, this has no same-item check. When the search returns the current index,
        /// that track is stopped and Play is called for it again.
        /// </summary>
        async Task Prev()
        {
            if (MediaListView.SelectedItem != null)
            {
                var vm = (MediaItemViewModel)BindingContext;
                var selectedMediaItem = (MediaItemModel)MediaListView.SelectedItem;
                var index = this.GetPrevMediaIndex(selectedMediaItem);

                if (index != null)
                {
                    // Setting SelectedItem from code raises ItemSelected, and _bypassItemSelected
                    // is not set first, so that handler also reacts to this change.
                    MediaListView.SelectedItem = vm.MediaItems[index.Value];

                    await CrossMediaManager.Current.Stop();
                    IsPlaying = false;

                    await Play();
                }
            }
        }

        private async void nextButton_Clicked(object sender, EventArgs e)
        {
            await this.Next();
        }

        /// <summary>
        /// Also called from Current_MediaFinished. Playback is stopped before comparing items, so
        /// when the only downloaded track is the current one, it returns leaving the player
        /// stopped.
        /// </summary>
        public async Task Next()
        {
            if (MediaListView.SelectedItem != null)
            {
                var vm = (MediaItemViewModel)BindingContext;

                var selectedMediaItem = (MediaItemModel)MediaListView.SelectedItem;
                var index = GetNextMediaIndex(selectedMediaItem);

                if (index != null)
                {
                    {
                        // Cease playback of current track.
                        await CrossMediaManager.Current.Stop();
                        IsPlaying = false;

                        var newItem = vm.MediaItems[index.Value];

                        if (newItem == selectedMediaItem)
                        {
                            return;
                        }
                        else
                        {
                            MediaListView.SelectedItem = newItem;
                            await Play();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: five items, item at index 4, and 4+1 equals 5, so it returns true. An item
        /// missing from the list gives an IndexOf of -1, which is true only for an empty list.
        /// </summary>
        private bool IsLastTrack(MediaItemModel mediaItem)
        {
            var vm = (MediaItemViewModel)BindingContext;

            var currentIndex = vm.MediaItems.IndexOf(mediaItem);

            return (currentIndex + 1) == vm.MediaItems.Count;
        }

        void OpenWebsiteCommand(object sender, EventArgs args)
        {
            try
            {
                var vm = (MediaItemViewModel)BindingContext;
                if (!vm.Company.Url.StartsWith("http://") && !vm.Company.Url.StartsWith("https://"))
                    vm.Company.Url = $"http://{vm.Company.Url}";

                Device.OpenUri(new Uri(vm.Company.Url));
            }
            catch (Exception)
            {
                // The alert is not awaited because this handler is synchronous.
                DisplayAlert("Unable to open website", "An error occurred while opening the web browser. Please try again.", "OK");

            }
        }

        void SendEmailCommand(object sender, EventArgs args)
        {
            try
            {
                var vm = (MediaItemViewModel)BindingContext;
                // A null Company or an address that makes an invalid URI throws here and ends in
                // the alert below.
                Device.OpenUri(new Uri($"mailto:{vm.Company.Email}"));
            }
            catch (Exception)
            {
                DisplayAlert("Unable to open email client", "An error occurred while opening the email client. Please try again.", "OK");
            }
        }

        async void DownloadFileCommand(object sender, EventArgs args)
        {
            // The tapped Image's grandparent StackLayout carries the row's MediaItemModel as its
            // BindingContext. That holds only while the row template nests the image this way;
            // otherwise the casts throw.
            var image = (Image)sender;
            // https://forums.xamarin.com/discussion/16126/image-source-except-a-function-when-getting-pressed
            // https://forums.xamarin.com/discussion/44019/xamarin-forms-binding-contextual-on-image-objects-in-list-view#latest
            var sl = (StackLayout)image.Parent.Parent;
            var currentItem = (MediaItemModel)sl.BindingContext;

            // Do not play after downloading.
            await this.DownloadMediaAndPlay(currentItem, false);
        }
        #endregion
    }
}
