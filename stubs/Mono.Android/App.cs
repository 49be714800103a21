// Stand-in for Android.App: activities, the application, fragments and dialogs on the device
// stand-in (see Device.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public class Application : Context
    {
        internal static Application Current;

        public Application() { }
        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public static Context Context => Current;

        public virtual void OnCreate() { }

        internal readonly List<IActivityLifecycleCallbacks> LifecycleCallbacks = new List<IActivityLifecycleCallbacks>();
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => LifecycleCallbacks.Add(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        readonly List<ICursor> mCursors = new List<ICursor>();
        IMenu mMenu;

        public Intent Intent { get; set; }
        public FragmentManager FragmentManager { get; }
        public LayoutInflater LayoutInflater { get; }
        public MenuInflater MenuInflater { get; }
        /// <summary>The window's frame (Android.Resource.Id.Content).</summary>
        public FrameLayout Window { get; }
        public bool IsResumed { get; private set; }

        public Activity()
        {
            FragmentManager = new FragmentManager(this);
            LayoutInflater = new LayoutInflater(this);
            MenuInflater = new MenuInflater();
            Window = new FrameLayout(this) { Id = Android.Resource.Id.Content, IsWindow = true };
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void SetContentView(int layoutResId)
        {
            Window.RemoveAllViews();
            LayoutInflater.Inflate(layoutResId, Window, true);
        }

        public T FindViewById<T>(int id) where T : View => Window.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Device.OnUiThread) action();
            else Device.Post(action);
        }

        public void StartManagingCursor(ICursor cursor) { if (cursor != null) mCursors.Add(cursor); }
        public void StopManagingCursor(ICursor cursor) { mCursors.Remove(cursor); }

        internal void PerformCreate(Intent intent)
        {
            Intent = intent;
            OnCreate(null);
            // Lifecycle callbacks hear only of creation in this stub; on Android the application
            // also reports each activity's start, resume, pause, stop and destroy, and OnStart
            // runs before the resume below.
            Application.Current?.LifecycleCallbacks.ForEach(c => c.OnActivityCreated(this, null));
            FragmentManager.DispatchActivityCreated();
            PerformResume();
        }

        internal void PerformResume()
        {
            IsResumed = true;
            OnResume();
            FragmentManager.Dispatch(f => f.OnResume());
        }

        internal void PerformPause()
        {
            IsResumed = false;
            FragmentManager.Dispatch(f => f.OnPause());
            OnPause();
        }

        internal void PerformDestroy()
        {
            FragmentManager.Dispatch(f => { f.OnDestroy(); f.Activity = null; });
            OnDestroy();
            foreach (var cursor in mCursors) cursor.Close();
        }

        /// <summary>Opens the options menu and picks the item with this id.</summary>
        public bool SelectMenuItem(int itemId)
        {
            if (mMenu == null)
            {
                mMenu = new Menu();
                OnCreateOptionsMenu(mMenu);
            }
            var item = ((Menu)mMenu).Items.FirstOrDefault(i => i.ItemId == itemId);
            return item != null && OnOptionsItemSelected(item);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public int Id { get; internal set; }
        internal bool Created;

        public FragmentManager FragmentManager => Activity?.FragmentManager;

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }

        /// <summary>
        /// The request code is dropped and no result ever comes back, unlike Android, which hands
        /// the started activity's result to the fragment's OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(intent);
    }

    public class ListFragment : Fragment
    {
        public ListView ListView => View?.FindViewById<ListView>(Android.Resource.Id.List);

        public IListAdapter ListAdapter
        {
            get { return ListView?.Adapter; }
            // Setting the adapter before the fragment's view exists throws here, as ListView is
            // null; Android's ListFragment keeps the adapter and binds it once the list is
            // created.
            set { ListView.Adapter = value; }
        }
    }

    public enum FragmentTransit
    {
        None = 0,
        FragmentOpen = 4097,
        FragmentClose = 8194,
        FragmentFade = 4099
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity mActivity;
        readonly List<Fragment> mFragments = new List<Fragment>();

        internal FragmentManager(Activity activity) { mActivity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public T FindFragmentById<T>(int id) where T : Fragment => mFragments.LastOrDefault(f => f.Id == id) as T;

        /// <summary>Creates the fragment's view; a fragment from a layout tag gets the tag's id.</summary>
        internal View Attach(Fragment fragment, int id, ViewGroup container)
        {
            fragment.Activity = mActivity;
            fragment.Id = id;
            mFragments.Add(fragment);
            fragment.View = fragment.OnCreateView(mActivity.LayoutInflater, container, null);
            return fragment.View;
        }

        internal void DispatchActivityCreated()
        {
            foreach (var fragment in mFragments.Where(f => !f.Created).ToList())
            {
                fragment.Created = true;
                fragment.OnActivityCreated(null);
            }
        }

        internal void Dispatch(Action<Fragment> call)
        {
            foreach (var fragment in mFragments.Where(f => f.Created).ToList()) call(fragment);
        }

        internal void Execute(int containerId, Fragment fragment, bool replace)
        {
            var container = mActivity.FindViewById<ViewGroup>(containerId);
            if (replace)
            {
                foreach (var old in mFragments.Where(f => f.Id == containerId).ToList())
                {
                    old.OnPause();
                    old.OnDestroy();
                    mFragments.Remove(old);
                }
                container.RemoveAllViews();
            }
            var view = Attach(fragment, containerId, container);
            if (view != null) container.AddView(view);
            DispatchActivityCreated();
            if (mActivity.IsResumed) fragment.OnResume();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager mManager;
        readonly List<Action> mOps = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { mManager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            mOps.Add(() => mManager.Execute(containerViewId, fragment, false));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            mOps.Add(() => mManager.Execute(containerViewId, fragment, true));
            return this;
        }

        /// <summary>
        /// The transition is ignored in this stub, so fragments change with no animation.
        /// </summary>
        public FragmentTransaction SetTransition(FragmentTransit transit) => this;

        /// <summary>As on Android, the transaction runs later on the UI thread.</summary>
        public int Commit()
        {
            var ops = mOps.ToList();
            Device.Post(() => ops.ForEach(op => op()));
            // This stub always returns 0, where Android returns the back stack entry's id, or a
            // negative number when the transaction was not added to the back stack.
            return 0;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Dialog : Java.Lang.Object
    {
        public string Title { get; protected set; }
        public string Message { get; protected set; }
        public bool IsShowing => Device.Dialogs.Contains(this);

        public void Show()
        {
            if (!IsShowing) Device.Dialogs.Add(this);
        }

        public void Dismiss() => Device.Dialogs.Remove(this);
    }

    public class AlertDialog : Dialog
    {
        internal string ButtonText;
        internal EventHandler<DialogClickEventArgs> ButtonHandler;

        internal void Press() => ButtonHandler?.Invoke(this, new DialogClickEventArgs(-1));

        public override string ToString() => Title + ": " + Message + (ButtonText == null ? "" : " [" + ButtonText + "]");

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog mDialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { mDialog.Title = title; return this; }
            public Builder SetMessage(string message) { mDialog.Message = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                mDialog.ButtonText = text;
                mDialog.ButtonHandler = handler;
                return this;
            }

            /// <summary>
            /// Each builder holds one dialog, so calling Show again returns that same dialog, where
            /// Android's builder creates a new one on each call.
            /// </summary>
            public AlertDialog Show()
            {
                mDialog.Show();
                return mDialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            var dialog = new ProgressDialog { Title = title, Message = message };
            dialog.Show();
            return dialog;
        }
    }
}
