/*
 * Drives the Forms host through text commands and checks what each screen shows. Each host test
 * starts the host on an empty temporary data folder, usually inside a using block so the local
 * update server stops when the test ends. It then sends commands such as search, tap, tab, toggle
 * and click, and reads back labels, list rows and the values in Shared. The CardView tests skip
 * the host: they boot the device with a database and build a CardView around a hand-made Card. All
 * tests share Shared's static state, which is why the assembly turns off parallel test runs.
 */
using System;
using System.Linq;
using com.zenvolia.ygorules;
using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Screens;
using Xamarin.Forms;
using Xunit;
using Host = FormsHost.Program;

namespace RulesTests
{
    public class FormsTests
    {
        /// <summary>
        /// A new GUID-named folder gives each run an empty data folder, as on a fresh install.
        /// WaitIdle lets loading finish, including applying the server's updates when online,
        /// before the test reads the screen. Returns the folder path.
        /// </summary>
        static string Start(bool tablet = false, bool offline = false)
        {
            string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rules-tests", Guid.NewGuid().ToString("N"));
            Host.Start(data, tablet, offline);
            Host.WaitIdle();
            return data;
        }

        /// <summary>
        /// Labels returns the text of every Label on the current page, in the order Host.All yields
        /// them. Rows reads the first ListView found, so it assumes the page has one.
        /// </summary>
        static string[] Labels() => Host.All<Label>(Host.Current()).Select(l => l.Text).ToArray();
        static string[] Rows() => Host.Rows(Host.All<ListView>(Host.Current()).First()).ToArray();

        [Fact]
        public void LoadingAppliesTheUpdatesAndOpensTheTabs()
        {
            using (TestServer.Start())
            {
                Start();
                // The tab titles and their order come from the TabbedPage at the root of the
                // NavigationPage. Card 7 exists only once the server's feed has been applied
                // during loading.
                var tabs = (TabbedPage)((NavigationPage)Application.Current.MainPage).RootPage;
                Assert.Equal(new[] { "Card Info", "Settings", "About" }, tabs.Children.Select(p => p.Title));
                Assert.IsType<MainScreen>(tabs.CurrentPage);
                Assert.Equal("Gilded Harbor Golem", Shared.Database.GetCard(7).CardName);
            }
        }

        [Fact]
        public void AnUnreadableDatabaseIsReportedAndTheMenuStaysClosed()
        {
            // The file is written as 200 'x' characters so that opening it as a database fails.
            // The third argument starts the host offline, so no update is tried.
            string data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rules-tests", Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "databases"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(data, "databases", "ygo20150514.mp3"), new string('x', 200));
            Host.Start(data, false, true);
            Host.WaitIdle();
            // On the failed open the app stays on LoadingScreen instead of moving on to the tabs,
            // and exactly one alert carries the error text.
            Assert.IsType<LoadingScreen>(Application.Current.MainPage);
            Assert.StartsWith("Error: File opened that is not a database file", Host.Alerts.Single());
        }

        [Fact]
        public void SearchNarrowsTheListAndTheClearIconEmptiesIt()
        {
            using (TestServer.Start())
            {
                Start();
                // Pendulum Sage of Dawn also contains an m but is not listed, so a plain search
                // matches only from the start of the name. With PartialSearch on, "OF" in upper
                // case matches the word inside two names.
                Host.Command("search m");
                Assert.Equal(new[] { "Mirror of Quiet Tides" }, Rows());
                Shared.PartialSearch = true;
                Host.Command("search OF");
                Assert.Equal(new[] { "Mirror of Quiet Tides", "Pendulum Sage of Dawn" }, Rows());
                // Clearing empties the Entry and brings back all 6 rows.
                Host.Command("clear");
                Assert.Equal("", Host.All<Entry>(Host.Current()).First().Text);
                Assert.Equal(6, Rows().Length);
            }
        }

        [Fact]
        public void TappingACardOpensItsPage()
        {
            using (TestServer.Start())
            {
                Start();
                Host.Command("tap 3");
                Assert.IsType<CardScreen>(Host.Current());
                // The type line shows the Icon in brackets. The ruling line comes from another
                // card whose rulings quote this card's name, tagged with that card's name in
                // brackets.
                Assert.Contains("Spell (Continuous)", Labels());
                Assert.Contains(Labels(), l => l.EndsWith("[Azure Lantern Drake]: If \"Mirror of Quiet Tides\" is face-up, the lantern stays lit."));
                Host.Command("back");
                Assert.IsType<MainScreen>(Host.Current());
            }
        }

        [Fact]
        public void OnATabletTheCardShowsBesideTheList()
        {
            using (TestServer.Start())
            {
                Start(tablet: true);
                Host.Command("tap 0");
                // On a tablet the tap keeps MasterMainScreen as the current page, and the card's
                // labels, including the joined summary line, appear on that same page.
                Assert.IsType<MasterMainScreen>(Host.Current());
                Assert.Contains("Azure Lantern Drake, 7, LIGHT", Labels());
            }
        }

