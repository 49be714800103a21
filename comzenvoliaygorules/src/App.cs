using Xamarin.Forms;

using com.zenvolia.ygorules.Screens;

namespace com.zenvolia.ygorules
{
    /// <summary>
    /// The Forms application: it opens on the loading screen, whose callback makes the page it is
    /// handed the main page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new LoadingScreen(page => MainPage = page);
        }
    }
}
