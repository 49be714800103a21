using System;

using Android.App;
using Android.OS;
using Android.Runtime;

namespace com.zenvolia.ygorules.Droid.Architecture
{
	/// <summary>
	/// 	Preferred method for global exception handling. 
	/// </summary>
	/// <remarks>
	/// <para>
	/// 	Check out the second answer to http://stackoverflow.com/questions/5165059/how-do-android-apps-on-monodroid-handle-uncaught-exceptions
	/// </para>
	/// <para>
	/// 	In order for this class to function properly, we need to specify it in the below Application attribute 
	/// </para>
	/// </remarks>
	[Application]
	class UnhandledExceptionHandler : Application, Application.IActivityLifecycleCallbacks
	{
		/// <summary>
		/// 	The constructor
		/// </summary>
		/// <param name="handle">
		/// 	Handle passed to base() method
		/// </param>
		/// <param name="transfer">
		/// 	JniHandleOwnership parameter passed to base() method
		/// </param>
		public UnhandledExceptionHandler(IntPtr handle, JniHandleOwnership transfer)
			: base(handle, transfer)
		{ 
		}

		/// <summary>
		/// 	The currently visible Activity
		/// </summary>
		private Activity mCurrentActivity;

		/// <summary>
		/// 	Gets or sets the mCurrentActivity variable
		/// </summary>
		public Activity CurrentActivity
		{
			// Only OnActivityCreated assigns this, so it holds the most recently created Activity,
			// not necessarily the one on screen, and is null until the first Activity is created.
			get { return mCurrentActivity; }
			set { mCurrentActivity = value; }
		}

		/// <summary>
		/// 	Called when Application object is creating
		/// </summary>
		/// <remarks>
		/// 	Note that this method is called *BEFORE* OnActivityCreated(), and so we cannot yet attach 
		/// 	an Activity to it.  (Believe me, I tried...)  Still, we need to register our event handler(s) 
		/// 	before anything else nasty happens.
		/// </remarks>
		public override void OnCreate()
		{
			// The base call must come first so the Application is fully set up before handlers
			// that use Application.Context are attached.
			base.OnCreate();

			// Registers this class for the activity lifecycle callbacks, so OnActivityCreated runs.
			RegisterActivityLifecycleCallbacks(this);

			// Runs for exceptions that escape to the Android runtime; the crash report is e-mailed
			// before the process goes down. Both hooks are needed because managed exceptions on
			// other threads reach only the AppDomain event.
			AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
			{
				// Uses Application.Context rather than an Activity, since no Activity may exist
				// yet when this runs.
				AndroidShared.EmailError(args.Exception, Application.Context);
			};

			// Fires for unhandled exceptions on any managed thread; ExceptionObject is typed
			// object, so the cast assumes it is an Exception.
			AppDomain.CurrentDomain.UnhandledException += (s, e) =>
			{
				AndroidShared.EmailError((Exception)e.ExceptionObject, Application.Context);
			};
		}

		/// <summary>
		/// 	Event handler for the OnActivityCreated() callback method
		/// </summary>
		/// <param name="activity">
		/// 	Activity being created
		/// </param>
		/// <param name="savedInstanceState">
		///		The saved instance state
		/// </param>
		/// <remarks>
		/// <para>
		/// 	As is typical with .NET, we're adding our own parameters and z-index here.  Sender is now 
		/// 	index 0 (activity), and OnCreate() adds a new parameter (savedInstanceState) at index 1.
		/// </para>
		/// <para>
		/// 	http://developer.xamarin.com/api/type/Android.App.Application+IActivityLifecycleCallbacks/
		/// </para>
		/// <para>
		/// 	It's too bad this ends up getting called AFTER Application.OnCreate().
		/// </para>
		/// </remarks>
		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
			//  Make sure we always know exactly which Activity is current at all times by updating in the 
			//  appropriate event handler method:
			mCurrentActivity = activity;
		}

		/// <summary>
		/// 	Event handler for the OnActivityDestroyed() callback method
		/// </summary>
		/// <remarks>
		/// 	Typically, the activity passed to this method will be the last Activity 
		/// 	(if not the only activity) running.  We've got nothing to do here.
		/// </remarks>
		public void OnActivityDestroyed(Activity activity)
		{
		}

		/// <summary>
		/// 	Event handler for the OnActivityPaused() callback method
		/// </summary>
		/// <remarks>
		/// 	Nothing to do here
		/// </remarks>
		public void OnActivityPaused(Activity activity)
		{
		}

		/// <summary>
		/// 	Event handler for the OnActivityResumed() callback method
		/// </summary>
		/// <remarks>
		/// 	Nothing to do here
		/// </remarks>
		public void OnActivityResumed(Activity activity)
		{
		}

		/// <summary>
		/// 	Event handler for the OnActivitySaveInstanceState() callback method
		/// </summary>
		/// <remarks>
		/// 	Nothing to do here
		/// </remarks>
		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{
		}

		/// <summary>
		/// 	Event handler for the OnActivityStarted() callback method
		/// </summary>
		/// <remarks>
		/// 	Nothing to do here
		/// </remarks>
		public void OnActivityStarted(Activity activity)
		{
		}

		/// <summary>
		/// 	Event handler for the OnActivityStopped() callback method
		/// </summary>
		/// <remarks>
		/// 	Nothing to do here
		/// </remarks>
		public void OnActivityStopped(Activity activity)
		{
		}
	}
}
