/*
 * Holds app-wide static state: SQL text for the Card and db_info tables, externally assigned
 * services, a lazily built card list, the current database with its cached info record, and typed
 * settings over named preference keys. UserPreferences, ConnectivityService and Database must be
 * assigned before the members that read them are used. Two helpers support cross-card rulings: one
 * builds a LIKE query over a rulings column, the other keeps and formats ruling lines that mention
 * a given name.
 */
using System;
using System.Text;
using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Dependencies;
using System.Linq;

namespace com.zenvolia.ygorules
{
    public static class Shared
    {
        public const string AddCardSql = "INSERT INTO Card (_id, KonamiId, CardNumber, SortName, CardName, CardType, Attribute, Level, Icon, ATK, DEF, CardText, CardRulings, YcsRulings, CanBeUsed, Restricted, ImageUrl, PendulumText, PendulumScales) VALUES (@Id, @KonamiId, @CardNumber, @SortName, @CardName, @CardType, @Attribute, @Level, @Icon, @ATK, @DEF, @CardText, @CardRulings, @YcsRulings, @CanBeUsed, @Restricted, @ImageUrl, @PendulumText, @PendulumScales)";
        public static readonly string AppTitle = "Rules Resource for Yu-Gi-Oh!";
        public const string APP_TITLE = "Rules Resource for Yu-Gi-Oh!";
        public const string AppVersion = "2.1";
        public static string GetCardIdSql = "SELECT _id FROM CARD WHERE CardName = @CardName";
        public static string GetCardSql = "SELECT * FROM Card WHERE _id = @Id";
        public const string GetAllCardsSql = "SELECT * FROM Card ORDER BY SortName";
        public const string GetAllCardsForListSql = "SELECT _id, SortName FROM Card ORDER BY SortName";
        public const string GetDbInfoSql = "SELECT * FROM db_info";
        /// <summary>
        /// Rewrites every column except _id, which only selects the row to change.
        /// </summary>
        public const string UpdateCardSql = "UPDATE Card SET KonamiId = @KonamiId, CardNumber = @CardNumber, SortName = @SortName, CardName = @CardName, CardType = @CardType, Attribute = @Attribute, Level = @Level, Icon = @Icon, ATK = @ATK, DEF = @DEF, CardText = @CardText, CardRulings = @CardRulings, YcsRulings = @YcsRulings, CanBeUsed = @CanBeUsed, Restricted = @Restricted, ImageUrl = @ImageUrl, PendulumText = @PendulumText, PendulumScales = @PendulumScales WHERE _id = @Id";
        /// <summary>
        /// Has no WHERE clause, so it sets these four values on every row of db_info.
        /// </summary>
        public const string UpdateDbInfoSql = "UPDATE db_info SET version = @Version, LatestId = @LatestId, LatestYcsId = @LatestYcsId, Activated = @Activated";
        
        public static IConnectivityService ConnectivityService { get; set; }
        public static ICreateDatabase CreateDatabase { get; set; }
        public static IUserPreferences UserPreferences { get; set; }

        static CardList mCards;
        /// <summary>
        /// Built on first read with SetCardList and then reused; assigning null makes the next read
        /// build a new list.
        /// </summary>
        public static CardList Cards
        {
            get
            {
                if (mCards == null)
                {
                    mCards = new CardList();
                    mCards.SetCardList();
                }
                return mCards;
            }
            set { mCards = value; }
        }
        static Database mDatabase;
        /// <summary>
        /// Reading before assignment throws; assigning also reloads the cached DatabaseInfo from
        /// the new database, so the two stay in step.
        /// </summary>
        public static Database Database
        {
            get
            {
                if (mDatabase == null)
                {
                    throw new Exception("A Connection to the Database has not been established.");
                }

                return mDatabase;
            }
            set
            {
                mDatabase = value;
                mDbInfo = value.GetDatabaseInfo();
            }
        }

        static DatabaseInfo mDbInfo;
        /// <summary>
        /// Returns the cached record, loading it from Database on first use, which throws if no
        /// database was assigned.
        /// </summary>
        public static DatabaseInfo DatabaseInfo
        {
            get { return mDbInfo ?? (mDbInfo = Database.GetDatabaseInfo()); }
        }
      
