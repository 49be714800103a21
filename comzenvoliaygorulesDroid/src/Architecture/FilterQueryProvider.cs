using Android;
using Android.App;
using Android.Database;
using Android.Widget;

namespace com.zenvolia.ygorules.Droid.Architecture
{
    /// <summary>
    /// FilterQueryProvider : A class used to handle the filtering of the card name text
    /// The user will see a card name filtered for as they type.
    /// </summary>
    public class FilterQueryProvider
        : Java.Lang.Object, IFilterQueryProvider
    {
        /// <summary>
        /// Gets or sets the parent activity.
        /// </summary>
        /// <value>
        /// The parent activity.
        /// </value>
        public Activity ParentActivity
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterQueryProvider"/> class.
        /// </summary>
        /// <param name="parentActivity">The parent activity.</param>
        public FilterQueryProvider(Activity parentActivity)
        {
            this.ParentActivity = parentActivity;
        }

        #region IFilterQueryProvider Members

        /// <summary>
        /// Runs the query.
        /// </summary>
        /// <param name="constraint">The constraint.</param>
        /// <returns>Cursor</returns>
        public ICursor RunQuery(Java.Lang.ICharSequence constraint)
        {
            string searchCardName = null;
            if (constraint != null)
            {
                searchCardName = constraint.ToString();
            }

            // With partial search the text may appear anywhere in SortName; without it, SortName
            // must start with the text. For example, "dra" becomes %dra% or dra%.
            if (Shared.PartialSearch)
            {
                searchCardName = "%" + searchCardName + "%";
            }
            else
            {
                searchCardName = searchCardName + "%";
            }

            // The _id column is selected because Android cursor adapters need it.
            var cursor = AndroidShared.DatabaseHelper.ExecSql("SELECT _id, SortName FROM Card WHERE SortName LIKE ? ORDER BY SortName", searchCardName);

            // The activity closes and requeries the cursor with its own lifecycle, so the cursor
            // must not be closed here.
            this.ParentActivity.StartManagingCursor(cursor);

            return cursor;
        }

        #endregion
    }
}
