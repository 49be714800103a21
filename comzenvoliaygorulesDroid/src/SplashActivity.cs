using System;
using System.Linq;
using System.Net;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Dependencies;
using com.zenvolia.ygorules.Droid.Architecture;
using com.zenvolia.ygorules.Network;

using System.IO;

namespace com.zenvolia.ygorules.Droid
{
	// My custom exception to display a message that is not an error.
	class Warning : Exception
	{
		public Warning (string message)
			: base (message) { }
	}

	/// <summary>
	/// NoHistory removes this screen from the back stack once it is left, so Back from the main
	/// screen does not return here.
	/// </summary>
	[Activity (Label = "Rules Resource for Yu-Gi-Oh!", MainLauncher = true, Theme = "@style/Theme.Splash", NoHistory = true)]
	public class SplashActivity : Activity
	{
		#region Initialization
		protected override void OnCreate (Bundle bundle)
		{
			try
			{
				base.OnCreate (bundle);

				// ShowError posts through this when called from the worker threads below.
				AndroidShared.CurrentActivity = this;

				// Initialize Any Xamarin Dependencies
				Shared.CreateDatabase = new CreateDatabase ();
				Shared.UserPreferences = new UserPreferences ();
				Shared.ConnectivityService = new ConnectivityService ();

				// Setup Database
				com.zenvolia.ygorules.Data.Database.GetDatabase ();

				// If Priority Update Has Been Done, Start Main
				if (Shared.DatabaseInfo.IsActivated ())
				{
					// Run Update Process In Background
					var thread1 = new Thread (UpdateDatabase);
					thread1.Start ();

					// Start Main
					this.StartMain ();
				}

				// Else Check For Priority Update First
				else
				{
					// Run Update Proccess In Background
					var thread1 = new Thread (CheckActivation);
					thread1.Start ();
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Runs on a background thread, so failures are caught here rather than ending the process.
		/// </summary>
		private void UpdateDatabase ()
		{
			try
			{
				Data.Database.UpdateDatabase (Shared.UpdatesUsername, Shared.UpdatesPassword);
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}

		// Check Activation
		private void CheckActivation ()
		{
			try
			{
				// Create Request
				HttpWebRequest objRequest = (HttpWebRequest)System.Net.WebRequest.Create (new Uri (Shared.GetUrl ("t=v")));
				objRequest.Method = "GET";

				// Open Request
				using (WebResponse wr = objRequest.GetResponse ())
				{
					// Read Response
					StreamReader str = new StreamReader (wr.GetResponseStream ());
					string responseData = str.ReadToEnd ();

					// Check Response
					var response = UpdateResponse.DecodeResponse (responseData);

					// If Failure, Set Not Activated
					if (!response.IsGoodResponse () || !response.Activate)
					{
						Shared.DatabaseInfo.Activated = 0;
					}

					// Set Activated
					else
					{
						Shared.DatabaseInfo.Activated = 1;
					}

					// Update Database Info
					Shared.CreateDatabase.Update (Shared.DatabaseInfo);
				}

				// Start Main
				this.StartMain ();
			}
			catch (WebException wex)
			{
				// This means webserver is down, but system should be left as is.
				if (wex.Message.Contains ("503"))
				{
					// Show A Warning For User
					var ex = new Warning ("The Web Server is unavailable, so activation cannot be verified. Please try again.");
					AndroidShared.ShowError (ex, this);
				}

				// Otherwise, Show Error
				else
				{
					AndroidShared.ShowError (wex, this);
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}

		// Start Main
		private void StartMain ()
		{
			try
			{
				this.StartActivity (typeof (MainActivity));
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion
	}
}
