/*
 * Declares an empty class whose only member is a parameterless constructor, with no state or
 * behavior.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace com.zenvolia.ygorules.Droid.Architecture
{
    public class LocalCardImage
    {
        public LocalCardImage ()
        {
        }
    }
}
