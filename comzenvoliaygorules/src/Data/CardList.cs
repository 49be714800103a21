/*
 * Keeps the card list in memory for display and searching, and brings the local card database up
 * to date from a remote update service. LoadAppData starts things off. Offline it only reads the
 * database through SetCardList. Online it calls Update, which also reads the local cards and runs
 * the callback first, then downloads update records and applies them to Shared.Database one at a
 * time, then optionally does the same for a second, YCS, stream through GetYcsUpdates. Each stream
 * saves its own "last applied" marker in Shared.DatabaseInfo after every record. Progress text and
 * exceptions reach callers only through the ProgressUpdate and OnError events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using Xamarin.Forms;
using com.zenvolia.ygorules.Network;

namespace com.zenvolia.ygorules.Data {
    /// <summary>
    /// Cards is read from the database only by SetCardList, so updates applied later change the
    /// stored cards but not the in-memory lists until SetCardList runs again.
    /// </summary>
    public class CardList {
        /// <summary>
        /// Backing delegate for ProgressUpdate. It stays null until someone subscribes, which is
        /// why FireUpdate checks it before invoking.
        /// </summary>
        private event ProgressUpdateHandler progressUpdateHandler;
        /// <summary>
        /// Backing delegate for OnError. With no subscriber, ReportError drops the exception
        /// without reporting it anywhere.
        /// </summary>
        private event ErrorHandler errorHandler;

        public delegate void GetDataCallback();
        public delegate void ErrorHandler(object source, ErrorEventArgs e);
        public delegate void ProgressUpdateHandler(object source, ProgressUpdateEventArgs e);
        public delegate bool IsValidYcsUser();

        /// <summary>
        /// Null until SetCardList has run. Filter, FindById and GetExtraRulings all dereference it,
        /// so they need a prior load.
        /// </summary>
        public List<Card> Cards { get; private set; }
        /// <summary>
        /// Each Filter or SetCardList call assigns a new collection rather than changing the old
        /// one. Code holding the previous instance keeps the old contents.
        /// </summary>
        public ObservableCollection<Card> FilteredCards { get; private set; }

        /// <summary>
        /// The event accessors forward to the private fields, so FireUpdate and ReportError can
        /// test for subscribers and invoke them directly.
        /// </summary>
        public event ProgressUpdateHandler ProgressUpdate {
            add {
                this.progressUpdateHandler += value;
            }
            remove {
                this.progressUpdateHandler -= value;
            }
        }

        public event ErrorHandler OnError {
            add {
                this.errorHandler += value;
            }
            remove {
                this.errorHandler -= value;
            }
        }

        /// <summary>
        /// Matching on SortName ignores case in both modes. For example, with filter "dark",
        /// partial search keeps any name containing "dark" anywhere, while prefix search keeps only
        /// names starting with it. Matches are ordered by SortName. A null or empty filter restores
        /// every card in database order, unsorted.
        /// </summary>
        public void Filter(string filter, bool partialSearch) {
            if (!string.IsNullOrEmpty(filter)) {
                FilteredCards = partialSearch
                    ? new ObservableCollection<Card>(Cards.Where(card => !(card.SortName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) == -1)).OrderBy(card => card.SortName))
                    : new ObservableCollection<Card>(Cards.Where(card => card.SortName.StartsWith(filter, StringComparison.OrdinalIgnoreCase)).OrderBy(card => card.SortName));
            } else {
                FilteredCards = new ObservableCollection<Card>(Cards);
            }
        }

        public Card FindById(long id) {
            // First throws InvalidOperationException when no card has this id, so callers must
            // pass an id known to be in Cards.
            return Cards.First(card => card.Id == id);
        }

        /// <summary>
        /// Collects rulings written on other cards that mention this card by its quoted name, and
        /// returns them as display text. Each ruling is labelled with the source card's name, and
        /// YCS rulings are also marked as such. The result is an empty string when nothing matches.
        /// </summary>
        public string GetExtraRulings(Card forCard, bool ycsRulings) {
            StringBuilder sb = new StringBuilder();

            // Rulings text is searched for the name in double quotes, with any double quotes
            // inside the name turned into single quotes. For example, a name containing "X" is
            // searched for with 'X' inside the outer quotes.
            string searchableCardName = "\"" + forCard.CardName.Replace('"', '\'') + "\"";

            List<Card> matches = null;
            if (ycsRulings) {
                // This first pass keeps cards whose whole rulings text mentions the name. The
                // check on each separate ruling further down then picks out only the matching
                // entries.
                matches = Cards.Where(card => card.YcsRulings != null && card.YcsRulings.Contains(searchableCardName)).ToList();
            } else {
                matches = Cards.Where(card => card.CardRulings != null && card.CardRulings.Contains(searchableCardName)).ToList();
            }

            if (matches != null) {
                foreach (Card card in matches) {
                    // Skips the card's own rulings, so only references from other cards are
                    // returned.
                    if (card.Id != forCard.Id) {
                        string[] rulings = null;
                        if (ycsRulings) {
                            if (card.YcsRulings != null) {
                                // Rulings are stored as one string separated by "<br>". Empty
                                // pieces, such as those left by a trailing separator, are dropped.
                                rulings = card.YcsRulings.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
                            }
                        } else {
                            if (card.CardRulings != null) {
                                rulings = card.CardRulings.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
                            }
                        }

                        if (rulings != null) {
                            foreach (string ruling in rulings) {
                                if (ruling.Contains(searchableCardName)) {
                                    // Two newlines go before every entry, including the first, so
                                    // a non-empty result always starts with a blank line.
                                    sb.Append(Environment.NewLine).Append(Environment.NewLine);

                                    sb.Append("[");
                                    if (ycsRulings) {
                                        sb.Append("YCS Ruling - ");
                                    }
                                    sb.Append(card.CardName);
                                    sb.Append("]: ");
                                    // The text up to the first "]" is removed from YCS rulings,
                                    // and up to the first "." from ordinary ones. For example,
                                    // "12. Text" becomes "Text". If the marker is missing, IndexOf
                                    // returns -1, the start index becomes 0, and the whole ruling
                                    // is kept.
                                    sb.Append(ycsRulings
                                        ? Card.Clean(ruling.Substring(ruling.IndexOf("]", StringComparison.Ordinal) + 1).Trim())
                                        : Card.Clean(ruling.Substring(ruling.IndexOf(".", StringComparison.Ordinal) + 1).Trim()));
                                }
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Runs the YCS update stream on the HttpClient owned by Update. It first asks the service
        /// for its latest YCS record id ("t=e"), and downloads records only when that id is newer
        /// than the stored YCS marker. The username and password go into the query string, escaped.
        /// </summary>
        private async Task GetYcsUpdates(string username, string password, HttpClient client) {
            FireUpdate("Checking for YCS Updates to the Database");

            string response = await client.GetStringAsync(GetUrl(string.Format(@"t=e&yu={0}&yp={1}", Escape(username), Escape(password))));

            UpdateResponse checkResponse = JsonConvert.DeserializeObject<UpdateResponse>(response);
            if (checkResponse.IsGoodResponse() && (checkResponse.LatestUpdate > Shared.DatabaseInfo.LatestYcsUpdateRecordApplied)) {
                FireUpdate("Getting YCS Rulings");

                // The stored marker is sent as the starting point, so the service can return only
                // the records after it.
                response = await client.GetStringAsync(GetUrl(string.Format(@"t=y&yu={0}&yp={1}&s={2}", Escape(username), Escape(password), Shared.DatabaseInfo.LatestYcsUpdateRecordApplied)));

                UpdateResponse updateResponse = JsonConvert.DeserializeObject<UpdateResponse>(response);
                if (updateResponse.IsGoodResponse()) {
                    int cnt = updateResponse.Updates.Updates.Count;
                    int i = 0;

                    // Records are applied in the order the response lists them. Each one is
                    // counted only for the "Applying update i of n" progress text.
                    foreach (Update update in updateResponse.Updates.Updates) {
                        i++;

                        FireUpdate(string.Format("Applying update {0} of {1}", i, cnt));

                        // Type "u" changes an existing card in place, copying only the columns
                        // named in UpdatedColumns and leaving the others as stored.
                        if (update.UpdateType.Equals("u", StringComparison.OrdinalIgnoreCase)) {
                            Card oldCard = Shared.Database.GetCard(update.CardId);

                            if (update.UpdatedColumns.Contains(CardColumn.KonamiId)) {
                                oldCard.KonamiId = update.KonamiId;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.CardNumber)) {
                                oldCard.CardNumber = update.CardNumber;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.SortName)) {
                                oldCard.SortName = update.SortName;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.CardName)) {
                                oldCard.CardName = update.CardName;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.CardType)) {
                                oldCard.CardType = update.CardType;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.Attribute)) {
                                oldCard.Attribute = update.Attribute;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.Level)) {
                                oldCard.Level = update.Level;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.Icon)) {
                                oldCard.Icon = update.Icon;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.ATK)) {
                                oldCard.Atk = update.Atk;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.DEF)) {
                                oldCard.Def = update.Def;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.CardText)) {
                                oldCard.CardText = update.CardText;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.CardRulings)) {
                                oldCard.CardRulings = update.CardRulings;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.YcsRulings)) {
                                oldCard.YcsRulings = update.YcsRulings;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.CanBeUsed)) {
                                oldCard.CanBeUsed = update.CanBeUsed;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.Restricted)) {
                                oldCard.Restricted = update.Restricted;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.ImageUrl)) {
                                oldCard.ImageUrl = update.ImageUrl;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.PendulumText)) {
                                oldCard.PendulumText = update.PendulumText;
                            }
                            if (update.UpdatedColumns.Contains(CardColumn.PendulumScales)) {
                                oldCard.PendulumScales = update.PendulumScales;
                            }

                            Shared.Database.UpdateCard(oldCard);
                        } else if (update.UpdateType.Equals("d", StringComparison.OrdinalIgnoreCase)) {
                            Card cardToDelete = Shared.Database.GetCard(update.CardId);
                            Shared.Database.DeleteCard(cardToDelete);
                        } else if (update.UpdateType.Equals("a", StringComparison.OrdinalIgnoreCase)) {
                            Card newCard = new Card();
                            newCard.Id = update.CardId;
                            newCard.KonamiId = update.KonamiId;
                            newCard.CardNumber = update.CardNumber;
                            newCard.SortName = update.SortName;
                            newCard.CardName = update.CardName;
                            newCard.CardType = update.CardType;
                            newCard.Attribute = update.Attribute;
                            newCard.Level = update.Level;
                            newCard.Icon = update.Icon;
                            newCard.Atk = update.Atk;
                            newCard.Def = update.Def;
                            newCard.CardText = update.CardText;
                            newCard.CardRulings = update.CardRulings;
                            newCard.YcsRulings = update.YcsRulings;
                            newCard.CanBeUsed = update.CanBeUsed;
                            newCard.Restricted = update.Restricted;
                            newCard.ImageUrl = update.ImageUrl;
                            newCard.PendulumText = update.PendulumText;
                            newCard.PendulumScales = update.PendulumScales;

                            Shared.Database.AddCard(newCard);
                        }

                        // The marker is saved after every record, not once at the end. If an
                        // exception stops the loop, the next run asks again from the last record
                        // applied.
                        Shared.DatabaseInfo.LatestYcsUpdateRecordApplied = update.UpdateId;
                        Shared.Database.UpdateDatabaseInfo();
                    }
                    FireUpdate("All updates applied");
                }
            }
        }

        /// <summary>
        /// Online, any exception that escapes Update is sent to OnError. In both branches the
        /// callback runs once, right after the local cards are loaded.
        /// </summary>
        public async Task LoadAppData(GetDataCallback callback, string username, string password, bool includeYcsUpdates) {
            // Without a connection only the locally stored cards are loaded, then the callback runs.
            if (Shared.IsNetworkConnected) {
                try {
                    await Update(includeYcsUpdates, username, password, callback);
                } catch (Exception e) {
                    ReportError(e);
                }
            } else {
                SetCardList();
                callback();
            }
        }

        /// <summary>
        /// Replaces Cards and resets FilteredCards to the full, unfiltered list, which discards any
        /// active filter. It reports progress before and after the database read.
        /// </summary>
        public void SetCardList() {
            FireUpdate("Loading Card Information");

            Cards = Shared.Database.GetAllCards();
            FilteredCards = new ObservableCollection<Card>(Cards);

            FireUpdate("Card Information Loaded Successfully");
        }

        private void FireUpdate(string update, bool finished = false) {
            if (progressUpdateHandler != null) {
                progressUpdateHandler(this, new ProgressUpdateEventArgs(update, finished));
            }
        }

        /// <summary>
        /// Builds the request address through Shared.GetUrl from the query string given.
        /// </summary>
        private string GetUrl(string queryString) {
            return Shared.GetUrl(queryString);
        }

        /// <summary>
        /// Null becomes an empty parameter. Other values are percent-encoded, so a character such
        /// as '&amp;' in a password, which becomes "%26", cannot split the query string.
        /// </summary>
        internal static string Escape(string value) {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        private void ReportError(Exception ex) {
            if (errorHandler != null) {
                errorHandler(this, new ErrorEventArgs(ex));
            }
        }

        /// <summary>
        /// The local cards are loaded and the callback runs before any network request, so callers
        /// get data even if the update check fails. The remote checks that follow go in this order:
        /// activation, main updates, then YCS updates.
        /// </summary>
        public async Task Update(bool includeYcsUpdates, string username, string password, GetDataCallback callback) {
            SetCardList();
            callback();

            try {
                using HttpClient client = new HttpClient(new NativeMessageHandler());

                // The activation query ("t=v") is sent only on iOS, and only while the database
                // info is not yet activated.
                if (Xamarin.Forms.Device.OS == TargetPlatform.iOS && !Shared.DatabaseInfo.IsActivated()) {
                    string response = await client.GetStringAsync(GetUrl("t=v"));
                    string readString = response;

                    UpdateResponse checkResponse = JsonConvert.DeserializeObject<UpdateResponse>(readString);
                    // The double negative reduces to: the response is good and its Activate flag
                    // is set.
                    if (!(!checkResponse.IsGoodResponse() || !checkResponse.Activate)) {
                        Shared.DatabaseInfo.Activated = 1;
                    }
                }

                // The marker is read once. It serves both as the value compared with the service's
                // latest id and as the starting point "s" of the download.
                long latestUpdate = Shared.DatabaseInfo.LatestUpdateRecordApplied;

                FireUpdate("Checking for Updates to the Database");
                {
                    string response = await client.GetStringAsync(GetUrl("t=e"));

                    UpdateResponse checkResponse = JsonConvert.DeserializeObject<UpdateResponse>(response);
                    if (checkResponse.IsGoodResponse() && (checkResponse.LatestUpdate > latestUpdate)) {
                        FireUpdate("Updates available. Downloading updates");

                        // This download also sends the escaped username and password, alongside
                        // the starting record id.
                        response = await client.GetStringAsync(GetUrl(string.Format(@"t=u&s={0}&yu={1}&yp={2}", latestUpdate, Escape(username), Escape(password))));

                        UpdateResponse updateResponse = JsonConvert.DeserializeObject<UpdateResponse>(response);
                        if (updateResponse.IsGoodResponse()) {
                            int cnt = updateResponse.Updates.Updates.Count;
                            int i = 0;

                            // Records are applied in the same way as in GetYcsUpdates, but here
                            // the main-stream marker LatestUpdateRecordApplied moves forward
                            // instead of the YCS marker.
                            foreach (Update update in updateResponse.Updates.Updates) {
                                i++;

                                FireUpdate(string.Format("Applying update {0} of {1}", i, cnt));

                                // Type "u" copies only the columns listed in UpdatedColumns onto
                                // the stored card.
                                if (update.UpdateType.Equals("u", StringComparison.OrdinalIgnoreCase)) {
                                    Card oldCard = Shared.Database.GetCard(update.CardId);

                                    if (update.UpdatedColumns.Contains(CardColumn.KonamiId)) {
                                        oldCard.KonamiId = update.KonamiId;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.CardNumber)) {
                                        oldCard.CardNumber = update.CardNumber;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.SortName)) {
                                        oldCard.SortName = update.SortName;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.CardName)) {
                                        oldCard.CardName = update.CardName;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.CardType)) {
                                        oldCard.CardType = update.CardType;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.Attribute)) {
                                        oldCard.Attribute = update.Attribute;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.Level)) {
                                        oldCard.Level = update.Level;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.Icon)) {
                                        oldCard.Icon = update.Icon;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.ATK)) {
                                        oldCard.Atk = update.Atk;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.DEF)) {
                                        oldCard.Def = update.Def;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.CardText)) {
                                        oldCard.CardText = update.CardText;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.CardRulings)) {
                                        oldCard.CardRulings = update.CardRulings;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.YcsRulings)) {
                                        oldCard.YcsRulings = update.YcsRulings;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.CanBeUsed)) {
                                        oldCard.CanBeUsed = update.CanBeUsed;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.Restricted)) {
                                        oldCard.Restricted = update.Restricted;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.ImageUrl)) {
                                        oldCard.ImageUrl = update.ImageUrl;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.PendulumText)) {
                                        oldCard.PendulumText = update.PendulumText;
                                    }
                                    if (update.UpdatedColumns.Contains(CardColumn.PendulumScales)) {
                                        oldCard.PendulumScales = update.PendulumScales;
                                    }

                                    Shared.Database.UpdateCard(oldCard);
                                } else if (update.UpdateType.Equals("d", StringComparison.OrdinalIgnoreCase)) {
                                    Card cardToDelete = Shared.Database.GetCard(update.CardId);
                                    Shared.Database.DeleteCard(cardToDelete);
                                } else if (update.UpdateType.Equals("a", StringComparison.OrdinalIgnoreCase)) {                                 
                                    Card newCard = new Card();
                                    newCard.Id = update.CardId;
                                    newCard.KonamiId = update.KonamiId;
                                    newCard.CardNumber = update.CardNumber;
                                    newCard.SortName = update.SortName;
                                    newCard.CardName = update.CardName;
                                    newCard.CardType = update.CardType;
                                    newCard.Attribute = update.Attribute;
                                    newCard.Level = update.Level;
                                    newCard.Icon = update.Icon;
                                    newCard.Atk = update.Atk;
                                    newCard.Def = update.Def;
                                    newCard.CardText = update.CardText;
                                    newCard.CardRulings = update.CardRulings;
                                    newCard.YcsRulings = update.YcsRulings;
                                    newCard.CanBeUsed = update.CanBeUsed;
                                    newCard.Restricted = update.Restricted;
                                    newCard.ImageUrl = update.ImageUrl;
                                    newCard.PendulumText = update.PendulumText;
                                    newCard.PendulumScales = update.PendulumScales;

                                    Shared.Database.AddCard(newCard);
                                }

                                // The marker is saved after every record, so an interrupted run
                                // resumes after the last record applied.
                                Shared.DatabaseInfo.LatestUpdateRecordApplied = update.UpdateId;
                                Shared.Database.UpdateDatabaseInfo();
                            }
                            FireUpdate("All updates applied");
                        }
                    } else {
                        // Also reported when the check response is not good, since both cases
                        // reach this else branch.
                        FireUpdate("No updates available");
                    }
                    
                    // The YCS check runs whether or not main updates were found. It is skipped
                    // when anything earlier in the try block throws.
                    if (includeYcsUpdates) {
                        await GetYcsUpdates(username, password, client);
                    }
                }
            } catch (WebException e) {
                // WebExceptions are sorted by text in their message. Name-resolution and receive
                // failures become progress messages for the user, and every other WebException is
                // sent to OnError.
                if (e.Message.Contains("NameResolutionFailure")) {
                    FireUpdate("Unable to connect to Update Server. Pleae check connection settings.");
                } else if (e.Message.Contains("ReceiveFailure")) {
                    FireUpdate("Downloading updates failed. Please try again later.");
                } else {
                    ReportError(e);
                }
            }
            catch (Exception e) {
                // Any other failure, such as a JSON parse error or an HttpRequestException from
                // GetStringAsync on a failed response, goes to OnError. The cards loaded at the
                // start remain in place.
                ReportError(e);
            }                  
        }
    }
}
