/*
 * Wraps a card store behind card lookup, add, update, delete and search calls, and pulls
 * incremental card changes from a web service. GetDatabase prepares the shared store, wraps it and
 * registers the instance as Shared.Database, which the static update code depends on.
 * UpdateDatabase checks activation, compares the server's latest update id with the id saved in
 * Shared.DatabaseInfo, downloads newer records, applies them one by one and saves progress after
 * each. It then runs the same flow for the YCS channel. Progress text is raised through a static
 * event with a null sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using com.zenvolia.ygorules.Dependencies;
using Newtonsoft.Json;
using com.zenvolia.ygorules.Network;
using System.Net.Http;

namespace com.zenvolia.ygorules.Data
{
    public class Database
    {
        public delegate void DownloadUpdatesProgressHandler(object sender, DownloadUpdatesProgressEventArgs e);
        /// <summary>
        /// Static, so subscribers attach to the class rather than an instance. FireUpdate raises it
        /// with a null sender.
        /// </summary>
        public static event DownloadUpdatesProgressHandler OnDownloadUpdatesProgress;	

        /// <summary>
        /// Every instance method forwards to this store.
        /// </summary>
        private readonly ICreateDatabase mDatabase;


        private static void FireUpdate(string message)
        {
            // Skips raising when nobody is subscribed, which avoids a NullReferenceException.
            if (OnDownloadUpdatesProgress != null)
                OnDownloadUpdatesProgress(null, new DownloadUpdatesProgressEventArgs(message));
        }

        public static Database GetDatabase()
        {
            Shared.CreateDatabase.Create();
            Database db = new Database(Shared.CreateDatabase);
            // Registers this instance as Shared.Database, replacing any earlier default. The
            // static update methods below reach the store only through it.
            db.MakeDefaultDatabase();
            return db;
        }

        /// <summary>
        /// The username and password go only into the main download request; the YCS flow uses the
        /// credentials held in Shared. Failures in GetStringAsync or in deserializing propagate to
        /// the caller as exceptions.
        /// </summary>
        public static async Task UpdateDatabase(string username, string password)
        {
            using HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler());

            // The service is asked only while not yet activated. A bad reply or Activate set to
            // false ends the run before any stored id changes.
            if (!Shared.DatabaseInfo.IsActivated())
            {
                FireUpdate("Checking web service availability.");
                string response = await client.GetStringAsync(GetUrl("t=v"));
                string jsonString = response;
                UpdateResponse responseJson = JsonConvert.DeserializeObject<UpdateResponse>(jsonString);
                if (!responseJson.IsGoodResponse() || !responseJson.Activate)
                {
                    FireUpdate("Web Service Unavailable.");
                    return;
                }
            }
            // This only sets the in-memory flag. It reaches the store when a later
            // UpdateDatabaseInfo call runs inside an apply loop.
            Shared.DatabaseInfo.Activated = 1;

            // Used both to compare against the server and as the s= start value. For example, with
            // a stored 40 and a server latestUpdate of 45, the download asks for s=40.
            long latestUpdateRecordApplied = Shared.DatabaseInfo.LatestUpdateRecordApplied;

            //See if updates are available.
            FireUpdate("Checking if updates are available.");
            string checkJson = await client.GetStringAsync(GetUrl("t=e"));
            UpdateResponse checkResponse = JsonConvert.DeserializeObject<UpdateResponse>(checkJson);
            // A failed check reads as no updates. An error reply leaves LatestUpdate at 0, so it
            // is never greater than the stored id.
            if (!checkResponse.IsGoodResponse() ||
                checkResponse.LatestUpdate <= latestUpdateRecordApplied)
            {
                // Even when there is nothing new on the main channel, a valid YCS user still gets
                // the YCS check.
                if (Shared.IsValidYcsUpdatesUser)
                {
                    await GetYcsUpdates();
                }
                else
                {
                    FireUpdate("No updates available at this time.");
                }
                return;
            }

            //Updates available. Download them.
            FireUpdate("Updates available. Downloading now.");
            string updatesJson = await client.GetStringAsync(GetUrl(string.Format("t=u&s={0}&yu={1}&yp={2}", latestUpdateRecordApplied, CardList.Escape(username), CardList.Escape(password))));
            UpdateResponse updateResponse = JsonConvert.DeserializeObject<UpdateResponse>(updatesJson);
            if (!updateResponse.IsGoodResponse())
            {
                FireUpdate("Downloading updates failed.");
                return;
            }

            // The stored id is set to each record's UpdateId in turn, so it ends at the last
            // record's id. Records must therefore arrive in ascending order. If an exception stops
            // the loop, the saved id points at the last completed record, and the next run starts
            // from there.
            foreach (Update item in updateResponse.Updates.Updates)
            {
                //Apply update
                ApplyUpdate(item);
                FireUpdate("Update applied. Preparing next update.");
                //Record update record in db
                Shared.DatabaseInfo.LatestUpdateRecordApplied = item.UpdateId;
                Shared.Database.UpdateDatabaseInfo();
            }

            //Also get YCS updates
            await GetYcsUpdates();

            FireUpdate("Update complete.");
        }

        /// <summary>
        /// Dispatches on UpdateType, compared case-insensitively: "u" merges the listed columns,
        /// "d" deletes and "a" inserts. Any other value is ignored without a message, and a null
        /// UpdateType throws.
        /// </summary>
        private static void ApplyUpdate(Update item)
        {
            if (item.UpdateType.Equals("u", StringComparison.OrdinalIgnoreCase))
            {
                //Update. Only apply the updated columns.
                Card card = Shared.Database.GetCard(item.CardId);
                FireUpdate("Applying update for " + card.CardName);
                // Only columns named in UpdatedColumns are copied, so other fields keep their
                // stored values. For example, UpdatedColumns [ATK, DEF] changes only Atk and Def.
                if (item.UpdatedColumns.Contains(CardColumn.KonamiId))
                    card.KonamiId = item.KonamiId;
                if (item.UpdatedColumns.Contains(CardColumn.CardNumber))
                    card.CardNumber = item.CardNumber;
                if (item.UpdatedColumns.Contains(CardColumn.SortName))
                    card.SortName = item.SortName;
                if (item.UpdatedColumns.Contains(CardColumn.CardName))
                    card.CardName = item.CardName;
                if (item.UpdatedColumns.Contains(CardColumn.CardType))
                    card.CardType = item.CardType;
                if (item.UpdatedColumns.Contains(CardColumn.Attribute))
                    card.Attribute = item.Attribute;
                if (item.UpdatedColumns.Contains(CardColumn.Level))
                    card.Level = item.Level;
                if (item.UpdatedColumns.Contains(CardColumn.Icon))
                    card.Icon = item.Icon;
                if (item.UpdatedColumns.Contains(CardColumn.ATK))
                    card.Atk = item.Atk;
                if (item.UpdatedColumns.Contains(CardColumn.DEF))
                    card.Def = item.Def;
                if (item.UpdatedColumns.Contains(CardColumn.CardText))
                    card.CardText = item.CardText;
                if (item.UpdatedColumns.Contains(CardColumn.CardRulings))
                    card.CardRulings = item.CardRulings;
                if (item.UpdatedColumns.Contains(CardColumn.YcsRulings))
                    card.YcsRulings = item.YcsRulings;
                if (item.UpdatedColumns.Contains(CardColumn.CanBeUsed))
                    card.CanBeUsed = item.CanBeUsed;
                if (item.UpdatedColumns.Contains(CardColumn.Restricted))
                    card.Restricted = item.Restricted;
                if (item.UpdatedColumns.Contains(CardColumn.ImageUrl))
                    card.ImageUrl = item.ImageUrl;
                if (item.UpdatedColumns.Contains(CardColumn.PendulumText))
                    card.PendulumText = item.PendulumText;
                if (item.UpdatedColumns.Contains(CardColumn.PendulumScales))
                    card.PendulumScales = item.PendulumScales;
                // Writes the whole merged card back.
                Shared.Database.UpdateCard(card);
            }
            else if (item.UpdateType.Equals("d", StringComparison.OrdinalIgnoreCase))
            {
                //Delete card.
                Card card = Shared.Database.GetCard(item.CardId);
                FireUpdate("Removing card " + card.CardName);
                Shared.Database.DeleteCard(card);
            }
            else if (item.UpdateType.Equals("a", StringComparison.OrdinalIgnoreCase))
            {
                //Add card.
                FireUpdate("Adding card " + item.CardName);
                // An add ignores UpdatedColumns and copies every field, including the id supplied
                // by the server.
                Card card = new Card();
                card.Id = item.CardId;
                card.KonamiId = item.KonamiId;
                card.CardNumber = item.CardNumber;
                card.SortName = item.SortName;
                card.CardName = item.CardName;
                card.CardType = item.CardType;
                card.Attribute = item.Attribute;
                card.Level = item.Level;
                card.Icon = item.Icon;
                card.Atk = item.Atk;
                card.Def = item.Def;
                card.CardText = item.CardText;
                card.CardRulings = item.CardRulings;
                card.YcsRulings = item.YcsRulings;
                card.CanBeUsed = item.CanBeUsed;
                card.Restricted = item.Restricted;
                card.ImageUrl = item.ImageUrl;
                card.PendulumText = item.PendulumText;
                card.PendulumScales = item.PendulumScales;
                Shared.Database.AddCard(card);
            }
        }

        /// <summary>
        /// Mirrors the main flow, but uses its own progress id (LatestYcsUpdateRecordApplied), the
        /// t=y download and the Shared credentials. It does nothing for users who are not valid YCS
        /// users. On success it also raises "Update complete.", so UpdateDatabase can report that
        /// twice.
        /// </summary>
        private static async Task GetYcsUpdates()
        {
            if (Shared.IsValidYcsUpdatesUser)
            {
                using HttpClient client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                long latestYcsUpdateRecordApplied = Shared.DatabaseInfo.LatestYcsUpdateRecordApplied;

                //See if YCS updates are available.
                FireUpdate("Checking if updates are available.");
                // Unlike the main check, this availability request carries the credentials.
                string checkJson = await client.GetStringAsync(GetUrl("t=e&yu=" + CardList.Escape(Shared.UpdatesUsername) + "&yp=" + CardList.Escape(Shared.UpdatesPassword)));
                UpdateResponse checkResponse = JsonConvert.DeserializeObject<UpdateResponse>(checkJson);
                if (!checkResponse.IsGoodResponse() ||
                    checkResponse.LatestUpdate <= latestYcsUpdateRecordApplied)
                {
                    FireUpdate("No YCS updates available at this time.");
                    return;
                }

                //YCS Updates available. Download them.
                FireUpdate("YCS Updates available. Downloading now.");
                string updatesJson = await client.GetStringAsync(GetUrl(string.Format("t=y&s={0}&yu={1}&yp={2}", latestYcsUpdateRecordApplied, CardList.Escape(Shared.UpdatesUsername), CardList.Escape(Shared.UpdatesPassword))));
                UpdateResponse updateResponse = JsonConvert.DeserializeObject<UpdateResponse>(updatesJson);
                if (!updateResponse.IsGoodResponse())
                {
                    FireUpdate("Downloading updates failed.");
                    return;
                }

                foreach (Update item in updateResponse.Updates.Updates)
                {
                    //Apply update
                    ApplyUpdate(item);
                    FireUpdate("Update applied. Preparing next update.");
                    //Record update record in db
                    Shared.DatabaseInfo.LatestYcsUpdateRecordApplied = item.UpdateId;
                    Shared.Database.UpdateDatabaseInfo();
                }

                FireUpdate("Update complete.");
            }
        }

        private static string GetUrl(string queryString)
        {
            return Shared.GetUrl(queryString);
        }

        /// <summary>
        /// Only stores the backend. MakeDefaultDatabase must be called before the static update
        /// code can reach this instance.
        /// </summary>
        public Database(ICreateDatabase database)
        {
            mDatabase = database;	
        }

        public void MakeDefaultDatabase()
        {
            Shared.Database = this;	
        }
			
        public void AddCard(Card card)
        {
            mDatabase.Add(card);	
        }	
			
        public void DeleteCard(Card card)
        {
            mDatabase.Delete(card);	
        }

        public List<Card> GetAllCards()
        {
            return mDatabase.GetAllCards();	
        }
			
        public List<SearchCard> SearchCards(string sql, string searchText)
        {
            return mDatabase.SearchCards(sql, searchText);	
        }

        public string GetExtraRulings(Card card, bool ycsRulings)
        {
            return mDatabase.GetExtraRulings(card, ycsRulings);	
        }
			
        public Card GetCard(long id)
        {
            return mDatabase.GetCard(id);	
        }

        public void UpdateCard(Card card)
        {
            mDatabase.Update(card);	
        }
			
        /// <summary>
        /// Returns the stored record without assigning Shared.DatabaseInfo.
        /// </summary>
        public DatabaseInfo GetDatabaseInfo()
        {
            return mDatabase.GetDatabaseInfo();	
        }

        /// <summary>
        /// Saves Shared.DatabaseInfo, not a field of this instance, so that shared object must
        /// already be set.
        /// </summary>
        public void UpdateDatabaseInfo()
        {
            mDatabase.Update(Shared.DatabaseInfo);	
        }
    }
}
