/*
 * Starts the app with the login page inside a navigation stack.
 */
using DorsaNo.Views;
using Xamarin.Forms;

namespace DorsaNo
{
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
