using Android.Content;
using Android.Util;
using Android.Widget;

namespace com.zenvolia.ygorules.Droid
{
	/// <summary>
	/// 	The card image screen's image view; the card_image layout inflates it and the card's
	/// 	bitmap is shown in it.
	/// </summary>
	public class TouchImageView : ImageView
	{
		public TouchImageView (Context context, IAttributeSet attrs)
			: base (context, attrs)
		{
		}
	}
}
