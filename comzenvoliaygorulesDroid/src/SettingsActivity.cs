/*
 * Shows the settings screen and keeps each check box and text box in step with a setting in
 * Shared. OnCreate attaches the handlers first and then loads the stored values into the views,
 * and each handler writes the new view value back to Shared as soon as it changes. The Get Updates
 * button runs Database.UpdateDatabase on a new thread with the stored credentials. The database's
 * static progress event reports back through Database_OnDownloadUpdatesProgress, which moves
 * itself onto the UI thread before setting the status label. OnDestroy detaches the same handlers,
 * and every handler passes exceptions to AndroidShared.ShowError.
 */
using System;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Droid.Architecture;


namespace com.zenvolia.ygorules.Droid
{
	[Activity (Label = "Rules Resource for Yu-Gi-Oh!", Icon = "@drawable/Icon")]
	public class SettingsActivity : Activity
	{
		#region Views
		/// <summary>
		/// View references are looked up once in OnCreate from the Settings layout, and OnDestroy
		/// reads them again to detach the handlers.
		/// </summary>
		private Button mBtnGetUpdates;
		private CheckBox mChkWorldsMode;
		private CheckBox mChkExtraRulings;
		private CheckBox mChkPartialSearch;
		private CheckBox mChkDownloadImages;
		private CheckBox mChkKeepImages;
		private EditText mTxtUsername;
		private EditText mTxtPassword;
		private TextView mLblStatus;
		#endregion

