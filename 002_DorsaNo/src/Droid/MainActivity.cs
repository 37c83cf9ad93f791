/*
 * Hosts the shared Xamarin.Forms App as the portrait launcher activity and registers HockeyApp
 * crash reporting on every resume.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using HockeyApp.Android;
using Xamarin.Forms.Platform.Android;

namespace DorsaNo.Droid
{
    [Activity(Icon = "@drawable/icon", Theme = "@style/splashscreen", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The layouts and main theme are set before base.OnCreate so its setup uses them
            // instead of the splash theme.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(bundle);

            // Forms must be initialised before App is constructed.
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on each resume, so registration repeats after returning from background.
            RegisterHockeyApp();
        }

        private void RegisterHockeyApp()
        {
            string hockeyAppKey = GetHockeyAppKey();
            CrashManager.Register(this, hockeyAppKey);
        }

        private string GetHockeyAppKey()
        {
            return "YOUR_HOCKEYAPP_APP_ID";
        }
    }
}
