/*
 * Gives each app test a fresh start. The constructor points the app at an API server that is
 * started once per run, and sets a new temporary data directory through XDG_DATA_HOME. It also
 * swaps in a new player and captures standard output in Output, and Dispose restores the console
 * and deletes that directory. Environment variables, Console.Out and CrossMediaManager.Current are
 * process-wide, so parallel tests are disabled for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorsaNo.Droid;
using DorsaNo.Views;
using FenbeZaApi;
using Microsoft.Extensions.Hosting;
using Plugin.MediaManager;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorsaNo.Tests
{
    /// <summary>
    /// Each test starts the app afresh on the stand-in host, with an app data directory of its own,
    /// against the API replacement that the test run starts once.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Port 0 lets the server take any free port, and the bound address is read back from Urls;
        /// Lazy starts the server on first use only.
        /// </summary>
        static readonly Lazy<string> _apiUrl = new Lazy<string>(() =>
        {
            var server = ApiServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server.Start();
            return server.Urls.First();
        });

        readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Output = new StringWriter();

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("DORSANO_API_URL", _apiUrl.Value);
            // On Linux, .NET resolves LocalApplicationData from XDG_DATA_HOME, so AppDirectory and
            // the settings file both land in this new directory.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            CrossMediaManager.Current = new MediaManagerImplementation();
            Console.SetOut(TextWriter.Synchronized(Output));
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            Directory.Delete(AppDirectory, true);
        }

        protected static string AppDirectory => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        protected static Page Launch()
        {
            AndroidHost.Launch(typeof(MainActivity).Assembly);
            return AndroidHost.Screen;
        }

        /// <summary>
        /// A preorder walk: the element comes first, then each logical child's subtree in order.
        /// Find therefore returns the earliest match in that order, and First throws when there is
        /// none.
        /// </summary>
        protected static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        protected static T Find<T>(Func<T, bool> match = null) where T : Element =>
            All(AndroidHost.Screen).OfType<T>().First(match ?? (_ => true));

        /// <summary>
        /// Assumes the first gesture recognizer is a tap recognizer; the cast throws otherwise.
        /// </summary>
        protected static void Tap(View view)
        {
            ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);
            AndroidHost.RunUntilIdle();
        }

        protected static View Row(ListView list, int index) => ((ViewCell)list.TemplatedItems[index]).View;

        protected static void PutOnDisk(string fileName) =>
            File.Copy(Path.Combine(AppContext.BaseDirectory, "media", fileName), Path.Combine(AppDirectory, fileName));

        protected IEnumerable<string> Played() =>
            Output.ToString().Split('\n').Where(l => l.StartsWith("[player] play")).Select(l => Path.GetFileName(l.Split(' ')[2]));

        protected static Page SignIn(string email, string password)
        {
            Launch();
            Find<Entry>(e => e.Placeholder == "Email").Text = email;
            Find<Entry>(e => e.Placeholder == "Password").Text = password;
            Find<Button>(b => b.Text == "Continue").SendClicked();
            AndroidHost.RunUntilIdle();
            return AndroidHost.Screen;
        }
    }
}
