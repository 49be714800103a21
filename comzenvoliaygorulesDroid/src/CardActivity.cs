using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading;

using Mono.Data.Sqlite;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Dependencies;
using com.zenvolia.ygorules.Droid.Architecture;

namespace com.zenvolia.ygorules.Droid
{
	/// <summary>
	/// 	Used to show Information about a Card
	/// </summary>
	[Activity(Label = "Rules Resource for Yu-Gi-Oh!", Icon="@drawable/Icon")]
	public class CardActivity : Activity
	{
		/// <summary>
		/// 	The Database ID of the Card being viewed
		/// </summary>
		private Int64 mId;

		/// <summary>
		/// 	Called when the Activity is first being created
		/// </summary>
		/// <param name="bundle">
		/// 	A Bundle representing any previous state the Activity was in
		/// </param>
		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				// base.OnCreate must run before the fragment transaction, otherwise
				// FragmentManager is not ready.
				base.OnCreate(bundle);

				//	Get the ID of the specified card
				mId = Intent.GetLongExtra("id", 0);

				//	Run through the creation of the CardFragment class
				CardFragment fragment = CardFragment.NewCardFragment(mId);
				FragmentTransaction ft = FragmentManager.BeginTransaction();
				// The fragment fills the whole window through the system content frame, so no
				// layout of its own is needed.
				ft.Add(Android.Resource.Id.Content, fragment);
				ft.Commit();

