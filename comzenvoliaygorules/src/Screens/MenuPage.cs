/*
 * Root tabbed page: it makes sure the database and the shared card list exist, then adds a card
 * tab chosen by device idiom, followed by Settings and About tabs.
 */
using Xamarin.Forms;

using com.zenvolia.ygorules.Data;

namespace com.zenvolia.ygorules.Screens
{
    public class MenuPage : TabbedPage
    {
        public MenuPage()
        {
            // This runs before the card list is built, and the null checks on Shared mean a later
            // MenuPage reuses whatever already exists.
            if (Shared.DatabaseInfo == null || Shared.Database == null)
            {
                var creator = DependencyService.Get<Dependencies.ICreateDatabase>();
                creator.Create();
                new Database(creator).MakeDefaultDatabase();
            }

            if (Shared.Cards == null)
            {
                Shared.Cards = new CardList();
                Shared.Cards.SetCardList();
            }
            
            // Phones get MainScreen; tablets and every other idiom get the master-detail screen.
            if (Device.Idiom == TargetIdiom.Phone)
                Children.Add(new MainScreen());
            else
                Children.Add(new MasterMainScreen());
            Children.Add(new SettingsScreen());
            Children.Add(new AboutScreen());

            Title = Shared.AppTitle;
        }
    }
}
