// Stand-in for Android.OS, Android.Runtime, Android.Net, Android.Text, Java.Lang and Java.IO on
// the device stand-in (see Device.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.StandIn;

namespace Android
{
    /// <summary>
    /// Gives the platform types the app touches fixed or minimal behaviour: Build reports a made-up
    /// device, connectivity follows Device.Offline, Java.Lang.Object holds no JNI handle, and each
    /// managed thread maps to one Java.Lang.Thread, so thread checks compare by reference.
    /// </summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
            public const int List = 16908298;
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
        public void PutLong(string key, long value) => mValues[key] = value;
        public long GetLong(string key, long defaultValue) => mValues.TryGetValue(key, out var v) ? (long)v : defaultValue;
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public Java.Lang.Thread Thread => Java.Lang.Thread.For(Device.UiThread);
    }

    /// <summary>Describes the stand-in device.</summary>
    public static class Build
    {
        public static class VERSION
        {
            public const string Release = "5.1";
        }

        public const string Board = "standin";
        public const string Bootloader = "unknown";
        public const string Brand = "standin";
        public const string CpuAbi = "x86_64";
        public const string CpuAbi2 = "";
        public const string Device = "standin";
        public const string Display = "standin-1";
        public const string Fingerprint = "standin/standin/standin:5.1/1/1:user/release-keys";
        public const string Hardware = "standin";
        public const string Host = "localhost";
        public const string Id = "1";
        public const string Manufacturer = "standin";
        public const string Model = "Device stand-in";
        public const string Product = "standin";
        public const string Radio = "unknown";
        public static string RadioVersion => "unknown";
        public const string Serial = "0";
        public const string Tags = "release-keys";
        public const long Time = 0;
        public const string Type = "user";
        public const string User = "standin";
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception ex) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(ex));

        /// <summary>A boot is a new process: handlers of an earlier boot are gone.</summary>
        internal static void Reset() => UnhandledExceptionRaiser = null;
    }

    public static class ResourceIdManager
    {
        static bool sDone;

        /// <summary>Runs the app's Resource.UpdateIdValues once, as Xamarin does.</summary>
        public static void UpdateIdValues()
        {
            if (sDone || Device.ResourceClass == null) return;
            sDone = true;
            Device.ResourceClass.GetMethod("UpdateIdValues")?.Invoke(null, null);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Always true, so any network that is returned counts as connected.
        /// </summary>
        public bool IsConnected => true;
    }

    /// <summary>Connected unless the device was started offline.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Device.Offline ? null : new NetworkInfo();
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public Class Class => new Class(GetType());

        /// <summary>
        /// Does nothing, whereas Xamarin's Object releases its Java peer here.
        /// </summary>
        public void Dispose() { }
    }

    public class Class
    {
        readonly Type mType;
        internal Class(Type type) { mType = type; }
        /// <summary>
        /// Gives the .NET full name, with '+' before nested types, rather than the Java class name
        /// Android reports.
        /// </summary>
        public string CanonicalName => mType.FullName;
    }

    public interface ICharSequence
    {
    }

    public class String : Object, ICharSequence
    {
        readonly string mValue;
        public String(string value) { mValue = value; }
        public override string ToString() => mValue;
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    /// <summary>One object a managed thread, so threads compare by reference as on a device.</summary>
    public class Thread : Object
    {
        static readonly ConditionalWeakTable<System.Threading.Thread, Thread> sThreads = new ConditionalWeakTable<System.Threading.Thread, Thread>();

        internal static Thread For(System.Threading.Thread thread) => sThreads.GetValue(thread, t => new Thread());

        public static Thread CurrentThread() => For(System.Threading.Thread.CurrentThread);
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}
