// Stand-in for a Xamarin.Forms platform head (none runs here): the platform services Forms asks
// for, with one main thread that runs BeginInvokeOnMainThread's actions in order.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public class FormsPlatform : IPlatformServices, ISystemResourcesProvider
    {
        readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        readonly Thread mMainThread;
        int mPending;
        long mLastWork;

        public FormsPlatform()
        {
            mMainThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainContext(this));
                foreach (var action in mQueue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception ex) { Console.WriteLine("Unhandled: " + ex); }
                    finally { Interlocked.Exchange(ref mLastWork, DateTime.UtcNow.Ticks); Interlocked.Decrement(ref mPending); }
                }
            }) { IsBackground = true, Name = "main" };
            mMainThread.Start();
        }

        /// <summary>Hands Forms this platform, with the given idiom.</summary>
        public static FormsPlatform Init(bool tablet)
        {
            var platform = new FormsPlatform();
            Device.PlatformServices = platform;
            Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            return platform;
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void Run(Action action)
        {
            if (!IsInvokeRequired) { action(); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                BeginInvokeOnMainThread(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw new AggregateException(error);
            }
        }

        /// <summary>Waits until the main thread has had nothing to do for a quiet spell.</summary>
        public void WaitIdle(int quietMs = 600, int maxMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < end)
            {
                if (Volatile.Read(ref mPending) == 0 && new TimeSpan(DateTime.UtcNow.Ticks - Interlocked.Read(ref mLastWork)).TotalMilliseconds >= quietMs)
                    return;
                Thread.Sleep(50);
            }
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mMainThread;

        public void BeginInvokeOnMainThread(Action action)
        {
            Interlocked.Increment(ref mPending);
            mQueue.Add(action);
        }

        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public Ticker CreateTicker() => new TimerTicker();
        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size == NamedSize.Large ? 22 : size == NamedSize.Medium ? 18 : size == NamedSize.Small ? 14 : 16;

        public Color GetNamedColor(string name) => Color.Default;
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri);
        public IIsolatedStorageFile GetUserStoreForApplication() => null;
        public void OpenUriAction(Uri uri) { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }

        public void QuitApplication() { }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        /// <summary>Continuations of awaits begun on the main thread come back to it.</summary>
        class MainContext : SynchronizationContext
        {
            readonly FormsPlatform mPlatform;
            public MainContext(FormsPlatform platform) { mPlatform = platform; }
            public override void Post(SendOrPostCallback d, object state) => mPlatform.BeginInvokeOnMainThread(() => d(state));
        }

        class TimerTicker : Ticker
        {
            Timer mTimer;
            protected override void EnableTimer() => mTimer = new Timer(_ => SendSignals(), null, 16, 16);
            protected override void DisableTimer() => mTimer?.Dispose();
        }
    }
}