        /// <summary>
        /// Each setting maps to a fixed preference key with its own default when unset:
        /// download_images and extra_rulings default to true, keep_images, partial_search and
        /// worlds_mode to false.
        /// </summary>
        public static bool DownloadImages
        {
            get { return UserPreferences.GetUserPreferenceBool("download_images", true); }
            set { UserPreferences.UpdateUserPreference("download_images", value); }
        }
        public static bool ExtraRulings
        {
            get { return UserPreferences.GetUserPreferenceBool("extra_rulings", true); }
            set { UserPreferences.UpdateUserPreference("extra_rulings", value); }
        }
        public static bool IsNetworkConnected
        {
            get { return ConnectivityService.IsConnected; }
        }
        public static bool IsValidYcsUpdatesUser
        {
            // True only when both saved strings equal fixed values exactly, using case-sensitive
            // ordinal comparison; a null username or password gives false.
            get { return UpdatesUsername == "YcsUpdatesUser" && UpdatesPassword == "YOUR_YCS_UPDATES_PASSWORD"; }
        }
        public static bool KeepImages
        {
            get { return UserPreferences.GetUserPreferenceBool("keep_images", false); }
            set { UserPreferences.UpdateUserPreference("keep_images", value); }
        }
        public static bool PartialSearch
        {
            get { return UserPreferences.GetUserPreferenceBool("partial_search", false); }
            set { UserPreferences.UpdateUserPreference("partial_search", value); }
        }
        public static string UpdatesPassword
        {
            get { return UserPreferences.GetUserPreferenceString("password"); }
            set { UserPreferences.UpdateUserPreference("password", value); }
        }
        public static string UpdatesUsername
        {
            get { return UserPreferences.GetUserPreferenceString("username"); }
            set { UserPreferences.UpdateUserPreference("username", value); }
        }
        public static bool WorldsMode
        {
            get { return UserPreferences.GetUserPreferenceBool("worlds_mode", false); }
            set { UserPreferences.UpdateUserPreference("worlds_mode", value); }
        }
        public static string DatabaseLocation;
        /// <summary>
        /// Returns null for null, empty or whitespace-only input, otherwise the text with outer
        /// whitespace removed, so "  {}\n" becomes "{}".
        /// </summary>
        public static string CleanJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            json = json.Trim();
            return json;
        }
        public static string GetExtraRulingsSql(bool ycsRulings)
        {
            string sql = "SELECT _id, CardName, ";
            if (ycsRulings)
                sql += "YcsRulings ";
            else
                sql += "CardRulings ";

            sql += "FROM Card WHERE ";
            if (ycsRulings)
                sql += "YcsRulings ";
            else
                sql += "CardRulings ";

            sql += " LIKE @CardName";
            return sql;
        }
        /// <summary>
        /// Splits rulings on &lt;br&gt;, dropping empty pieces, and keeps each piece containing
        /// searchableCardName with a case-sensitive match. Each kept piece adds two newlines and a
        /// header, e.g. ycsRulings true and cardName X give [YCS Ruling - X]: then the cleaned
        /// text. No matches give an empty string.
        /// </summary>
        public static string GetExtraRulingsString(string searchableCardName, string cardName, string rulings, bool ycsRulings)
        {
            StringBuilder sb = new StringBuilder();
            var rulingArray = rulings.Split(new [] {"<br>"}, StringSplitOptions.RemoveEmptyEntries);
            if (rulingArray != null)
            {
                foreach (var s in rulingArray)
                {
                    if (s.Contains(searchableCardName))
                    {
                        sb.Append(Environment.NewLine).Append(Environment.NewLine);
                        sb.Append("[");
                        if(ycsRulings)
                            sb.Append("YCS Ruling - ");                        
                        sb.Append(cardName);
                        sb.Append("]: ");
                        // The body starts after the first ] for YCS rulings and after the first .
                        // otherwise; if that character is missing, IndexOf returns -1, so
                        // Substring(0) keeps the whole piece.
                        sb.Append(ycsRulings ? Data.Card.Clean(s.Substring(s.IndexOf("]", StringComparison.Ordinal) + 1).Trim())
                                        : Data.Card.Clean(s.Substring(s.IndexOf(".", StringComparison.Ordinal) + 1).Trim()));
                    }
                }
            }
            return sb.ToString();
        }
        public static string GetUrl(string queryString)
        {
            // The RULES_UPDATES_URL environment variable overrides the built-in endpoint; either
            // way ? and the query string are appended unchanged.
            return (Environment.GetEnvironmentVariable("RULES_UPDATES_URL") ?? "https://appeals.zenvolia.example/UpdatesV2/Update.ashx") + "?" + queryString;
        }
    }
}
