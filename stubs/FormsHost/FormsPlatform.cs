// Stand-in for a Xamarin.Forms platform head (none runs here): the platform services Forms asks
// for, on the Android device stand-in's UI thread.
using System;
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
        /// <summary>Hands Forms this platform, with the given idiom. The device stand-in's UI
        /// thread, started by its boot, is the main thread, as on Android.</summary>
        public static FormsPlatform Init(bool tablet)
        {
            var platform = new FormsPlatform();
            Device.PlatformServices = platform;
            Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            return platform;
        }

        public bool IsInvokeRequired => !Android.StandIn.Device.OnUiThread;
        public void BeginInvokeOnMainThread(Action action) => Android.StandIn.Device.Post(action);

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
        /// <summary>
        /// Forms gets a null store in this stub, where the Android platform hands it the app's
        /// isolated storage file.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => null;
        /// <summary>
        /// Opening a URI does nothing here, where Android starts an activity that views it.
        /// </summary>
        public void OpenUriAction(Uri uri) { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }

        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 0 by 0 in this stub, rather than the size its native renderer
        /// measures on Android.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        class TimerTicker : Ticker
        {
            Timer mTimer;
            protected override void EnableTimer() => mTimer = new Timer(_ => SendSignals(), null, 16, 16);
            protected override void DisableTimer() => mTimer?.Dispose();
        }
    }
}
