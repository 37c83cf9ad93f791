/*
 * Defines the menu page for the root page's master pane and the item type it lists. The page
 * creates a private view model holding the items and exposes its list view and a navigation
 * setter, both wired up by RootPage right after construction. The single Logout item calls
 * LoginHelpers.FlagUserAsLoggedOut, pushes a new LoginPage, then removes the page that was on top
 * before the push.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorsaNo.Helpers;
using DorsaNo.Views;

namespace DorsaNo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPageMaster : ContentPage
    {
        /// <summary>
        /// Public field so RootPage can subscribe to ItemSelected; it is null until the constructor
        /// assigns it.
        /// </summary>
        public ListView ListView;

        public INavigation OtherNavigation
        {
            // Write-only, and the cast assumes BindingContext is still the view model set in the
            // constructor.
            set { ((RootPageMasterViewModel)BindingContext).Navigation = value; }
        }

        public RootPageMaster()
        {
            InitializeComponent();

            BindingContext = new RootPageMasterViewModel();
            // MenuItemsListView comes from the XAML, so this must follow InitializeComponent.
            ListView = MenuItemsListView;
        }

        class RootPageMasterViewModel : INotifyPropertyChanged
        {
            public ObservableCollection<RootPageMenuItem> MenuItems { get; set; }
            public INavigation Navigation { get; set; }

            public RootPageMasterViewModel()
            {
                MenuItems = new ObservableCollection<RootPageMenuItem>(new[]
                {
                    new RootPageMenuItem 
                    { 
                        Id = 0, 
                        Title = "Logout", 
                        Command = new Command(async () =>
                        {
                            LoginHelpers.FlagUserAsLoggedOut();

                            // Navigation stays null until RootPage sets OtherNavigation, so
                            // tapping Logout before then fails here. The signed-in page leaves the
                            // stack, so back from the login page cannot return to it.
                            var signedInPage = Navigation.NavigationStack.Last();
                            // The push happens first, so the login page is already on top when the
                            // earlier page is removed beneath it.
                            await Navigation.PushAsync(new LoginPage());
                            Navigation.RemovePage(signedInPage);
                        })
                    }
                });
            }
            #region INotifyPropertyChanged Implementation
            public event PropertyChangedEventHandler PropertyChanged;
            void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // Skips raising the event when nothing has subscribed.
                if (PropertyChanged == null)
                    return;

                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }
    }

    /// <summary>
    /// RootPage executes Command when the item is selected; Id and Title are plain data.
    /// </summary>
    public class RootPageMenuItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public ICommand Command { get; set; }
    }
}
