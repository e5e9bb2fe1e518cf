// Stand-in for the phone's Xamarin.Forms platform, which can't run here: a main thread whose loop runs
// what the app posts to it and its timers in real time, animations that finish at once, and no renderer.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class Platform : IPlatformServices, ISystemResourcesProvider
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly List<(long due, long every, Func<bool> callback)> timers = new List<(long, long, Func<bool>)>();
        readonly Thread main = Thread.CurrentThread;

        // When the loop last ran something other than a timer tick (Environment.TickCount64).
        public long LastActivity { get; private set; }
        static long Now => Environment.TickCount64;

        public static Platform Init()
        {
            var platform = new Platform();
            Device.PlatformServices = platform;
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            SynchronizationContext.SetSynchronizationContext(new MainContext(platform));
            return platform;
        }

        // One turn of the main loop: the timers that are due, then all that was posted.
        public void RunPending()
        {
            foreach (var timer in timers.Where(t => t.due <= Now).ToList())
            {
                timers.Remove(timer);
                if (timer.callback())
                    timers.Add((Now + timer.every, timer.every, timer.callback));
            }
            while (queue.TryDequeue(out var action))
            {
                action();
                LastActivity = Now;
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly Platform platform;
            public MainContext(Platform platform) { this.platform = platform; }
            public override void Post(SendOrPostCallback d, object state) => platform.queue.Enqueue(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class InstantTicker : Ticker
        {
            /// <summary>
            /// With SystemEnabled false, Xamarin.Forms animations jump straight to their end. On a
            /// phone, the system ticker steps them frame by frame.
            /// </summary>
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        sealed class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != main;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => queue.Enqueue(action);
        public Ticker CreateTicker() => new InstantTicker();
        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            BeginInvokeOnMainThread(() => timers.Add((Now + (long)interval.TotalMilliseconds, (long)interval.TotalMilliseconds, callback)));
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        /// <summary>
        /// Every named size is 14 here, while Android gives each NamedSize its own size.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Returns an empty stream without fetching the URI, which Android downloads.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) { }
        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 100 by 40 whatever the constraints, while Android measures the
        /// native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
