/*
 * Backs the login page. It holds the typed email and password, runs Login when LoginCommand fires,
 * and exposes loading and error flags for the view. Login clears the error and sets loading, then
 * makes sure an instance id exists and signs in through ApiServices. It then records the user and
 * first company through LoginHelpers and pushes RootPage onto the navigation it was given. Any
 * exception in those steps becomes IsError, and loading is cleared either way.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using DorsaNo.Helpers;
using DorsaNo.Services;
using DorsaNo.Views;
using Xamarin.Forms;

namespace DorsaNo.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        readonly INavigation _navigation;
        bool _isLoading;
        bool _isError;

        public LoginViewModel(INavigation navigation)
        {
            _navigation = navigation;
            // Execute returns before Login completes; IsLoading is what the view can follow
            // meanwhile.
            LoginCommand = new Command(async () => await Login());
        }

        public string Email { get; set; }
        public string Password { get; set; }
        public ICommand LoginCommand { get; }

        public bool IsLoading
        {
            get { return _isLoading; }
            // IsNotLoading has no field of its own, so its change is announced together with
            // IsLoading's.
            set { _isLoading = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsNotLoading)); }
        }

        public bool IsNotLoading
        {
            get { return !IsLoading; }
        }

        public bool IsError
        {
            get { return _isError; }
            set { _isError = value; OnPropertyChanged(); }
        }

        public string PasswordResetHtml
        {
            get { return "Forgotten your password? <a>Reset it here</a>."; }
        }

        public string PrivacyNoticeHtml
        {
            get { return "By continuing you accept our <a>privacy notice</a>."; }
        }

        public string PasswordResetUrl
        {
            get { return $"{ApiServices.BaseUrl}/password-reset"; }
        }

        public string PrivacyNoticeUrl
        {
            get { return $"{ApiServices.BaseUrl}/privacy-notice"; }
        }

        async Task Login()
        {
            IsError = false;
            IsLoading = true;
            try
            {
                // A new id is made only while the stored one is Guid.Empty, and it is assigned
                // before it is sent.
                if (Settings.AppInstanceId == Guid.Empty)
                {
                    Settings.AppInstanceId = Guid.NewGuid();
                }

                var response = await new ApiServices().LoginAsync(Settings.AppInstanceId, Email, Password);
                // Companies[0] throws when the list is empty, which the catch below reports as a
                // login error; only the first company is recorded.
                LoginHelpers.FlagUserAsLoggedIn(response.UserId, Email, response.Companies[0].Id);
                await _navigation.PushAsync(new RootPage());
            }
            catch (Exception)
            {
                // Any exception above, including one from PushAsync, gives the same error flag.
                IsError = true;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
