// Stand-in for the parts of Xamarin.Android (Mono.Android) and Xamarin.Forms.Platform.Android that
// MainActivity uses; there is no Android here. The host in AndroidHost.cs plays the phone's part.
using System;
using Android.OS;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity
    {
        public int Theme { get; private set; }

        /// <summary>
        /// Only stores the id here; Android's SetTheme applies that theme resource to the activity.
        /// </summary>
        public void SetTheme(int resId)
        {
            Theme = resId;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        internal void PerformResume()
        {
            OnResume();
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Ignores both arguments and only sets up the host.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
            Platform.Android.AndroidHost.Init();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected int TabLayoutResource { get; set; }
        protected int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            AndroidHost.Load(application);
        }
    }
}
