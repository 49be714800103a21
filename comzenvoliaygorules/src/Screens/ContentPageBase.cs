/*
 * An empty Xamarin.Forms content page subclass that adds no behavior.
 */
namespace com.zenvolia.ygorules.Screens
{
    public class ContentPageBase
        : Xamarin.Forms.ContentPage
    {
        public ContentPageBase()
        {
            
        }
    }
}