		#region Initialization
		protected override void OnCreate (Bundle bundle)
		{
			try
			{
				base.OnCreate (bundle);

				// Set Settings View
				SetContentView (Resource.Layout.Settings);

				// Get Views
				this.mBtnGetUpdates = FindViewById<Button> (Resource.Id.btnGetUpdates);
				this.mChkWorldsMode = FindViewById<CheckBox> (Resource.Id.chkWorldsMode);
				this.mChkExtraRulings = FindViewById<CheckBox> (Resource.Id.chkExtraRulings);
				this.mChkPartialSearch = FindViewById<CheckBox> (Resource.Id.chkPartialSearch);
				this.mChkDownloadImages = FindViewById<CheckBox> (Resource.Id.chkDownloadImages);
				this.mChkKeepImages = FindViewById<CheckBox> (Resource.Id.chkKeepImages);
				this.mTxtUsername = FindViewById<EditText> (Resource.Id.txtUsername);
				this.mTxtPassword = FindViewById<EditText> (Resource.Id.txtPassword);
				this.mLblStatus = FindViewById<TextView> (Resource.Id.lblStatus);

				// Set View Event Handlers
				this.mBtnGetUpdates.Click += this.btnGetUpdates_Click;
				// Each handler is attached before the stored value is assigned. Assigning Checked
				// raises CheckedChange only when the value differs from the layout's state, and
				// the handler then writes that same value back to Shared.
				this.mChkWorldsMode.CheckedChange += this.chkWorldsMode_CheckedChange;
				this.mChkWorldsMode.Checked = Shared.WorldsMode;
				this.mChkExtraRulings.CheckedChange += this.chkExtraRulings_CheckedChange;
				this.mChkExtraRulings.Checked = Shared.ExtraRulings;
				this.mChkPartialSearch.CheckedChange += this.chkPartialSearch_CheckedChange;
				this.mChkPartialSearch.Checked = Shared.PartialSearch;
				this.mChkDownloadImages.CheckedChange += this.chkDownloadImages_CheckedChange;
				this.mChkDownloadImages.Checked = Shared.DownloadImages;
				this.mChkKeepImages.CheckedChange += this.chkKeepImages_CheckedChange;
				this.mChkKeepImages.Checked = Shared.KeepImages;
				// Assigning Text raises TextChanged, so txtUsername_TextChanged reads the box and
				// stores its text back into Shared.
				this.mTxtUsername.TextChanged += this.txtUsername_TextChanged;
				this.mTxtUsername.Text = Shared.UpdatesUsername;
				this.mTxtPassword.TextChanged += this.txtPassword_TextChanged;
				this.mTxtPassword.Text = Shared.UpdatesPassword;

				// Initialize Event Handlers
				Data.Database.OnDownloadUpdatesProgress += this.Database_OnDownloadUpdatesProgress;

				// Set Current Activity
				AndroidShared.CurrentActivity = this;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region OnDestroy
		/// <summary>
		/// Everything attached in OnCreate is detached here, when the screen is destroyed, so a
		/// pause and resume keep the controls updating Shared and the status label.
		/// </summary>
		protected override void OnDestroy ()
		{
			try
			{
				base.OnDestroy ();

				// Remove View Event Handlers
				this.mBtnGetUpdates.Click -= this.btnGetUpdates_Click;
				// The static OnDownloadUpdatesProgress event detached below holds a delegate to
				// this instance. While it stays attached, the destroyed activity stays reachable
				// and would keep receiving progress calls.
				this.mChkWorldsMode.CheckedChange -= this.chkWorldsMode_CheckedChange;
				this.mChkExtraRulings.CheckedChange -= this.chkExtraRulings_CheckedChange;
				this.mChkPartialSearch.CheckedChange -= this.chkPartialSearch_CheckedChange;
				this.mChkDownloadImages.CheckedChange -= this.chkDownloadImages_CheckedChange;
				this.mChkKeepImages.CheckedChange -= this.chkKeepImages_CheckedChange;
				this.mTxtUsername.TextChanged -= this.txtUsername_TextChanged;
				this.mTxtPassword.TextChanged -= this.txtPassword_TextChanged;

				// Remove Event Handlers
				Data.Database.OnDownloadUpdatesProgress -= this.Database_OnDownloadUpdatesProgress;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region CheckBox Event Handlers
		/// <summary>
		/// Each check box handler copies e.IsChecked, the state after the change, straight into the
		/// matching Shared setting.
		/// </summary>
		private void chkPartialSearch_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			try
			{
				Shared.PartialSearch = e.IsChecked;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region CheckBox Event Handlers
		private void chkDownloadImages_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			try
			{
				Shared.DownloadImages = e.IsChecked;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region CheckBox Event Handlers
		private void chkExtraRulings_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			try
			{
				Shared.ExtraRulings = e.IsChecked;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region CheckBox Event Handlers
		private void chkKeepImages_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			try
			{
				Shared.KeepImages = e.IsChecked;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region CheckBox Event Handlers
		private void chkWorldsMode_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			try
			{
				Shared.WorldsMode = e.IsChecked;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region Button Event Handlers
		private void btnGetUpdates_Click (object sender, EventArgs e)
		{
			try
			{
				// The network check runs on the UI thread. When no connection is found, only a
				// message is shown and no thread starts.
				if (Shared.IsNetworkConnected)
				{
					var updateThread = new Thread (() =>
					{
						// The lambda reads Shared.UpdatesUsername and UpdatesPassword when the
						// thread runs, so it uses whatever the text boxes last stored. Progress
						// comes back through Database_OnDownloadUpdatesProgress.
						Data.Database.UpdateDatabase (Shared.UpdatesUsername, Shared.UpdatesPassword);
					});
					// The download runs off the UI thread, and each click starts a separate
					// thread.
					updateThread.Start ();
				}
				else
				{
					AndroidShared.ShowMessage ("No network connection detected", this);
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// This can be raised from the worker thread that runs UpdateDatabase. Android views may
		/// only be changed on the main thread, so a call from any other thread posts itself again
		/// with the same sender and args. That second call finds the main looper's thread current
		/// and takes the else branch.
		/// </summary>
		private void Database_OnDownloadUpdatesProgress (object sender, DownloadUpdatesProgressEventArgs e)
		{
			try
			{
				// If You Are On Wrong Thread
				if (Looper.MainLooper.Thread != Java.Lang.Thread.CurrentThread ())
				{
					this.RunOnUiThread (() => this.Database_OnDownloadUpdatesProgress (sender, e));
				}
				else
				{
					// Update Status Message
					this.mLblStatus.Text = e.Status;
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Stores the box's full current text rather than the change details in e, so after any
		/// edit Shared holds exactly what is shown.
		/// </summary>
		private void txtUsername_TextChanged (object sender, Android.Text.TextChangedEventArgs e)
		{
			try
			{
				// Change Username
				Shared.UpdatesUsername = this.mTxtUsername.Text;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}

		/// <summary>
		/// As with the username, the password is saved on every change to the box, and
		/// btnGetUpdates_Click passes it to UpdateDatabase.
		/// </summary>
		private void txtPassword_TextChanged (object sender, Android.Text.TextChangedEventArgs e)
		{
			try
			{
				// Change Password
				Shared.UpdatesPassword = this.mTxtPassword.Text;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError (ex, this);
			}
		}
		#endregion
	}
}
