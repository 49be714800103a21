/*
 * Shows the about screen, fills its version and title labels from shared app values and registers
 * itself as the current activity. Any failure during setup goes to the shared error dialog.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using com.zenvolia.ygorules.Droid.Architecture;

namespace com.zenvolia.ygorules.Droid
{
	[Activity (Label = "Rules Resource for Yu-Gi-Oh!", Icon = "@drawable/Icon")]			
	public class AboutActivity : Activity
	{
		protected override void OnCreate (Bundle bundle)
		{	
			try
			{
				base.OnCreate (bundle);		
				SetContentView (Resource.Layout.AboutActivityView);
				FindViewById<TextView> (Resource.Id.VersionLabel).Text = Shared.AppVersion;
				FindViewById<TextView> (Resource.Id.AboutLabel).Text = "About " + Shared.AppTitle;
				// Set last, so an exception in an earlier step leaves the previously registered
				// activity in place.
				AndroidShared.CurrentActivity = this;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
	}
}
