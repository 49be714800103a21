// Stand-in for Android.Content and Android.Content.Res on the device stand-in: the context's
// data folder, file-backed shared preferences, assets and the device's resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Net;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        static readonly Dictionary<string, SharedPreferences> sPreferences = new Dictionary<string, SharedPreferences>();

        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public AssetManager Assets { get; } = new AssetManager();

        public Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Path.Combine(Device.DataDir, "databases", name));

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            string path = Path.Combine(Device.DataDir, "shared_prefs", name + ".xml");
            lock (sPreferences)
            {
                if (!sPreferences.TryGetValue(path, out var preferences))
                    sPreferences[path] = preferences = new SharedPreferences(path);
                return preferences;
            }
        }

        /// <summary>
        /// Only the connectivity service exists in this stub, a new manager on each call; any other
        /// name gives null, where Android returns the named system service.
        /// </summary>
        public object GetSystemService(string name) => name == ConnectivityService ? new ConnectivityManager() : null;

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void StartActivity(Intent intent) => Device.StartActivity(intent);
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> mExtras = new Dictionary<string, object>();

        public Intent(Context packageContext, Type type) { Component = type; }

        public Type Component { get; }

        public Intent PutExtra(string name, long value) { mExtras[name] = value; return this; }

        public long GetLongExtra(string name, long defaultValue) => mExtras.TryGetValue(name, out var value) ? (long)value : defaultValue;
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>Preferences kept in an XML file under the data folder's shared_prefs.</summary>
    class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly string mPath;
        readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        public SharedPreferences(string path)
        {
            mPath = path;
            if (!File.Exists(path)) return;
            foreach (var e in XDocument.Load(path).Root.Elements())
                mValues[(string)e.Attribute("name")] = e.Name == "boolean" ? (object)(bool)e.Attribute("value") : e.Value;
        }

        public IDictionary<string, object> All { get { lock (mValues) return new Dictionary<string, object>(mValues); } }

        public bool GetBoolean(string key, bool defValue) { lock (mValues) return mValues.TryGetValue(key, out var v) ? (bool)v : defValue; }

        public string GetString(string key, string defValue) { lock (mValues) return mValues.TryGetValue(key, out var v) ? (string)v : defValue; }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences mOwner;
            readonly Dictionary<string, object> mChanges = new Dictionary<string, object>();

            public Editor(SharedPreferences owner) { mOwner = owner; }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) { mChanges[key] = value; return this; }
            /// <summary>
            /// A null value is kept as null until the file is loaded again, then reads back as an
            /// empty string; Android treats putString with null as removing the key.
            /// </summary>
            public ISharedPreferencesEditor PutString(string key, string value) { mChanges[key] = value; return this; }

            public bool Commit()
            {
                lock (mOwner.mValues)
                {
                    foreach (var change in mChanges) mOwner.mValues[change.Key] = change.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(mOwner.mPath));
                    new XDocument(new XElement("map", mOwner.mValues.Select(v => v.Value is bool
                        ? new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", v.Value))
                        : new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(mOwner.mPath);
                }
                return true;
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>Reads the app's Assets folder, as built next to the app assembly.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Device.AppDir, "Assets", fileName));
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// These values are fixed in this stub apart from orientation, screen layout and screen
        /// size, which follow the tablet flag and screen; Android reports the device's own
        /// settings.
        /// </summary>
        public int Keyboard => 1;
        public int KeyboardHidden => 2;
        public int HardKeyboardHidden => 2;
        public int LayoutDirection => 0;
        public string Locale => "en_US";
        public int Mcc => 0;
        public int Mnc => 0;
        public int Navigation => 1;
        public int NavigationHidden => 2;
        public int Orientation => Device.Tablet ? 2 : 1;
        public int ScreenHeightDp => (int)(Device.ScreenHeight / Resources.System.DisplayMetrics.Density);
        public int ScreenWidthDp => (int)(Device.ScreenWidth / Resources.System.DisplayMetrics.Density);
        public int SmallestScreenWidthDp => Math.Min(ScreenHeightDp, ScreenWidthDp);
        public int ScreenLayout => Device.Tablet ? 3 : 2;
        public int Touchscreen => 3;
        public int UiMode => 17;
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels => Device.ScreenWidth;
        public int HeightPixels => Device.ScreenHeight;
        /// <summary>
        /// Density is always 2 and both dpi values 320 in this stub, so a screen 1080 pixels wide
        /// gives ScreenWidthDp 540.
        /// </summary>
        public float Density => 2f;
        public float Xdpi => 320f;
        public float Ydpi => 320f;
    }
}
