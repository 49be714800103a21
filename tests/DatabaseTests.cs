/*
 * Checks the data layer over the six cards the database ships with. It covers copying the bundled
 * database and replacing it, card reads and writes, search parameter binding, extra rulings,
 * filtering, and stored preferences with their defaults. Database tests boot with the database,
 * and use Sql where a case needs a damaged or older copy. The preference test boots without it.
 */
using System;
using System.IO;
using System.Linq;
using com.zenvolia.ygorules;
using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Droid.Architecture;
using Xunit;

namespace RulesTests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Rulings text is joined with the platform line break, so expected strings are built from
        /// it.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void GetDatabaseCopiesTheAssetAndReadsDbInfo()
        {
            // BootWithDatabase returns the device's data directory, and the asset must be copied
            // under its databases folder with the shipped file name.
            string data = TestDevice.BootWithDatabase();
            Assert.True(File.Exists(Path.Combine(data, "databases", "ygo20150514.mp3")));
            Assert.Equal("2015-05-14", Shared.DatabaseInfo.DatabaseRevisionDate);
            Assert.False(Shared.DatabaseInfo.IsActivated());
            var names = Shared.Database.GetAllCards().Select(c => c.SortName).ToList();
            Assert.Equal(6, names.Count);
            // The cards must already come back in ordinal name order; the list is compared with a
            // sorted copy of itself.
            Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
        }

        [Fact]
        public void DatabaseWithoutDbInfoIsRebuiltFromTheAsset()
        {
            TestDevice.BootWithDatabase();
            // Without db_info the database counts as broken, and GetDatabaseInfo must rebuild it
            // from the asset, giving the shipped revision date again.
            TestDevice.Sql("DROP TABLE db_info");
            var info = Shared.CreateDatabase.GetDatabaseInfo();
            Assert.Equal("2015-05-14", info.DatabaseRevisionDate);
        }

        [Fact]
        public void AnOlderDatabaseIsReplacedByTheAssetOnTheNextStart()
        {
            TestDevice.BootWithDatabase();
            // Renaming card 1 and setting user_version to 13 marks this copy as older. GetDatabase
            // then replaces it, so the original name comes back.
            TestDevice.Sql("UPDATE Card SET SortName = 'Old Name' WHERE _id = 1; PRAGMA user_version = 13");
            Database.GetDatabase();
            Assert.Equal("Azure Lantern Drake", Shared.Database.GetCard(1).SortName);
        }

        [Fact]
        public void AddUpdateDeleteAndRead()
        {
            TestDevice.BootWithDatabase();
            var db = Shared.Database;
            db.AddCard(new Card { Id = 100, KonamiId = 5, SortName = "New Card", CardName = "New Card", CardType = "Trap", CanBeUsed = false, Restricted = 2 });
            var added = db.GetCard(100);
            Assert.Equal("Trap", added.CardType);
            Assert.False(added.CanBeUsed);
            Assert.Equal(2L, added.Restricted);

            // A card whose name exists is updated in place, whatever id it came with.
            db.AddCard(new Card { Id = 999, KonamiId = 7, SortName = "Ember Fox Familiar", CardName = "Ember Fox Familiar", CardType = "Beast", Atk = "100" });
            // Nothing is stored under 999. Card 2, which has that name, got Atk 100 instead, and
            // the count is 7: six shipped cards plus card 100.
            Assert.Null(db.GetCard(999));
            Assert.Equal("100", db.GetCard(2).Atk);
            Assert.Equal(7, db.GetAllCards().Count);

            added.CardText = "Changed";
            // Clearing CanBeUsed must store null, not false, as the read-back checks.
            added.CanBeUsed = null;
            db.UpdateCard(added);
            Assert.Equal("Changed", db.GetCard(100).CardText);
            Assert.Null(db.GetCard(100).CanBeUsed);

            db.DeleteCard(added);
            Assert.Null(db.GetCard(100));
        }

        [Fact]
        public void SearchCardsBindsTheSearchText()
        {
            TestDevice.BootWithDatabase();
            // The query names the parameter @SearchText, which SearchCards binds to the given
            // value. %of% matches of anywhere in the name.
            var found = Shared.Database.SearchCards("SELECT _id, SortName FROM Card WHERE SortName LIKE @SearchText ORDER BY SortName", "%of%");
            Assert.Equal(new[] { "Mirror of Quiet Tides", "Pendulum Sage of Dawn" }, found.Select(c => c.SortName));
            // Id 5 for the second match shows the _id column is read into Id.
            Assert.Equal(5, found[1].Id);
        }

        [Fact]
        public void ExtraRulingsFromTheDatabaseAndTheCardListAgree()
        {
            TestDevice.BootWithDatabase();
            var drake = Shared.Database.GetCard(1);
            var mirror = Shared.Database.GetCard(3);
            var crown = Shared.Database.GetCard(6);
            // Each ruling from another card is added after a blank line, with that card's name in
            // brackets before it.
            string drakeRulings = NL + NL + "[Ember Fox Familiar]: You can chain \"Azure Lantern Drake\" to the draw."
                + NL + NL + "[Mirror of Quiet Tides]: Copying \"Azure Lantern Drake\" copies its lantern too.";
            // The mirror's own ruling that quotes it is skipped.
            string mirrorRulings = NL + NL + "[Azure Lantern Drake]: If \"Mirror of Quiet Tides\" is face-up, the lantern stays lit.";
            // Double quotes in a name are searched as single quotes.
            string crownRulings = NL + NL + "[Shattered Oath]: This card can negate \"The 'Hollow' Crown\".";
            string drakeYcs = NL + NL + "[YCS Ruling - Mirror of Quiet Tides]: A copy of \"Azure Lantern Drake\" keeps the lantern when the Mirror leaves.";

            // The database query and the in-memory card list must give identical text for each
            // card and flag. When the flag is true, only the YCS ruling is expected.
            foreach (Func<Card, bool, string> extra in new Func<Card, bool, string>[] { Shared.Database.GetExtraRulings, Shared.Cards.GetExtraRulings })
            {
                Assert.Equal(drakeRulings, extra(drake, false));
                Assert.Equal(mirrorRulings, extra(mirror, false));
                Assert.Equal(crownRulings, extra(crown, false));
                Assert.Equal(drakeYcs, extra(drake, true));
            }
        }

        [Fact]
        public void FilterMatchesPrefixOrAnywhereIgnoringCase()
        {
            TestDevice.BootWithDatabase();
            var cards = Shared.Cards;
            // Prefix mode matches mirror regardless of case. OF matches no name as a prefix but
            // two names anywhere, and an empty filter keeps all 6.
            cards.Filter("mirror", false);
            Assert.Equal(new[] { "Mirror of Quiet Tides" }, cards.FilteredCards.Select(c => c.SortName));
            cards.Filter("OF", false);
            Assert.Empty(cards.FilteredCards);
            cards.Filter("OF", true);
            Assert.Equal(new[] { "Mirror of Quiet Tides", "Pendulum Sage of Dawn" }, cards.FilteredCards.Select(c => c.SortName));
            cards.Filter("", true);
            Assert.Equal(6, cards.FilteredCards.Count);
        }

        [Fact]
        public void PreferencesAreStoredAndDefaultsApply()
        {
            TestDevice.Boot();
            // Each write uses a new UserPreferences, so the values read below must survive across
            // instances.
            new UserPreferences().UpdateUserPreference("keep_images", true);
            new UserPreferences().UpdateUserPreference("username", "judge");
            var preferences = new UserPreferences();
            Assert.True(preferences.GetUserPreferenceBool("keep_images", false));
            Assert.Equal("judge", preferences.GetUserPreferenceString("username"));
            // An unset bool reads as true unless a default is given. An unset string reads as
            // empty through GetUserPreferenceString but as null through GetUserPreference.
            Assert.True(preferences.GetUserPreferenceBool("never_set"));
            Assert.False(preferences.GetUserPreferenceBool("never_set", false));
            Assert.Equal(string.Empty, preferences.GetUserPreferenceString("password"));
            Assert.Null(preferences.GetUserPreference("password"));
        }
    }
}
