// Stand-in for the phone's launcher: it gives the app a data directory of its own (unless
// XDG_DATA_HOME names one), starts the activity marked MainLauncher on the stand-in host's main
// thread, and keeps that thread running until the process is stopped.
using System;
using System.IO;
using Xamarin.Forms.Platform.Android;

if (Environment.GetEnvironmentVariable("XDG_DATA_HOME") == null)
{
    Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorsaNo"));
}

AndroidHost.Launch(typeof(DorsaNo.Droid.MainActivity).Assembly);
AndroidHost.Run();
