using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Droid.Architecture;

namespace com.zenvolia.ygorules.Droid
{
	/// <summary>
	/// 	The first page shown when the application is launched
	/// </summary>
	[Activity(Label = "Rules Resource for Yu-Gi-Oh!", Icon="@drawable/Icon")]
	public class MainActivity: Activity
	{
		/// <summary>
		/// 	Called when the Activity is first being created
		/// </summary>
		/// <param name="bundle">
		/// 	A Bundle representing any previous state the Activity was in
		/// </param>
		/// <remarks>
		/// 	Doubled-up inside a constructor - Android crashes when unhandled exception thrown.
		/// </remarks>
		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);

				// The layout holds the fragments; a frgCard pane in it marks tablet mode.
				SetContentView(Resource.Layout.fragment_container);

				//	Make sure we always know exactly which Activity is current at all times by updating in the 
				//	appropriate event handler method:
				AndroidShared.CurrentActivity = this;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, this);
			}
		}

		/// <summary>
		/// 	Method to modify presentation of Activity's action bar (on modern Android devices)
		/// 	using the appropriate layout
		/// </summary>
		/// <param name="menu">
		/// 	The menu to update
		/// </param>
		/// <returns>
		/// 	Whether or not the menu was successfully loaded
		/// </returns>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			try
			{
				MenuInflater.Inflate(Resource.Layout.menu, menu);
				return true;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, this);
				return false;
			}
		}

		/// <summary>
		/// 	Event handler for the selection of an action bar option
		/// </summary>
		/// <param name="item">
		/// 	The menu item that was selected
		/// </param>
		/// <returns>
		/// </returns>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			try
			{
				switch (item.ItemId)
				{
					case Resource.Id.settings:

						Intent settingsIntent = new Intent(this, typeof(SettingsActivity));
						StartActivity(settingsIntent);
						break;
					case Resource.Id.about:

						Intent aboutIntent = new Intent(this, typeof(AboutActivity));
						StartActivity(aboutIntent);
						break;
				}

				// Returns true even for items not handled here, so the base class never sees them.
				return true;
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, this);
				return false;
			}
		}
	}

	/// <summary>
	/// 	The main content area of the application
	/// </summary>
	public class MainFragment : ListFragment
	{
		/// <summary>
		/// 	Button for clearing the txtSearch TextView
		/// </summary>
		private Button mSearch;

		/// <summary>
		/// 	The TextView holding the search string for the user
		/// </summary>
		private EditText mSearchText;

		/// <summary>
		/// 	The ICursor representing the list of Cards from the database
		/// </summary>
		private Android.Database.ICursor mCursor;

		/// <summary>
		/// 	Called when the Fragment is done being created
		/// </summary>
		/// <param name="savedInstanceState">
		/// 	A Bundle representing any previous state the Fragment was in
		/// </param>
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			try
			{
				base.OnActivityCreated(savedInstanceState);

				mSearch = Activity.FindViewById<Button>(Resource.Id.btnSearch);
				mSearchText = Activity.FindViewById<EditText>(Resource.Id.txtSearch);

				// Clearing the text raises TextChanged, which refreshes the list once.
				mSearch.Click += (sender, args) =>
				{
					//	Clearing the TextView's text triggers the onTextChanged event, which RefreshList's. 
					//	We don't need to do it twice.
					mSearchText.Text = String.Empty;
				};

				mSearchText.TextChanged += (sender, args) =>
				{
					RefreshList();
				};

				ListView.ItemClick += ListView_ItemClick;

				//	If the fragment_card layout is being shown, we can infer that the User is using a tablet, 
				//	so we need to do things a little differently. 
				View tabletView = Activity.FindViewById<View>(Resource.Id.frgCard);
				// Tablet mode is decided once, when this fragment attaches, by whether the card
				// pane exists and is visible.
				AndroidShared.IsTablet = tabletView != null && tabletView.Visibility == ViewStates.Visible;

				RefreshList();
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}

		/// <summary>
		/// 	Creates the View for the list of Cards
		/// </summary>
		/// <param name="inflater">
		/// 	The LayoutInflator instance
		/// </param>
		/// <param name="container">
		/// 	The View object in which the Fragment is being shown
		/// </param>
		/// <param name="savedInstanceState">
		/// 	A Bundle representing any previous state the Fragment was in
		/// </param>
		/// <returns>
		/// 	The View for the list of Cards
		/// </returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot=false: the fragment manager adds the view to the container itself.
			return inflater.Inflate(Resource.Layout.main, container, false);
		}

		/// <summary>
		/// 	Event handler for the selection of an item on the list of cards
		/// </summary>
		/// <param name="sender">
		/// 	An object representing the source of the event
		/// </param>
		/// <param name="e">
		/// 	Event arguments passed to the event handler method
		/// </param>
		/// <remarks>
		/// 	This is designed differently for tablets - instead of creating a new Activity, 
		/// 	the desired output is shown in the same View (side-by-side)
		/// </remarks>
		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			try
			{
				if (AndroidShared.IsTablet)
				{
					// The card pane is reused if it already exists, so picking another card does
					// not stack new fragments.
					CardFragment fragment = FragmentManager.FindFragmentById<CardFragment>(Resource.Id.frgCard);

					if (fragment == null)
					{
						fragment = CardFragment.NewCardFragment(e.Id);

						//	Create a transaction for fading the card in
						FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
						fragmentTransaction.Replace(Resource.Id.frgCard, fragment);
						fragmentTransaction.SetTransition(FragmentTransit.FragmentFade);
						fragmentTransaction.Commit();
					}
					else
					{
						fragment.ChangeCard(e.Id);
					}
				}
				else
				{
					Intent cardIntent = new Intent(Activity, typeof(CardActivity));
					cardIntent.PutExtra("id", e.Id);
					// On phones the id goes through the Intent, which is where CardFragment reads
					// it.
					StartActivityForResult(cardIntent, 1);
				}
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}

		public override void OnResume()
		{
			try
			{
				base.OnResume();
				// Also runs on the first resume after OnActivityCreated, so the query runs twice
				// at startup.
				RefreshList();
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}

		/// <summary>
		/// 	Called when the Activity is no longer in focus
		/// </summary>
		public override void OnPause()
		{
			try
			{
				base.OnPause();
				// The cursor is no longer managed while paused, so it is closed here; OnResume
				// queries again and manages the new cursor.
				Activity.StopManagingCursor(mCursor);
				mCursor?.Close();
			}
			catch (Exception ex)
			{
				AndroidShared.ShowError(ex, Activity);
			}
		}

		/// <summary>
		/// 	Refreshes the Card List
		/// </summary>
		/// <remarks>
		/// 	This is called when the window is opened, and when text search text changes
		/// </remarks>
		void RefreshList()
		{
			// Before activation the list is not filled, and no adapter is set.
			if (Shared.DatabaseInfo.IsActivated())
			{
				if (!String.IsNullOrWhiteSpace(mSearchText.Text))
				{
					string searchValue = mSearchText.Text;

					string sql = "SELECT _id, SortName FROM Card WHERE SortName LIKE ? ";

					// Partial search matches anywhere in the name ("dra" becomes "%dra%");
					// otherwise it matches a prefix only ("dra%"). The value is bound as a
					// parameter, not put into the SQL text.
					if (Shared.PartialSearch)
					{
						searchValue = "%" + searchValue + "%";
					}
					else
					{
						searchValue += "%";
					}

					sql += "ORDER BY SortName";

					mCursor = AndroidShared.DatabaseHelper.ExecSql(sql, new string[] { searchValue });
				}
				else
				{
					mCursor = AndroidShared.DatabaseHelper.ExecSql("SELECT _id, SortName FROM Card ORDER BY SortName", null);
				}
				// Each refresh opens a new managed cursor; the Activity closes it with its
				// lifecycle.
				Activity.StartManagingCursor(mCursor);

				// Set the Columns for displaying the list of cards
				string[] dataColumns = { "SortName", "_id" };

				// Set the UI Element the Card Names are stored in
				int[] viewIds = { Resource.Id.lblSortName, Resource.Id.lblId };

				// SimpleCursorAdapter needs the _id column, which the ListView also reports as the
				// item id.
				SimpleCursorAdapter adapter = new SimpleCursorAdapter(Activity, Resource.Layout.card_list_item, mCursor, dataColumns, viewIds);
              
                // Column 1 of the cursor is SortName, so that is the text the filter converts each
                // row to.
                adapter.StringConversionColumn = 1;

				//	Custom provider used when the list's text filter is applied
				adapter.FilterQueryProvider = new FilterQueryProvider(Activity);

				ListAdapter = adapter;
				// The type-to-filter text goes through FilterQueryProvider, not through this
				// method's SQL.
				ListView.TextFilterEnabled = true;
			}
		}

		/// <summary>
		/// 	Called when the adapter for the ListView needs to be referenced.
		/// </summary>
		/// <returns>
		/// 	The SimpleCursorAdaptor
		/// </returns>
		private SimpleCursorAdapter GetCursorAdapter()
		{
			// A fresh refresh can still leave ListAdapter null before activation, and the cast
			// then returns null.
			if (this.ListAdapter == null)
			{
				RefreshList();
			}

			return (SimpleCursorAdapter)this.ListAdapter;
		}
	}
}