				//	Make sure we always know exactly which Activity is current at all times by updating in the 
				//	appropriate event handler method:
				AndroidShared.CurrentActivity = this;
			}
			catch (Exception ex)
			{
				// Errors are shown instead of rethrown, so a failure leaves an empty screen rather
				// than a crash.
				AndroidShared.ShowError(ex, this);
			}
		}
	}

	/// <summary>
	/// 	Used to show Information about a Card
	/// </summary>
	public class CardFragment : Fragment
	{
		/// <summary>
		/// 	The database ID of a Card
		/// </summary>
        public Int64 CardId;

		/// <summary>
		/// 	The Card that is currently being shown
		/// </summary>
        Card mCard;

		/// <summary>
		/// 	If an exception is thrown on another thread, it will be put here 
		/// 	so it can be thrown on the UI thread.
		/// </summary>
		private Exception mThreadException = null;

		/// <summary>
		/// 	Used to View the Card Full Screen
		/// </summary>
		private Button mBtnViewCard;

		/// <summary>
		/// 	Sets the Arugments for creating a new CardFragment
		/// </summary>
		/// <param name="cardId">
		/// 	The database ID of a Card
		/// </param>
		public static CardFragment NewCardFragment(Int64 cardId)
        {
            CardFragment fragment = new CardFragment();
            // The id goes into Arguments so it survives fragment re-creation; OnCreateView reads
            // it from there when the host Intent carries none.
            fragment.Arguments = new Bundle();
            fragment.Arguments.PutLong("id", cardId);
            return fragment;
        }

		/// <summary>
		/// 	Changes the Card to a new Card using the ID of the new Card
		/// </summary>
		/// <param name="newCardId">
		/// 	The ID of the new Card
		/// </param>
        public void ChangeCard(Int64 newCardId)
        {
            CardId = newCardId;

            // Ids of zero or less are treated as "no card": the name is cleared and nothing is
            // loaded.
            if (CardId > 0)
            {
                // The database read runs off the UI thread; GetCardInfo then posts FillCardInfo
                // back onto the UI thread.
                Thread getCardInfoThread = new Thread(new ThreadStart(GetCardInfo));
                getCardInfoThread.Start();
            }
            else
            {
                // Called from the UI thread, so the view can be changed directly here.
                Activity.FindViewById<TextView>(Resource.Id.lblSortName).SetText(String.Empty, TextView.BufferType.Normal);
            }
        }

		/// <summary>
		/// 	Creates the View used to show the Information about the Card
		/// </summary>
		/// <returns></returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			try
			{
				// This is the View used to host all of the TextViews
				View view = inflater.Inflate(Resource.Layout.card, container, false);

				mBtnViewCard = view.FindViewById<Button>(Resource.Id.btnViewCard);
				// The handler is attached on every view creation, and each new view gets its own
				// button.
				mBtnViewCard.Click += new EventHandler(btnViewCard_Click);

				//	If the Intent has an ID, it takes precedence. In Tablet Mode the Intent has none, so the
				//	id comes from the fragment's Arguments.
				CardId = Activity.Intent.GetLongExtra("id", Arguments.GetLong("id", 0));

				// Zero means neither the Intent nor the Arguments carried an id.
				if (CardId != 0)
				{
					// When starting a new Activity, GetCardInfo should be called.
					Thread getCardInfoThread = new Thread(new ThreadStart(GetCardInfo));
					// The thread is started before the view is returned, so FillCardInfo can run
					// before the view is attached; it finds views through Activity.
					getCardInfoThread.Start();
				}
				else
				{
					// No card was specified, so clear the card name
					view.FindViewById<TextView>(Resource.Id.lblSortName).SetText(String.Empty, TextView.BufferType.Normal);
				}

				// Make sure the screen is scrolled fully up.
				view.ScrollTo(0, 0);

				// On failure null is returned, and the fragment then has no view.
				return view;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
				return null;
			}
        }

		/// <summary>
		/// 	Handler for Button 'btnViewCard.OnClick'
		/// </summary>
		/// <param name="sender">
		/// 	An object representing the source of the event
		/// </param>
		/// <param name="e">
		/// 	Event arguments passed to the event handler method
		/// </param>
		/// <remarks>
		/// 	Loads the full-screen image of the Card
		/// </remarks>
		private void btnViewCard_Click(object sender, EventArgs e)
		{
			String imageUrl = String.Empty;

			try
			{
				// mCard is set only once GetCardInfo finishes, so a click before that throws and
				// is reported by the general catch.
				if (!String.IsNullOrWhiteSpace(mCard.ImageUrl))
				{
					Intent cardImageIntent = new Intent(Activity, typeof(CardImageActivity));
					cardImageIntent.PutExtra("id", mCard.Id);
					// The image screen reloads the card by id from the database instead of
					// receiving the card object.
					StartActivityForResult(cardImageIntent, 1);
				}
			}
			catch (System.Net.WebException ex)
			{
				// Only a 404 is turned into a friendly message; other web errors are ignored here.
				if (ex.Message.Contains("404"))
				{
					Exception wrappedException = new Exception("The Image URL for card is invalid." + System.Environment.NewLine + System.Environment.NewLine + 
						"Image URL: " + ImageHandler.GetFileNameFromUrl(imageUrl));
					AndroidShared.ShowError(wrappedException, Activity);
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}

		/// <summary>
		/// 	Gets the Card Information from the database and puts it into the TextViews,
		/// 	formatted appropriately
		/// </summary>
		/// <remarks>
		/// 	Because mCard changes, it is a class variable so it can be used when the Card Image is
		/// 	loaded.
		/// </remarks>
        private void GetCardInfo()
        {
            try
            {
				// Runs on the worker thread; mCard is shared with the UI thread and the click
				// handler. A card chosen meanwhile through ChangeCard is left to its own thread.
				Int64 cardId = CardId;
				Card card = Shared.Database.GetCard(cardId);
				if (cardId != CardId)
				{
					return;
				}
				mCard = card;

				//	Place all UI operations to the UI thread to prevent InvalidOperationExceptions
				Activity.RunOnUiThread(FillCardInfo);

				// Download the Image (only if DOWNLOAD_IMAGES is true and there's an internet connection)
				if (Shared.DownloadImages && Shared.IsNetworkConnected)
				{
					// Make sure this doesn't thrown an exception, because it is called on the second thread
					// If it fails, it can be downloaded on demand when the Image is requested
					try
					{
						// A download failure is swallowed on purpose; the image screen downloads
						// it again on demand.
						ImageHandler.DownloadImage(mCard);
					}
					catch
					{
					}
				}
            }
			catch (Exception ex)
			{
				// The failure is recorded and FillCardInfo is queued to show it on the UI thread.
				mThreadException = ex;
				Activity?.RunOnUiThread(FillCardInfo);
			}
        }

		/// <summary>
		/// 	Fills the mCard object into the appropriate TextViews
		/// </summary>
		/// <remarks>
		/// 	Since other threads can't access this part of the project, it needs to be on the UI Thread
		/// </remarks>
		private void FillCardInfo()
		{
			try
			{
				// If there was an exception, it was put into the class-level variable to be used here
				if (mThreadException != null)
				{
					// The error is cleared after being shown so the next card load does not show
					// it again.
					AndroidShared.ShowError(mThreadException, Activity);
					mThreadException = null;
					return;
				}

				String txtInfo = String.Empty;
				String txtYcs = String.Empty;

                // In worlds mode both ruling panels stay empty.
                if (!Shared.WorldsMode)
                {
                    txtInfo = mCard.CleanedCardRulings;

                    if (Shared.ExtraRulings)
                    {
                        txtInfo += Shared.Database.GetExtraRulings(mCard, false);
                    }

                    // YCS rulings are filled only for valid YCS users; otherwise that panel gets
                    // an empty string.
                    if (Shared.IsValidYcsUpdatesUser)
                    {
                        txtYcs = mCard.CleanedYcsRulings;

                        if (Shared.ExtraRulings)
                        {
                            txtYcs += Shared.Database.GetExtraRulings(mCard, true);
                        }
                    }
                }

				Activity.FindViewById<TextView>(Resource.Id.lblSortName).SetText(mCard.SortName, TextView.BufferType.Normal);
				Activity.FindViewById<TextView>(Resource.Id.lblCardText).SetText(mCard.CleanedCardText, TextView.BufferType.Normal);
				Activity.FindViewById<TextView>(Resource.Id.lblCardNum).SetText("(" + mCard.CardNumber + ")", TextView.BufferType.Normal);
				Activity.FindViewById<TextView>(Resource.Id.lblCardRulings).SetText(txtInfo, TextView.BufferType.Normal);
				Activity.FindViewById<TextView>(Resource.Id.lblYcsRulings).SetText(txtYcs, TextView.BufferType.Normal);

				TextView lblPendulumStats = Activity.FindViewById<TextView>(Resource.Id.lblPendulumScales);
				TextView lblPendulumText = Activity.FindViewById<TextView>(Resource.Id.lblPendulumText);

				// If the card has scales, show them. If not, hide all pendulum parts
				if (!String.IsNullOrWhiteSpace(mCard.PendulumScales))
				{
					lblPendulumText.Visibility = ViewStates.Visible;
					lblPendulumStats.Visibility = ViewStates.Visible;

					lblPendulumStats.SetText(mCard.PendulumScales, TextView.BufferType.Normal);
					lblPendulumText.SetText(mCard.PendulumText, TextView.BufferType.Normal);
				}
				else
				{
					lblPendulumText.Visibility = ViewStates.Gone;
					lblPendulumStats.Visibility = ViewStates.Gone;
				}

				TextView lblCanBeUsed = Activity.FindViewById<TextView>(Resource.Id.lblCannotBeUsed);

				// If we know the card can never be used, tell the user that. If we don't know, hide this option
				if (!mCard.CanBeUsed.HasValue || mCard.CanBeUsed == true)
				{
					lblCanBeUsed.Visibility = ViewStates.Gone;
				}
				else
				{
					lblCanBeUsed.Visibility = ViewStates.Visible;
				}

				TextView lblRestricted = Activity.FindViewById<TextView>(Resource.Id.lblRestricted);

				// If we don't know the card's restricted status, just tell the user that the card is not restricted
				if (!mCard.Restricted.HasValue)
				{
					lblRestricted.SetText("(This card is Unrestricted)", TextView.BufferType.Normal);
					lblRestricted.SetTextColor(new Color(0, 255, 0));
				}

				// If the Card is Semi-limited, tell the user
				if (mCard.Restricted == 2 && mCard.Restricted.HasValue)
				{
					lblRestricted.SetText("(This card is Semi-Limited)", TextView.BufferType.Normal);
					lblRestricted.SetTextColor(new Color(0, 0, 255));
				}

				// If the Card is Limited, tell the user
				if (mCard.Restricted == 1 && mCard.Restricted.HasValue)
				{
					lblRestricted.SetText("(This card is Limited)", TextView.BufferType.Normal);
					lblRestricted.SetTextColor(new Color(204, 204, 0));
				}

				// If the Card is Forbidden, tell the user
				if (mCard.Restricted == 0 && mCard.Restricted.HasValue)
				{
					lblRestricted.SetText("(This card is Forbidden)", TextView.BufferType.Normal);
					lblRestricted.SetTextColor(new Color(255, 0, 0));
				}

				//	Spell/Trap cards don't have levels, attributes, or ATK/DEF
				if (mCard.CardType.Equals("Spell", StringComparison.OrdinalIgnoreCase) ||
					mCard.CardType.Equals("Trap", StringComparison.OrdinalIgnoreCase))
				{
					Activity.FindViewById<TextView>(Resource.Id.lblCardName).SetText(mCard.CardName, TextView.BufferType.Normal);

					// If the card has an Icon, show it
					if (!String.IsNullOrEmpty(mCard.Icon))
					{
						Activity.FindViewById<TextView>(Resource.Id.lblCardType).SetText(mCard.CardType + " (" + mCard.Icon + ")", TextView.BufferType.Normal);
					}
					else
					{
						Activity.FindViewById<TextView>(Resource.Id.lblCardType).SetText(mCard.CardType, TextView.BufferType.Normal);
					}
				}
				else
				{
					// Monster line format: "Name, Level, Attribute" and "Type, Atk/Def".
					Activity.FindViewById<TextView>(Resource.Id.lblCardName).SetText(mCard.CardName + ", " + mCard.Level + ", " + mCard.Attribute, TextView.BufferType.Normal);
					Activity.FindViewById<TextView>(Resource.Id.lblCardType).SetText(mCard.CardType + ", " + mCard.Atk + "/" + mCard.Def, TextView.BufferType.Normal);
				}

				// If there is a URL for an Image, and there is a network connection, display a button to view the card
				if (!String.IsNullOrWhiteSpace(mCard.ImageUrl) && Shared.IsNetworkConnected)
				{
					mBtnViewCard.Visibility = ViewStates.Visible;
				}
				else
				{
					mBtnViewCard.Visibility = ViewStates.Gone;
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}
	}

	/// <summary>
	/// 	Used to show the Card Image for a Card in full-screen
	/// </summary>
	[Activity(Label = "Rules Resource for Yu-Gi-Oh!", Icon="@drawable/Icon")]
	public class CardImageActivity : Activity
	{
		/// <summary>
		/// 	Called when the Activity is first being created
		/// </summary>
		/// <param name="bundle">
		/// 	A Bundle representing any previous state the Activity was in
		/// </param>
		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);

				// Get the ID of the card from the Intent
				long id = Intent.GetLongExtra("id", -1);

				// -1 is the sentinel for a missing extra; 0 is caught later by
				// NewCardImageFragment, which rejects ids below 1.
				if (id == -1)
				{
					throw new Exception("Failed to get Card ID. Please report this card to bug@rules-support.example.");
				}

				// Create the Arugments using the ID, create it, and start work
				CardImageFragment fragment = CardImageFragment.NewCardImageFragment(id);
				FragmentTransaction ft = FragmentManager.BeginTransaction();
				ft.Add(Android.Resource.Id.Content, fragment);
				ft.Commit();

				//	Make sure we always know exactly which Activity is current at all times by updating in the 
				//	appropriate event handler method:
				AndroidShared.CurrentActivity = this;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, this);
			}
		}
	}

	/// <summary>
	/// 	Used to show the Card Image for a Card in full-screen
	/// </summary>
	public class CardImageFragment : Fragment
	{
		/// <summary>
		/// 	The View showing the image
		/// </summary>
		private TouchImageView mImageView;

		/// <summary>
		/// 	The TextView showing a message when the image is being downloaded (since it may take some time)
		/// </summary>
		private TextView mTextView;

		/// <summary>
		/// 	The image that was downloaded
		/// </summary>
		private string mImagePath;

		/// <summary>
		/// 	The images converted to a Bitmap
		/// </summary>
		private Bitmap mImageBitmap;

		/// <summary>
		/// 	Any Exceptions that are thrown on a non-UI thread need to be sent to the UI thread to 
		/// 	display. This variable is used to keep Exceptions that were thrown.
		/// </summary>
		private Exception mThreadException = null;

		/// <summary>
		/// 	The View being shown
		/// </summary>
		private View mView;

		/// <summary>
		/// 	ProgressDialog while downloading images
		/// </summary>
		private ProgressDialog mProgressDialog;

		/// <summary>
		/// 	The card being viewed
		/// </summary>
		private Card mCard;

		/// <summary>
		/// 	Sets the Arugments for creating a new CardImageFragment
		/// </summary>
		/// <param name="id">
		/// 	The database ID of a Card
		/// </param>
		/// <returns></returns>
		public static CardImageFragment NewCardImageFragment(long id)
		{
			// Rejects 0 and negatives, so the 0 default from other callers cannot open an image
			// screen.
			if (id < 1)
			{
				throw new Exception("Failed to get Card ID. Please report this card to bug@rules-support.example.");
			}

			CardImageFragment fragment = new CardImageFragment();
			fragment.Arguments = new Bundle();
			fragment.Arguments.PutLong("id", id);
			return fragment;
		}

		/// <summary>
		/// 	Creates the View used to show the Information about the Card
		/// </summary>
		/// <param name="inflater">
		/// 	The LayoutInflator Instance
		/// </param>
		/// <param name="container">
		/// 	The View containing the data being viewed
		/// </param>
		/// <param name="savedInstanceState">
		/// 	The Bundle containing the Fragment's previous state
		/// </param>
		/// <returns>
		///		The CardImage View
		/// </returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			try
			{
				// Get the View for the UI
				mView = inflater.Inflate(Resource.Layout.card_image, container, false);

				// Get the Card's Database ID
				long id = Activity.Intent.GetLongExtra("id", -1);

				// Check that the Database ID exists - we need it
				if (id == -1)
				{
					throw new Exception("Failed to get Card ID. Please report this card to bug@rules-support.example.");
				}

				//	Get the card from the database using the Card ID
				mCard = Shared.Database.GetCard(id);

				mImageView = mView.FindViewById<TouchImageView>(Resource.Id.imgCard);
				mTextView = mView.FindViewById<TextView>(Resource.Id.textView1);

				// Create the thread to load the images from
				Thread thread = new Thread(LoadImage);
				// The thread starts before mProgressDialog is assigned; LoadImage assumes the
				// dialog exists by the time it finishes.
				thread.Start();

				// Show a message so the user knows what's going on
				mProgressDialog = ProgressDialog.Show(Activity, "Downloading Image", "The image is currently downloading. It will display when finished.", true);

				return mView;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
				return null;
			}
		}

		/// <summary>
		/// 	Called when the Activity has lost focus (because the screen orientation changed,
		/// 	or a new Activity got started).
		/// 	This can't be in OnDestroy because clicking the Image full screen causes the method to be called,
		/// 	but doesn't remove the progress dialog.
		/// </summary>
		public override void OnPause()
		{
			try
			{
				base.OnPause();

				// Throws if OnCreateView failed before creating the dialog; the exception is
				// caught and shown.
				if (mProgressDialog.IsShowing)
				{
					mProgressDialog.Dismiss();
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}

		/// <summary>
		/// 	Loads the Image onto the User Interface
		/// </summary>
		private void LoadImage()
		{
			try
			{
				// Get the file path of the downloaded image
				mImagePath = ImageHandler.GetImagePath(ImageHandler.FixImageUrl(mCard));

				// Download the image (won't download if it already exists)
				ImageHandler.DownloadImage(mCard);

				// Set the options for the Android Image Display tools
				BitmapFactory.Options options = new BitmapFactory.Options();

				// Don't load the image, just get information about the image
				options.InJustDecodeBounds = true;

				//	Loads the image, but only tells us the dimensions
				Android.Graphics.BitmapFactory.DecodeFile(mImagePath, options);

				// These may be 0 because layout may not have run yet; they are replaced below by
				// the root view's size.
				int height = mImageView.Height;
				int width = mImageView.Width;

				// Blocks this worker thread until the root view has been laid out, or until the
				// fragment is detached from its Activity.
				while (mView.Height < 1 && Activity != null)
				{
					Thread.Sleep(100);
				}

				// The ImageView's height may not always have a height, so get it from the View
				if (height < 1)
				{
					height = mView.Height;
				}

				// The ImageView's width may not always have a height, so get it from the View
				if (width < 1)
				{
					width = mView.Width;
				}

				// Figure out the sample to use. It can't be larger than the image otherwise, the image won't load
				options.InSampleSize = options.OutWidth > options.OutHeight ? options.OutHeight / height : options.OutWidth / width;

				// Load the image
				options.InJustDecodeBounds = false;

				// Decoded off the UI thread; the bitmap is handed to the UI thread through the
				// field.
				mImageBitmap = Android.Graphics.BitmapFactory.DecodeFile(mImagePath, options);
			}
			catch (Exception ex)
			{
				mThreadException = ex;
			}

			//	Place all UI operations to the UI thread to prevent InvalidOperationExceptions; a
			//	fragment already detached from its Activity has no screen to update.
			Activity?.RunOnUiThread(DownloadImageComplete);
		}

		/// <summary>
		/// 	Method called when the image has completely downloaded
		/// </summary>
		private void DownloadImageComplete()
		{
			try
			{
				// Stop the ProgressDialog
				mProgressDialog.Dismiss();

				//	If the was an Exception on a background thread, it was stored in a variable to be reported on the UI thread
				if (mThreadException != null)
				{
					// Download errors are detected only by "404" appearing in the message text.
					if (mThreadException.Message.Contains("404"))
					{
						mThreadException = new Exception("The Image URL for card is invalid." + System.Environment.NewLine + System.Environment.NewLine
							+ "Image URL: " + ImageHandler.GetFileNameFromUrl(ImageHandler.FixImageUrl(mCard)));
					}

					AndroidShared.ShowError(mThreadException, Activity);
					mThreadException = null;
					return;
				}

				// Put the downloaded image in its place
				mImageView.SetImageBitmap(mImageBitmap);
				// The reference is dropped once it is handed to the view, so OnDestroy does not
				// recycle a bitmap the view is still showing.
				mImageBitmap.Dispose();
				mImageBitmap = null;
				mTextView.Visibility = ViewStates.Gone;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}

		/// <summary>
		/// 	Called when the fragment or Activity is destroyed (changing orientation, closing the page, etc.)
		/// </summary>
		public override void OnDestroy()
		{
			try
			{
				base.OnDestroy();

				// Don't keep leftover pictures in the Cache folder if we don't want to
				if (!Shared.KeepImages)
				{
					// Images are stored in the Cache folder
					if (File.Exists(mImagePath))
					{
						// mImagePath is null if LoadImage failed early; File.Exists returns false
						// for null, so nothing is deleted.
						File.Delete(mImagePath);
					}
				}

				//	Clean up Bitmap to ensure we don't get any OutOfMemoryExceptions
				if (mImageBitmap != null && !mImageBitmap.IsRecycled)
				{
					// Recycle frees the native pixel memory straight away instead of waiting for
					// the garbage collector.
					mImageBitmap.Recycle();
					mImageBitmap.Dispose();
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}
	}
}
