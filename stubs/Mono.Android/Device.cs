// Stand-in for an Android device running the app: one UI thread, the activity back stack, the
// app's data folder, its resources and assets, and the dialogs on the screen. Not Android itself:
// it does just what the app's code relies on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace Android.StandIn
{
    /// <summary>
    /// Runs the app in-process as a device would. Boot resets the shared static state, starts one
    /// background "main" thread fed by a queue, and creates the [Application] class on that thread.
    /// Every later step, from starting an activity to pressing Back or a dialog button, is posted
    /// to the same queue, so callers invoke these methods and then WaitIdle until the queue has
    /// been quiet for a spell. After the first uncaught exception, which is stored in Crash, queued
    /// work is skipped instead of the process ending.
    /// </summary>
    public static class Device
    {
        public static Assembly AppAssembly { get; private set; }
        public static string AppDir { get; private set; }
        public static string DataDir { get; private set; }
        public static bool Tablet { get; private set; }
        public static bool Offline { get; set; }
        public static int ScreenWidth => Tablet ? 1280 : 720;
        public static int ScreenHeight => Tablet ? 800 : 1280;

        public static readonly List<Activity> Stack = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        public static Exception Crash { get; private set; }
        public static Type ResourceClass { get; private set; }

        static BlockingCollection<Action> sQueue;
        static int sPending;
        static long sLastWork;
        internal static System.Threading.Thread UiThread { get; private set; }

        /// <summary>Loads the app: data folder, resources, the [Application] class and its OnCreate.</summary>
        public static Application Boot(Assembly app, string dataDir, bool tablet = false, bool offline = false)
        {
            AppAssembly = app;
            AppDir = Path.GetDirectoryName(new Uri(app.CodeBase).LocalPath);
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Tablet = tablet;
            Offline = offline;
            Crash = null;
            AndroidEnvironment.Reset();
            Stack.Clear();
            Dialogs.Clear();
            var designer = app.GetCustomAttributes(typeof(ResourceDesignerAttribute), false).Cast<ResourceDesignerAttribute>().First();
            ResourceClass = app.GetType(designer.FullName, true);
            if (UiThread == null)
            {
                sQueue = new BlockingCollection<Action>();
                UiThread = new System.Threading.Thread(Loop) { IsBackground = true, Name = "main" };
                UiThread.Start();
            }
            Application application = null;
            Run(() =>
            {
                var type = app.GetTypes().First(t => t.IsDefined(typeof(ApplicationAttribute), false));
                application = (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application.Current = application;
                application.OnCreate();
            });
            return application;
        }

        /// <summary>Starts the activity whose [Activity] says MainLauncher.</summary>
        public static void Launch()
        {
            var main = AppAssembly.GetTypes().First(t => t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
            StartActivity(new Intent(Application.Context, main));
        }

        public static Activity Top => Stack.Count == 0 ? null : Stack[Stack.Count - 1];
        public static bool Finished => Stack.Count == 0 || Crash != null;

        static void Loop()
        {
            // As on Android, awaits begun on the UI thread come back to it.
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in sQueue.GetConsumingEnumerable())
            {
                try
                {
                    if (Crash == null) action();
                }
                catch (Exception ex)
                {
                    Crash = ex;
                    AndroidEnvironment.Raise(ex);
                }
                finally
                {
                    Interlocked.Exchange(ref sLastWork, DateTime.UtcNow.Ticks);
                    Interlocked.Decrement(ref sPending);
                }
            }
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
        }

        public static bool OnUiThread => System.Threading.Thread.CurrentThread == UiThread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref sPending);
            sQueue.Add(action);
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Run(Action action)
        {
            if (OnUiThread) { action(); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw new TargetInvocationException(error.Message, error);
            }
        }

        /// <summary>Waits until the UI thread has had nothing to do for a quiet spell.</summary>
        public static void WaitIdle(int quietMs = 1500, int maxMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(maxMs);
            while (DateTime.UtcNow < end)
            {
                if (Volatile.Read(ref sPending) == 0 && new TimeSpan(DateTime.UtcNow.Ticks - Interlocked.Read(ref sLastWork)).TotalMilliseconds >= quietMs)
                    return;
                System.Threading.Thread.Sleep(50);
            }
        }

        internal static void StartActivity(Intent intent)
        {
            Post(() =>
            {
                var previous = Top;
                previous?.PerformPause();
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                Stack.Add(activity);
                activity.PerformCreate(intent);
                if (previous != null && IsNoHistory(previous))
                {
                    previous.PerformDestroy();
                    Stack.Remove(previous);
                }
            });
        }

        static bool IsNoHistory(Activity activity) =>
            activity.GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.NoHistory);

        /// <summary>Back: finishes the top activity and resumes the one below.</summary>
        public static void Back()
        {
            Post(() =>
            {
                var top = Top;
                if (top == null) return;
                top.PerformPause();
                top.PerformDestroy();
                Stack.Remove(top);
                Top?.PerformResume();
            });
        }

        /// <summary>Presses the button of the top dialog and closes it.</summary>
        public static void PressOk()
        {
            Post(() =>
            {
                var dialog = Dialogs.LastOrDefault();
                if (dialog == null) return;
                // The dialog is dismissed before its button is pressed, whereas Android calls the
                // button's listener first and dismisses the dialog afterwards.
                dialog.Dismiss();
                (dialog as AlertDialog)?.Press();
            });
        }

        public static string IdName(int id)
        {
            if (id == Android.Resource.Id.Content) return "content";
            if (id == Android.Resource.Id.List) return "list";
            var field = ResourceClass.GetNestedType("Id").GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            return field?.Name;
        }

        internal static int Lookup(string kind, string name)
        {
            var field = ResourceClass.GetNestedType(kind)?.GetField(name);
            if (field == null) throw new InvalidOperationException("No resource " + kind + "." + name);
            return (int)field.GetValue(null);
        }

        internal static string LayoutPath(int layoutId)
        {
            var field = ResourceClass.GetNestedType("Layout").GetFields().First(f => (int)f.GetValue(null) == layoutId);
            string large = Path.Combine(AppDir, "Resources", "layout-large", field.Name + ".xml");
            return Tablet && File.Exists(large) ? large : Path.Combine(AppDir, "Resources", "layout", field.Name + ".xml");
        }

        internal static string StringValue(string name)
        {
            var doc = System.Xml.Linq.XDocument.Load(Path.Combine(AppDir, "Resources", "values", "Strings.xml"));
            return doc.Root.Elements("string").First(e => (string)e.Attribute("name") == name).Value;
        }
    }
}