        [Fact]
        public void SettingsStoreTheSwitchesAndTheSignIn()
        {
            using (TestServer.Start())
            {
                Start();
                // From the asserts, the two toggles leave WorldsMode on and ExtraRulings off, so
                // ExtraRulings starts on.
                Host.Command("tab Settings");
                Host.Command("toggle 0");
                Host.Command("toggle 2");
                Host.Command("type Username judge");
                Host.Command("type Password secret");
                Assert.True(Shared.WorldsMode);
                Assert.False(Shared.ExtraRulings);
                Assert.Equal("judge", Shared.UpdatesUsername);
                Assert.Equal("secret", Shared.UpdatesPassword);
                // The typed password must be stored but must not appear in the screen dump that
                // Host.Screen returns.
                Assert.DoesNotContain("secret", Host.Screen());
            }
        }

        [Fact]
        public void GetUpdatesDimsThePageWhileItAppliesTheFeed()
        {
            using (TestServer.Start())
            {
                // Starting offline skips the update on load, so the original 6 rows and card 4
                // remain. Clearing Offline afterwards lets Get Updates reach the server.
                Start(offline: true);
                Assert.Equal(6, Rows().Length);
                Assert.NotNull(Shared.Database.GetCard(4));
                Android.StandIn.Device.Offline = false;
                Host.Command("tab Settings");
                var content = ((ContentPage)Host.Current()).Content;
                var opacities = new System.Collections.Generic.List<double>();
                // Every Opacity value is recorded because the page is restored before WaitIdle
                // returns. Only the log can show that it was dimmed to 0.5 first.
                content.PropertyChanged += (s, e) => { if (e.PropertyName == "Opacity") opacities.Add(content.Opacity); };
                Host.Command("click Get Updates");
                Host.WaitIdle();
                Assert.Equal(0.5, opacities.First());
                Assert.Equal(1, content.Opacity);
                // Card 4 is gone because the feed deletes it.
                Assert.Null(Shared.Database.GetCard(4));
            }
        }

        [Fact]
        public void AboutShowsTitleVersionAndText()
        {
            using (TestServer.Start())
            {
                Start();
                Host.Command("tab About");
                // The first label joins "About " with AppTitle, the second gives the version, and
                // the page holds 6 labels in all.
                Assert.Equal("About " + Shared.AppTitle, Labels()[0]);
                Assert.Equal("Version: 2.1", Labels()[1]);
                Assert.Equal(6, Labels().Length);
            }
        }

        /// <summary>
        /// Wraps the card in a throwaway ContentPage and returns every label the CardView builds,
        /// with no host running.
        /// </summary>
        static Label[] CardLines(Card card) => Host.All<Label>(new CardView(new ContentPage(), card)).ToArray();

        /// <summary>
        /// Restricted values 0 to 3 map to Forbidden, Limited, Semi-Limited and Unrestricted, each
        /// with its own colour. A null value is shown like 3.
        /// </summary>
        [Theory]
        [InlineData(0L, "(This card is Forbidden)", "#FFFF0000")]
        [InlineData(1L, "(This card is Limited)", "#FFFAAF00")]
        [InlineData(2L, "(This card is Semi-Limited)", "#FF0000FF")]
        [InlineData(3L, "(This card is Unrestricted)", "#FF008000")]
        [InlineData(null, "(This card is Unrestricted)", "#FF008000")]
        public void CardViewRestrictionLine(long? restricted, string text, string colour)
        {
            TestDevice.BootWithDatabase();
            // Single also checks that exactly one label holds the restriction line. The ?? keeps
            // labels with null text from throwing.
            var line = CardLines(new Card { CardName = "X", CardType = "Trap", Restricted = restricted }).Single(l => (l.Text ?? "").StartsWith("(This card is"));
            Assert.Equal(text, line.Text);
            Assert.Equal(colour, line.TextColor.ToHex());
        }

        [Fact]
        public void CardViewSpellAndTrapLines()
        {
            TestDevice.BootWithDatabase();
            // The first three labels are SortName, CardName and the type line. A Spell's type line
            // gets the Icon in brackets, and Level does not change these three.
            var spell = CardLines(new Card { SortName = "S", CardName = "Spell Name", CardType = "Spell", Icon = "Quick-Play", Level = "4" });
            Assert.Equal(new[] { "S", "Spell Name", "Spell (Quick-Play)" }, spell.Take(3).Select(l => l.Text));
            var trap = CardLines(new Card { SortName = "T", CardName = "Trap Name", CardType = "trap" });
            // A trap with no Icon shows its CardType exactly as stored, lower case included.
            Assert.Equal("trap", trap[2].Text);
        }

        [Fact]
        public void CardViewSplitsLongRulingsAtABlankLine()
        {
            TestDevice.BootWithDatabase();
            Shared.ExtraRulings = false;
            // With ExtraRulings off, 2000 a's, then <br>, then 2000 b's come out as two separate
            // ruling labels split at the break. Ruling labels are picked out by their text colour.
            string first = new string('a', 2000), second = new string('b', 2000);
            var lines = CardLines(new Card { CardName = "X", CardType = "Trap", CardRulings = first + "<br>" + second });
            var rulings = lines.Where(l => l.TextColor == Color.FromHex("#466900")).Select(l => l.Text).ToArray();
            Assert.Equal(new[] { first, second }, rulings);
        }
    }
}
