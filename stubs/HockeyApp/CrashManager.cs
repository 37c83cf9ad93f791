// Stand-in for HockeySDK.Xamarin's crash reporting service (not served here): it sends nothing,
// and only records and prints the registration.
using System;
using Android.App;

namespace HockeyApp.Android
{
    public static class CrashManager
    {
        public static Activity RegisteredActivity { get; private set; }

        public static void Register(Activity activity, string appId)
        {
            RegisteredActivity = activity;
            Console.WriteLine($"[hockeyapp] crash reporting registered for {activity.GetType().Name} as {appId}");
        }
    }
}
