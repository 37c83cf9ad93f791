// Stand-in for the phone: what Xamarin.Forms' Android renderers and the OS do for the app, without
// drawing anything. It runs a main-thread loop, makes pages appear and disappear as they are shown,
// pushed, popped and shown modally, answers ScrollView scrolls, and writes what the screen would
// show (pages, alerts, addresses opened) to standard output. Tests use its public members to play
// the user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class AndroidHost
    {
        static readonly object _alertSubscriber = new object();
        static readonly HashSet<Element> _hooked = new HashSet<Element>();
        static MainLoop _loop = new MainLoop();

        public static Application Application { get; private set; }
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>
        /// The page the user sees: the top modal or main page, through navigation and detail pages.
        /// </summary>
        public static Page Screen
        {
            get
            {
                var page = Top;
                while (page is NavigationPage || page is FlyoutPage)
                {
                    page = (page as NavigationPage)?.CurrentPage ?? ((FlyoutPage)page).Detail;
                }

                return page;
            }
        }

        static Page Top
        {
            get { return Application.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.MainPage; }
        }

        /// <summary>
        /// Starts the app as the phone's launcher does: on a new main-thread loop, the activity marked
        /// MainLauncher is created, then resumed.
        /// </summary>
        public static Activity Launch(Assembly assembly)
        {
            Alerts.Clear();
            OpenedUris.Clear();
            _hooked.Clear();
            _loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(_loop);
            var type = assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (Activity)Activator.CreateInstance(type);
            _loop.Post(_ =>
            {
                activity.PerformCreate(new Bundle());
                activity.PerformResume();
            }, null);
            RunUntilIdle();
            return activity;
        }

        /// <summary>
        /// Runs the main loop until nothing is queued and no async work is in flight but what waits
        /// for an alert to be answered.
        /// </summary>
        public static void RunUntilIdle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            _loop.Run(() => _loop.IsIdle(Alerts.Count(a => !a.Result.Task.IsCompleted)) || DateTime.UtcNow > deadline);
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("The main loop did not become idle.");
            }
        }

        /// <summary>
        /// Runs the main loop for as long as the app runs.
        /// </summary>
        public static void Run()
        {
            _loop.Run(() => false);
        }

        internal static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(_alertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(_alertSubscriber, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[screen] alert \"{alert.Title}\": {alert.Message} [{string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
                Alerts.Add(alert);
            });
        }

        internal static void Load(Application application)
        {
            Application = application;
            application.PageAppearing += (s, page) =>
            {
                if (!(page is NavigationPage))
                {
                    Console.WriteLine($"[screen] {page.GetType().Name} appears");
                }
            };
            application.ModalPushing += (s, e) => Hide(Top);
            application.ModalPushed += (s, e) => Show(e.Modal);
            application.ModalPopped += (s, e) =>
            {
                Hide(e.Modal);
                Show(Top);
            };
            application.SendStart();
            Show(Top);
        }

        static void Show(Page page)
        {
            Hook(page);
            page.SendAppearing();
            if (page is FlyoutPage masterDetail)
            {
                Show(masterDetail.Detail);
            }
        }

        static void Hide(Page page)
        {
            page.SendDisappearing();
            if (page is FlyoutPage masterDetail)
            {
                Hide(masterDetail.Detail);
            }
        }

        /// <summary>
        /// Does for each page, navigation page and scroll view what its renderer would.
        /// </summary>
        static void Hook(Element element)
        {
            if (_hooked.Add(element))
            {
                if (element is Page page)
                {
                    page.IsPlatformEnabled = true;
                }

                if (element is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) =>
                    {
                        var stack = navigation.Navigation.NavigationStack;
                        Hide(stack[stack.Count - 2]);
                        Show(e.Page);
                    };
                    navigation.Popped += (s, e) =>
                    {
                        Hide(e.Page);
                        Show(navigation.CurrentPage);
                    };
                }

                if (element is ScrollView scrollView)
                {
                    scrollView.ScrollToRequested += (s, e) =>
                    {
                        // The position is set at once and ScrollFinished is raised straight away;
                        // Android's renderer scrolls the native view, animated when asked.
                        scrollView.SetScrolledPosition(e.ScrollX, e.ScrollY);
                        scrollView.SendScrollFinished();
                    };
                }
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Hook(child);
            }
        }

        /// <summary>
        /// The main thread: posted work runs in order, async void work is counted while in flight,
        /// and an exception escaping it is written out instead of ending the app.
        /// </summary>
        sealed class MainLoop : SynchronizationContext
        {
            readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
            int _inFlight;

            public override void Post(SendOrPostCallback d, object state)
            {
                _work.Add(() => d(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _inFlight);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _inFlight);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public bool IsIdle(int waiting)
            {
                return _work.Count == 0 && _inFlight <= waiting;
            }

            public void Run(Func<bool> done)
            {
                SetSynchronizationContext(this);
                while (!done())
                {
                    if (_work.TryTake(out var work, 20))
                    {
                        try
                        {
                            work();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine($"[host] unhandled exception: {e}");
                        }
                    }
                }
            }
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                // Gives an empty dictionary, so none of the system styles that Android's provider
                // supplies exist here.
                return new ResourceDictionary();
            }
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired
            {
                get { return SynchronizationContext.Current != _loop; }
            }

            public OSAppTheme RequestedTheme
            {
                // Always Unspecified, whereas Android reports the device's light or dark setting.
                get { return OSAppTheme.Unspecified; }
            }

            public string RuntimePlatform
            {
                get { return Device.Android; }
            }

            public void BeginInvokeOnMainThread(Action action)
            {
                _loop.Post(_ => action(), null);
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies().Union(new[] { typeof(Xaml.Extensions).Assembly }).ToArray();
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                return new[] { 14d, 10, 12, 14, 18, 22, 14, 14, 14, 14, 14 }[(int)size];
            }

            public Color GetNamedColor(string name)
            {
                // Every name gives Color.Default, whereas Android looks the name up among its
                // system colours.
                return Color.Default;
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every view measures as an empty request of zero size, whereas Android measures
                // the native view.
                return new SizeRequest();
            }

            public void OpenUriAction(Uri uri)
            {
                // Only writes and records the address, where Android hands it to another app to
                // open.
                Console.WriteLine($"[screen] opens {uri}");
                OpenedUris.Add(uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
                {
                    if (callback())
                    {
                        StartTimer(interval, callback);
                    }
                }));
            }

            public void QuitApplication()
            {
                Console.WriteLine("[screen] app closed");
            }

            public Ticker CreateTicker()
            {
                // Any animation throws here, whereas Android drives it from a frame ticker.
                throw new NotSupportedException("Nothing is animated on the stand-in host.");
            }

            public string GetHash(string input)
            {
                throw new NotSupportedException();
            }

            public string GetMD5Hash(string input)
            {
                throw new NotSupportedException();
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                throw new NotSupportedException();
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                throw new NotSupportedException();
            }
        }
    }
}
