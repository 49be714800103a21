// Stand-in for Android.Views and Android.Widget on the device stand-in: views built from the
// app's own layout files, their ids from the app's Resource class, and the widgets' events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        internal bool IsWindow;

        bool IsAttached => IsWindow || (Parent != null && Parent.IsAttached);

        /// <summary>Views attached to a window report the screen's size.</summary>
        public int Width => IsAttached ? Device.ScreenWidth : 0;
        public int Height => IsAttached ? Device.ScreenHeight : 0;

        public virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        public T FindViewById<T>(int id) where T : View
        {
            if (Id == id && this is T found) return found;
            foreach (var child in Children)
            {
                var match = child.FindViewById<T>(id);
                if (match != null) return match;
            }
            return null;
        }

        public void ScrollTo(int x, int y) { }
    }

    public class ViewGroup : View
    {
        readonly List<View> mChildren = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public override IEnumerable<View> Children => mChildren.ToList();

        public void AddView(View child)
        {
            // A child that already has a parent is added without being removed from that parent,
            // whereas Android throws IllegalStateException.
            child.Parent = this;
            mChildren.Add(child);
        }

        public void RemoveAllViews()
        {
            mChildren.ForEach(c => c.Parent = null);
            mChildren.Clear();
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    public interface IMenu
    {
    }

    class Menu : Java.Lang.Object, IMenu
    {
        public readonly List<MenuItem> Items = new List<MenuItem>();
    }

    class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public string TitleFormatted { get; set; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in XDocument.Load(Device.LayoutPath(menuRes)).Root.Elements("item"))
                ((Menu)menu).Items.Add(new MenuItem { ItemId = LayoutInflater.ParseId((string)item.Attribute(LayoutInflater.A + "id")), TitleFormatted = LayoutInflater.Text(item, "title") });
        }
    }

    /// <summary>Builds the views a layout file declares; fragment tags create their fragment.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        readonly Activity mActivity;

        internal LayoutInflater(Activity activity) { mActivity = activity; }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(XDocument.Load(Device.LayoutPath(resource)).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        internal static int ParseId(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            if (value == "@android:id/list") return Android.Resource.Id.List;
            return Device.Lookup("Id", value.Substring(value.IndexOf('/') + 1));
        }

        internal static string Text(XElement e, string name)
        {
            string value = (string)e.Attribute(A + name);
            return value != null && value.StartsWith("@string/") ? Device.StringValue(value.Substring(8)) : value;
        }

        View Build(XElement e)
        {
            int id = ParseId((string)e.Attribute(A + "id"));
            if (e.Name.LocalName == "fragment")
            {
                string className = (string)e.Attribute("class") ?? (string)e.Attribute(A + "name");
                var fragment = (Fragment)Activator.CreateInstance(Device.AppAssembly.GetType(className, true));
                var fragmentView = mActivity.FragmentManager.Attach(fragment, id, null);
                fragmentView.Id = id;
                return fragmentView;
            }
            View view = Create(e.Name.LocalName);
            view.Id = id;
            if (view is TextView text)
                text.Text = Text(e, "text") ?? string.Empty;
            if (view is CompoundButton check)
                check.Checked = (string)e.Attribute(A + "checked") == "true";
            string visibility = (string)e.Attribute(A + "visibility");
            view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            foreach (var child in e.Elements())
                ((ViewGroup)view).AddView(Build(child));
            return view;
        }

        View Create(string tag)
        {
            switch (tag)
            {
                case "TextView": return new TextView(mActivity);
                case "EditText": return new EditText(mActivity);
                case "Button": return new Button(mActivity);
                case "CheckBox": return new CheckBox(mActivity);
                case "ImageView": return new ImageView(mActivity);
                case "ListView": return new ListView(mActivity);
                case "ScrollView": return new ScrollView(mActivity);
                case "FrameLayout": return new FrameLayout(mActivity);
                case "LinearLayout": return new LinearLayout(mActivity);
            }
            if (tag.Contains("."))
                return (View)Activator.CreateInstance(Device.AppAssembly.GetType(tag, true), mActivity, (IAttributeSet)null);
            // Any other unknown tag, such as RelativeLayout, becomes a plain ViewGroup, whereas
            // Android's inflater throws for a class it cannot find.
            return new ViewGroup(mActivity);
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class ScrollView : FrameLayout { public ScrollView(Context context) : base(context) { } }

    public class TextView : View
    {
        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2
        }

        string mText = string.Empty;

        public TextView(Context context) : base(context) { }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return mText; }
            set
            {
                mText = value ?? string.Empty;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(mText));
            }
        }

        public Color? TextColor { get; private set; }

        public void SetText(string text, BufferType type) => Text = text;
        public void SetTextColor(Color color) => TextColor = color;
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public event EventHandler Click;
        /// <summary>
        /// Always returns true, whereas Android returns true only when a click listener was called.
        /// </summary>
        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return true; }
    }

    public class CompoundButton : Button
    {
        bool mChecked;

        public CompoundButton(Context context) : base(context) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get { return mChecked; }
            set
            {
                if (mChecked == value) return;
                mChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Bitmap Bitmap { get; private set; }
        public void SetImageBitmap(Bitmap bm) => Bitmap = bm;
    }

    public interface IListAdapter
    {
        int Count { get; }
        long GetItemId(int position);
    }

    public interface IFilterQueryProvider
    {
        ICursor RunQuery(Java.Lang.ICharSequence constraint);
    }

    /// <summary>Shows the cursor's rows; the filter runs the FilterQueryProvider's query.</summary>
    public class SimpleCursorAdapter : Java.Lang.Object, IListAdapter
    {
        readonly string[] mFrom;

        public SimpleCursorAdapter(Context context, int layout, ICursor c, string[] from, int[] to)
        {
            Cursor = c;
            mFrom = from;
        }

        public ICursor Cursor { get; private set; }
        public int StringConversionColumn { get; set; }
        public IFilterQueryProvider FilterQueryProvider { get; set; }
        public int Count => Cursor?.Count ?? 0;

        public long GetItemId(int position)
        {
            Cursor.MoveToPosition(position);
            return Cursor.GetLong(Cursor.GetColumnIndex("_id"));
        }

        /// <summary>The row's text: the first bound column.</summary>
        public string GetRowText(int position)
        {
            Cursor.MoveToPosition(position);
            return Cursor.GetString(Cursor.GetColumnIndex(mFrom[0]));
        }

        internal void Filter(string constraint)
        {
            // Swaps in the new cursor at once on the calling thread and does not close the old
            // one, whereas Android filters on a worker thread and closes the replaced cursor.
            if (FilterQueryProvider != null)
                Cursor = FilterQueryProvider.RunQuery(new Java.Lang.String(constraint));
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        public bool TextFilterEnabled { get; set; }
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public void SetFilterText(string filterText)
        {
            if (TextFilterEnabled) (Adapter as SimpleCursorAdapter)?.Filter(filterText);
        }

        public bool PerformItemClick(int position)
        {
            // Always returns true and passes no row view, whereas Android returns true only if an
            // item click listener ran.
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, null, position, Adapter.GetItemId(position)));
            return true;
        }
    }
}
