/*
 * Checks the app's screens from launch. Covered are the splash screen's activation and update
 * against a local test server, list search and filtering, and card pages on phone and tablet
 * layouts. Also covered is how restriction, pendulum and ruling lines are shown. Tests that launch
 * the app use LaunchApp. Tests that open one card directly boot with the database instead and
 * start no server.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Widget;
using com.zenvolia.ygorules;
using com.zenvolia.ygorules.Droid;
using com.zenvolia.ygorules.Droid.Architecture;
using Xunit;
using static RulesTests.TestDevice;
using Id = com.zenvolia.ygorules.Droid.Resource.Id;

namespace RulesTests
{
    public class AndroidScreenTests
    {
        /// <summary>
        /// Boots the device, turns automatic image downloads off and launches the app. Waiting for
        /// either the list or any dialog lets failure cases, such as an unreachable service, end
        /// the wait too.
        /// </summary>
        static void LaunchApp(bool tablet = false)
        {
            Boot(tablet);
            Prefer("download_images", false);
            Device.Launch();
            Until(() => Device.Top is MainActivity || Device.Dialogs.Count > 0);
        }

        [Fact]
        public void SplashActivatesThenOpensTheCardList()
        {
            using (TestServer.Start())
            {
                LaunchApp();
                Assert.IsType<MainActivity>(Device.Top);
                // 6 rows is every card in the database, as the list starts unfiltered.
                Assert.Equal(6, Rows().Count);
                Assert.True(new CreateDatabase().GetDatabaseInfo().IsActivated());
            }
        }

        [Fact]
        public void ActivatedSplashOpensTheListAndUpdatesInTheBackground()
        {
            using (TestServer.Start())
            {
                LaunchApp();
                // Rebooting on the same data directory keeps the first launch's activation, so
                // this launch goes straight to the list and the update runs in the background.
                Device.Boot(typeof(SplashActivity).Assembly, Device.DataDir);
                Device.Launch();
                Until(() => Device.Top is MainActivity);
                // Waits until update records up to 3 are applied; only then can the search find
                // the card that update added.
                Until(() => new CreateDatabase().GetDatabaseInfo().LatestUpdateRecordApplied == 3);
                Do(() => Device.Top.FindViewById<EditText>(Id.txtSearch).Text = "Gilded");
                Assert.Equal(new[] { "Gilded Harbor Golem" }, Rows());
            }
        }

        [Fact]
        public void SplashShowsTheErrorWhenTheServiceIsDown()
        {
            // Pointing the updates URL at a free port where nothing listens makes the splash's
            // service call fail. The splash must then stay on top with an Error dialog and no
            // crash.
            Environment.SetEnvironmentVariable("RULES_UPDATES_URL", "http://127.0.0.1:" + TestServer.FreePort() + "/UpdatesV2/Update.ashx");
            LaunchApp();
            Assert.IsType<SplashActivity>(Device.Top);
            Assert.Equal("Error", Device.Dialogs.Single().Title);
            Assert.Null(Device.Crash);
        }

        [Fact]
        public void SearchNarrowsByPrefixOrAnywhereAndClears()
        {
            using (TestServer.Start())
            {
                LaunchApp();
                var search = View<EditText>(Id.txtSearch);
                // With PartialSearch off the text must start a name, and no name starts with of.
                Do(() => search.Text = "of");
                Assert.Empty(Rows());
                Shared.PartialSearch = true;
                // Turned on, matching is anywhere in the name and ignores case, so OF finds both
                // names containing of.
                Do(() => search.Text = "OF");
                Assert.Equal(new[] { "Mirror of Quiet Tides", "Pendulum Sage of Dawn" }, Rows());
                Shared.PartialSearch = false;
                // Back in prefix mode, m matches only the name that starts with M.
                Do(() => search.Text = "m");
                Assert.Equal(new[] { "Mirror of Quiet Tides" }, Rows());
                // The search button clears the box and brings back all 6 rows.
                Do(() => View<Button>(Id.btnSearch).PerformClick());
                Assert.Equal("", search.Text);
                Assert.Equal(6, Rows().Count);
                // The list view's own filter text narrows the rows as well, here to the name
                // starting with P.
                Do(() => View<ListView>(Android.Resource.Id.List).SetFilterText("P"));
                Assert.Equal(new[] { "Pendulum Sage of Dawn" }, Rows());
            }
        }

        [Fact]
        public void TappingACardOpensItsPage()
        {
            using (TestServer.Start())
            {
                LaunchApp();
                Do(() => View<ListView>(Android.Resource.Id.List).PerformItemClick(3));
                // The sort name is waited for as well as the screen, because the page fills its
                // text after it comes to the top.
                Until(() => Device.Top is CardActivity && Text(Id.lblSortName) != "");
                Assert.Equal("Mirror of Quiet Tides", Text(Id.lblSortName));
                Assert.Equal("Spell (Continuous)", Text(Id.lblCardType));
                Assert.EndsWith("[Azure Lantern Drake]: If \"Mirror of Quiet Tides\" is face-up, the lantern stays lit.", Text(Id.lblCardRulings));
                Assert.False(Shown(Id.btnViewCard));
            }
        }

        [Fact]
        public void OnATabletTheFirstTappedCardShowsBesideTheList()
        {
            using (TestServer.Start())
            {
                LaunchApp(tablet: true);
                // On a tablet, each tap fills the detail pane beside the list, so MainActivity
                // stays on top across both taps.
                Do(() => View<ListView>(Android.Resource.Id.List).PerformItemClick(0));
                Until(() => Text(Id.lblSortName) == "Azure Lantern Drake");
                Do(() => View<ListView>(Android.Resource.Id.List).PerformItemClick(5));
                Until(() => Text(Id.lblSortName) == "Shattered Oath");
                Assert.IsType<MainActivity>(Device.Top);
            }
        }

        [Theory]
        [InlineData(4, "(This card is Forbidden)", "#FF0000")]
        [InlineData(1, "(This card is Limited)", "#CCCC00")]
        [InlineData(3, "(This card is Semi-Limited)", "#0000FF")]
        [InlineData(2, "(This card is Unrestricted)", "#00FF00")]
        public void RestrictionTextAndColour(long card, string text, string colour)
        {
            BootWithDatabase();
            Prefer("download_images", false);
            OpenCard(card);
            Assert.Equal(text, Text(Id.lblRestricted));
            Assert.Equal(colour, View<TextView>(Id.lblRestricted).TextColor.ToString());
        }

        [Fact]
        public void PendulumAndCannotBeUsedLinesShowOnlyWhenSet()
        {
            BootWithDatabase();
            Prefer("download_images", false);
            // Card 5 shows pendulum scales of 3/3 and no cannot be used line. Card 6 is the
            // reverse, and its card name keeps the double quotes.
            OpenCard(5);
            Assert.True(Shown(Id.lblPendulumScales));
            Assert.Equal("3/3", Text(Id.lblPendulumScales));
            Assert.False(Shown(Id.lblCannotBeUsed));
            OpenCard(6);
            Assert.False(Shown(Id.lblPendulumScales));
            Assert.False(Shown(Id.lblPendulumText));
            Assert.True(Shown(Id.lblCannotBeUsed));
            Assert.Equal("The \"Hollow\" Crown", Text(Id.lblCardName));
        }

        [Fact]
        public void HideRulingsLeavesTheRulingsEmptyAndExtraRulingsCanBeTurnedOff()
        {
            BootWithDatabase();
            Prefer("download_images", false);
            // With extra rulings off, the box holds only the card's own numbered rulings, with a
            // blank line between them.
            Prefer("extra_rulings", false);
            OpenCard(3);
            Assert.Equal("1. Copying \"Azure Lantern Drake\" copies its lantern too." + Environment.NewLine + Environment.NewLine
                + "2. A second \"Mirror of Quiet Tides\" does not stack.", Text(Id.lblCardRulings));
            // Worlds mode hides rulings entirely and leaves the box empty.
            Prefer("worlds_mode", true);
            OpenCard(3);
            Assert.Equal("", Text(Id.lblCardRulings));
        }
    }
}
