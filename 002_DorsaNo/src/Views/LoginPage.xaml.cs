/*
 * Builds the login screen without a navigation bar or back button, binds it to a LoginViewModel,
 * and immediately shows the media items page if a login already exists; two labels open the view
 * model's password-reset and privacy URLs in the system browser.
 */
using System;
using System.Windows.Input;
using DorsaNo.Helpers;
using DorsaNo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// A single command serves both labels; each tap passes its URL string, which must parse as
        /// an absolute Uri or the constructor throws.
        /// </summary>
        ICommand _navigationCommand = new Command<string>((url) => Device.OpenUri(new Uri(url)));

        public LoginPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);

            var viewModel = new LoginViewModel(Navigation);
            BindingContext = viewModel;

            if (LoginHelpers.IsLoggedIn())
            {
                var mediaItems = new MediaItemsPage();
                // The push is not awaited, so the constructor keeps running and finishes setting
                // up this page underneath the modal.
                Navigation.PushModalAsync(new NavigationPage(mediaItems));
            }

            Logo.HeightRequest = 110;

            AddLabelGestures();
        }

        void AddLabelGestures()
        {
            // The cast depends on the constructor setting BindingContext before calling this
            // method.
            var model = ((LoginViewModel)BindingContext);

            // The CommandParameter holds the URL read now, not a binding.
            PasswordResetLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = _navigationCommand,
                CommandParameter = model.PasswordResetUrl
            });

            PrivacyNoticeLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = _navigationCommand,
                CommandParameter = model.PrivacyNoticeUrl
            });
        }
    }
}
