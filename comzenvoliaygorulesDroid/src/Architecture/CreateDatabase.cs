/*
 * Puts the app's bundled SQLite database file in place through DatabaseHelper and reads and writes
 * cards and the db_info row in it. Create or Recreate must run first, because they publish the
 * file path into Shared and AndroidShared, and every other method builds its connection from
 * AndroidShared.DatabaseConnectionString. Each query method opens its own SqliteConnection inside
 * a lock on one per-instance object, runs a single parameterized command, and closes the
 * connection again. The three static reader helpers turn column values into typed results and
 * throw when a column holds an unexpected type. GetDatabaseInfo rebuilds the database and tries
 * again when the db_info table is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Android.App;
using Android.Database;
using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Dependencies;

using Mono.Data.Sqlite;

namespace com.zenvolia.ygorules.Droid.Architecture
{
    /// <summary>
    /// CreateDatabase
    /// </summary>
    public class CreateDatabase 
        : ICreateDatabase
    {
        /// <summary>
        /// Lock guarding access to the database.
        /// </summary>
        private object mDatabaseLock = new object();

        /// <summary>
        /// Builds a helper over the application context and lets CopyDatabase copy the bundled file
        /// only when none exists or when the helper reports an outdated version. Only then is the
        /// path read and published, so the connection string points at the copied file. For a path
        /// P the string becomes "Data Source=P;Version=3;".
        /// </summary>
        public void Create()
        {
            var helper = new DatabaseHelper(Application.Context);
            helper.CopyDatabase();
            Shared.DatabaseLocation = helper.DatabasePath;
            AndroidShared.DatabaseConnectionString = string.Format("Data Source={0};Version=3;", helper.DatabasePath);
            AndroidShared.DatabaseHelper = helper;            
        }

        /// <summary>
        /// Same publishing steps as Create, but RecreateDatabase always deletes the existing file
        /// and copies the bundled one again, so any rows written since are lost.
        /// </summary>
        public void Recreate()
        {
            var helper = new DatabaseHelper(Application.Context);
            helper.RecreateDatabase();
            Shared.DatabaseLocation = helper.DatabasePath;
            AndroidShared.DatabaseConnectionString = string.Format("Data Source={0};Version=3;", helper.DatabasePath);
            AndroidShared.DatabaseHelper = helper;
        }

        /// <summary>
        /// Gets the card.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public Card GetCard(long id)
        {
            // Stays null when no row has this _id, so callers must handle a null card.
            Card result = null;
            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        //Sql to select a single Card
                        cmd.CommandText = "SELECT * FROM Card WHERE _id = @Id";
                        cmd.CommandType = CommandType.Text;
                        // The id travels as a parameter, so it is never spliced into the SQL text.
                        cmd.Parameters.Add(new SqliteParameter("@Id", id));
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // If several rows ever shared the _id, each would overwrite result
                                // and the last one read would be returned.
                                result = CreateDatabase.GetCardFromReader(reader);
                            }

                            reader.Close();
                        }
                    }

                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all cards.
        /// </summary>
        /// <returns>List of cards</returns>
        public List<Card> GetAllCards()
        {
            // An empty table yields an empty list, never null.
            var result = new List<Card>();

            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        //Sql to select all Cards from database
                        cmd.CommandText = "SELECT * FROM Card ORDER BY SortName";
                        cmd.CommandType = CommandType.Text;
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var card = CreateDatabase.GetCardFromReader(reader);
                                // Rows come back already ordered by SortName, so the list keeps
                                // that order.
                                result.Add(card);
                            }

                            reader.Close();
                        }
                    }

                    conn.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the extra rulings.
        /// </summary>
        /// <param name="searchCard">The search card.</param>
        /// <param name="ycsRulings">if set to <c>true</c> [YCS rulings].</param>
        /// <returns></returns>
        public string GetExtraRulings(Card searchCard, bool ycsRulings)
        {
            var sb = new System.Text.StringBuilder();
            // Wraps the card name in double quotes after turning any inner double quotes into
            // single quotes. For example, Card "X" becomes "Card 'X'" with quotes around it, so
            // only text that quotes the name in full can match.
            var searchText = "\"" + searchCard.CardName.Replace('"', '\'') + "\"";

            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The SQL text comes from Shared and depends on the flag. It must use the
                        // @CardName parameter added below.
                        cmd.CommandText = Shared.GetExtraRulingsSql(ycsRulings);
                        cmd.CommandType = CommandType.Text;
                        // The % signs on both sides are SQL wildcards for any text, giving for
                        // example %"Card A"%.
                        cmd.Parameters.Add(new SqliteParameter("@CardName", "%" + searchText + "%"));

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var id = CreateDatabase.GetValue<Int64>(reader, "_id");
                                var cardName = CreateDatabase.GetNullableValueObject<string>(reader, "CardName");
                                // Reads the rulings column that matches the flag, the same choice
                                // that picked the SQL.
                                var rulings = CreateDatabase.GetNullableValueObject<string>(reader, ycsRulings ? "YcsRulings" : "CardRulings");

                                // Skips the searched card's own row and any row whose name or
                                // rulings are null or blank, so only other cards' rulings are
                                // added.
                                if (!string.IsNullOrWhiteSpace(cardName) && !string.IsNullOrWhiteSpace(rulings) && id != searchCard.Id)
                                {
                                    // Each match is formatted by Shared and appended in reader
                                    // order, and an empty string is returned when nothing matches.
                                    sb.Append(Shared.GetExtraRulingsString(searchText, cardName, rulings, ycsRulings));
                                }
                            }

                            reader.Close();
                        }
                    }

                    conn.Close();
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds the specified card.
        /// </summary>
        /// <param name="card">The card.</param>
        public void Add(Card card)
        {
            // Looks for an existing row with Shared.GetCardIdSql first. A long result means the
            // card exists: its id is copied onto the card and the row is updated. Any other
            // result, such as null when no row matches, leaves the -1 marker and leads to an
            // insert. The nested Update takes the same lock again, which C# lock allows on the
            // same thread, and it opens a second connection while this one is still open.
            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    long cardId = -1;
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = Shared.GetCardIdSql;
                        command.CommandType = CommandType.Text;

                        // All card parameters are added, so the lookup SQL can use whichever of
                        // them it needs.
                        CreateDatabase.SetCommandParameters(card, command);
                        object result = command.ExecuteScalar();
                        if (result is long)
                        {
                            cardId = (long)result;
                        }
                    }

                    // -1 is only the marker for "not found". A real row whose id is -1 would also
                    // be treated as missing.
                    if (cardId != -1)
                    {
                        card.Id = cardId;
                        this.Update(card);
                    }
                    else
                    {
                        using (var command = conn.CreateCommand())
                        {
                            // The insert writes card.Id into _id as given, so the caller decides
                            // the id of a new row.
                            command.CommandText = "INSERT INTO Card (_id, KonamiId, CardNumber, SortName, "
                                + "CardName, CardType, Attribute, Level, Icon, ATK, DEF, CardText, "
                                + "CardRulings, YcsRulings, CanBeUsed, Restricted, ImageUrl, PendulumText, "
                                + "PendulumScales) VALUES (@Id, @KonamiId, @CardNumber, @SortName, "
                                + "@CardName, @CardType, @Attribute, @Level, @Icon, @ATK, "
                                + "@DEF, @CardText, @CardRulings, @YcsRulings, @CanBeUsed, @Restricted, @ImageUrl, @PendulumText, @PendulumScales)";

                            command.CommandType = CommandType.Text;
                            // The parameter names added here must match every @ placeholder in the
                            // INSERT text.
                            CreateDatabase.SetCommandParameters(card, command);
                            command.ExecuteNonQuery();
                        }
                    }

                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Updates the specified card.
        /// </summary>
        /// <param name="card">The card.</param>
        public void Update(Card card)
        {
            // Overwrites every column except _id for the row matching card.Id. When no row
            // matches, nothing changes and no error is raised.
            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE Card SET KonamiId = @KonamiId, CardNumber = @CardNumber, "
                            + "SortName = @SortName, CardName = @CardName, CardType = @CardType, "
                            + "Attribute = @Attribute, Level = @Level, Icon = @Icon, ATK = @ATK, "
                            + "DEF = @DEF, CardText = @CardText, CardRulings = @CardRulings, "
                            + "YcsRulings = @YcsRulings, CanBeUsed = @CanBeUsed, Restricted = @Restricted, ImageUrl = @ImageUrl, PendulumText = @PendulumText, "
                            + "PendulumScales = @PendulumScales "
                            + "WHERE _id = @Id";

                        cmd.CommandType = CommandType.Text;
                        // The parameter list adds @Id, which the WHERE clause uses to pick the
                        // row.
                        CreateDatabase.SetCommandParameters(card, cmd);
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the specified card.
        /// </summary>
        /// <param name="card">The card.</param>
        public void Delete(Card card)
        {
            // Only card.Id is used, and deleting an id that does not exist changes nothing.
            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "DELETE FROM Card WHERE _id = @Id";
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add(new SqliteParameter("@Id", card.Id));
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Updates the database info.
        /// </summary>
        /// <param name="dbInfo">The database information.</param>
        public void Update(DatabaseInfo dbInfo)
        {
            // Writes all four DatabaseInfo fields back at once.
            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The statement has no WHERE clause, so every row in db_info receives
                        // these values.
                        cmd.CommandText = "UPDATE db_info SET version = @Version, LatestId = @LatestId, LatestYcsId = @LatestYcsId, Activated = @Activated";
                        cmd.CommandType = CommandType.Text;
                        // DatabaseRevisionDate is stored in the column named version.
                        cmd.Parameters.Add(new SqliteParameter("@Version", dbInfo.DatabaseRevisionDate));
                        cmd.Parameters.Add(new SqliteParameter("@LatestId", dbInfo.LatestUpdateRecordApplied));
                        cmd.Parameters.Add(new SqliteParameter("@LatestYcsId", dbInfo.LatestYcsUpdateRecordApplied));
                        cmd.Parameters.Add(new SqliteParameter("@Activated", dbInfo.Activated));
        
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
        }

        /// <summary>
        ///  The database re-creation retry count.  If exceeds 3, throw exception.
        /// </summary>
        private int mRetryCount = 0;

        /// <summary>
        /// Gets the database information.
        /// </summary>
        /// <returns>The Database info</returns>
        public DatabaseInfo GetDatabaseInfo()
        {
            // Returned with its constructor defaults when db_info has no rows. With several rows,
            // the values of the last row win.
            var dbInfo = new DatabaseInfo();
            try
            {
                lock (this.mDatabaseLock)
                {
                    using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                    {
                        conn.Open();
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = "SELECT * FROM db_info";
                            cmd.CommandType = CommandType.Text;
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Activated, LatestId and LatestYcsId must be stored as 64-bit
                                    // integers. Any other stored type makes the helper throw.
                                    var activated = CreateDatabase.GetNullableValueType<Int64>(reader, "Activated");
                                    var version = CreateDatabase.GetNullableValueObject<string>(reader, "version");
                                    var latestId = CreateDatabase.GetNullableValueType<Int64>(reader, "LatestId");
                                    var latestYcsId = CreateDatabase.GetNullableValueType<Int64>(reader, "LatestYcsId");

                                    dbInfo.Activated = activated ?? 0;
                                    // A blank or missing version becomes "1900-01-01". The three
                                    // numeric fields fall back to 0 when null.
                                    dbInfo.DatabaseRevisionDate = string.IsNullOrWhiteSpace(version) ? "1900-01-01" : version;
                                    dbInfo.LatestUpdateRecordApplied = latestId ?? 0;
                                    dbInfo.LatestYcsUpdateRecordApplied = latestYcsId ?? 0;
                                }

                                reader.Close();
                            }
                        }

                        conn.Close();
                    }
                }
            }
            catch (SqliteException e)
            {
                // The rebuild stops after the count passes 3 and the exception is rethrown; a
                // different SQLite error is rethrown as well.
                if (this.mRetryCount > 3)
                {
                    throw;
                }

                // Matches on the message text, whose line break is read as a space, so a change
                // in the library's wording would stop the rebuild from running.
                if (e.Message.Replace("\r\n", " ") == "SQLite error no such table: db_info")
                {
                    // Each pass raises the count before recursing. Starting from 0, a table that
                    // stays missing gives the counts 1, 2, 3 and 4, so the database is rebuilt
                    // four times before the fifth failure is rethrown.
                    this.mRetryCount++;
                    // Replaces the file with a fresh copy of the bundled database and publishes
                    // its path again before the default data step runs.
                    this.Recreate();
                    var database = new Database(Shared.CreateDatabase);
                    // A Database built on Shared.CreateDatabase fills the fresh copy before
                    // db_info is read again.
                    database.MakeDefaultDatabase();
                    // The recursive call repeats the whole read, including this catch block,
                    // against the rebuilt file.
                    dbInfo = this.GetDatabaseInfo();
                }
                else
                {
                    throw;
                }
            }

            // Clearing the count after a successful read lets a later missing table start over
            // with a full set of retries. Each unwinding level of the recursion clears it again.
            this.mRetryCount = 0;

            return dbInfo;
        }

        /// <summary>
        /// Gets the card from reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        private static Card GetCardFromReader(SqliteDataReader reader)
        {
            // A null reader, or one with no columns, yields a null card instead of throwing.
            if (reader == null || reader.FieldCount < 1)
            {
                return null;
            }

            // _id and KonamiId are required and throw on NULL. Every other column may be NULL and
            // leaves its property null. CanBeUsed must be stored as a boolean and Restricted as a
            // 64-bit integer, or the helpers throw.
            var card = new Card
            {
                Id = GetValue<Int64>(reader, "_id"),
                KonamiId = GetValue<Int64>(reader, "KonamiId"),
                CardNumber = GetNullableValueObject<string>(reader, "CardNumber"),
                SortName = GetNullableValueObject<string>(reader, "SortName"),
                CardName = GetNullableValueObject<string>(reader, "CardName"),
                CardType = GetNullableValueObject<string>(reader, "CardType"),
                Attribute = GetNullableValueObject<string>(reader, "Attribute"),
                Level = GetNullableValueObject<string>(reader, "Level"),
                Icon = GetNullableValueObject<string>(reader, "Icon"),                
                Atk = GetNullableValueObject<string>(reader, "ATK"),
                Def = GetNullableValueObject<string>(reader, "DEF"),
                CardText = GetNullableValueObject<string>(reader, "CardText"),
                CardRulings = GetNullableValueObject<string>(reader, "CardRulings"),
                YcsRulings = GetNullableValueObject<string>(reader, "YcsRulings"),
                CanBeUsed = GetNullableValueType<bool>(reader, "CanBeUsed"),
                Restricted = GetNullableValueType<Int64>(reader, "Restricted"),
                ImageUrl = GetNullableValueObject<string>(reader, "ImageUrl"),
                PendulumText = GetNullableValueObject<string>(reader, "PendulumText"),
                PendulumScales = GetNullableValueObject<string>(reader, "PendulumScales")
            };

            // The card holds copies of the current row's values, so it stays valid after the
            // reader moves on.
            return card;
        }

        /// <summary>
        /// Sets the command parameters.
        /// </summary>
        /// <param name="card">The card.</param>
        /// <param name="command">The command.</param>
        private static void SetCommandParameters(Card card, SqliteCommand command)
        {
            // Adds one parameter for each of the 19 card columns. The INSERT, the UPDATE and
            // Shared.GetCardIdSql all take their @ names from this single list.
            command.Parameters.Add(new SqliteParameter("@Id", card.Id));
            command.Parameters.Add(new SqliteParameter("@KonamiId", card.KonamiId));
            command.Parameters.Add(new SqliteParameter("@CardNumber", card.CardNumber));
            command.Parameters.Add(new SqliteParameter("@SortName", card.SortName));
            command.Parameters.Add(new SqliteParameter("@CardName", card.CardName));
            command.Parameters.Add(new SqliteParameter("@CardType", card.CardType));
            command.Parameters.Add(new SqliteParameter("@Attribute", card.Attribute));
            command.Parameters.Add(new SqliteParameter("@Level", card.Level));
            command.Parameters.Add(new SqliteParameter("@Icon", card.Icon));            
            command.Parameters.Add(new SqliteParameter("@ATK", card.Atk));
            command.Parameters.Add(new SqliteParameter("@DEF", card.Def));
            command.Parameters.Add(new SqliteParameter("@CardText", card.CardText));
            command.Parameters.Add(new SqliteParameter("@CardRulings", card.CardRulings));
            command.Parameters.Add(new SqliteParameter("@YcsRulings", card.YcsRulings));
            command.Parameters.Add(new SqliteParameter("@CanBeUsed", card.CanBeUsed));
            command.Parameters.Add(new SqliteParameter("@Restricted", card.Restricted));
            command.Parameters.Add(new SqliteParameter("@ImageUrl", card.ImageUrl));
            command.Parameters.Add(new SqliteParameter("@PendulumText", card.PendulumText));
            command.Parameters.Add(new SqliteParameter("@PendulumScales", card.PendulumScales));
        }

        /// <summary>
        /// Gets the nullable value.
        /// </summary>
        /// <typeparam name="T">Column Type</typeparam>
        /// <param name="reader">The reader.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The value in the database or null</returns>
        /// <exception cref="System.Exception">Column is incorrect type. Column Name: {0}. Expected Type: {1}. Actual Type: {2}</exception>
        private static T? GetNullableValueType<T>(SqliteDataReader reader, string columnName) where T : struct 
        {
            // The 'is T' test matches the exact boxed type only. For example, a column that yields
            // Int32 for T = Int64 fails here and throws instead of widening.
            if (reader[columnName] is DBNull)
            {
                return null;
            }

            if (reader[columnName] is T)
            {
                // reader[columnName] is looked up again on every use, and each lookup reads the
                // same current row.
                return (T)reader[columnName];
            }

            throw new Exception(string.Format("Column is incorrect type. Column Name: {0}. Expected Type: {1}. Actual Type: {2}", columnName, typeof(T), reader[columnName].GetType()));
        }

        /// <summary>
        /// Gets the value from the database.
        /// </summary>
        /// <typeparam name="T">Column Type</typeparam>
        /// <param name="reader">The reader.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The value in the database</returns>
        /// <exception cref="System.Exception">Database Value was NULL. Column Name: {0}.</exception>
        /// <exception cref="System.Exception">Column is incorrect type. Column Name: {0}. Expected Type: {1}. Actual Type: {2}</exception>
        private static T GetValue<T>(SqliteDataReader reader, string columnName) where T : struct
        {
            // Used for required columns: NULL throws instead of returning a default value, so one
            // bad row stops the whole read.
            if (reader[columnName] is DBNull)
            {
                throw new Exception(string.Format("Database Value was NULL. Column Name: {0}.", columnName));
            }

            if (reader[columnName] is T)
            {
                return (T)reader[columnName];
            }

            // The message names the column, the expected type and the actual type to help find a
            // schema mismatch.
            throw new Exception(string.Format("Column is incorrect type. Column Name: {0}. Expected Type: {1}. Actual Type: {2}", columnName, typeof(T), reader[columnName].GetType()));
        }

        //---------------------------------------------------------------------
        // Nullable object
        //---------------------------------------------
        //---------------------------------------------------------------------

        /// <summary>
        /// Gets values that are nullable in the database.  
        /// In the database, DBNull is considered NULL.
        /// </summary>
        /// <typeparam name="T">Column Type</typeparam>
        /// <param name="reader">The reader.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>The value in the database or null</returns>
        /// <exception cref="System.Exception">Column is incorrect type. Column Name: {0}. Expected Type: {1}. Actual Type: {2}</exception>
        private static T GetNullableValueObject<T>(SqliteDataReader reader, string columnName) where T : class
        {
            // default(T) for a reference type is null, so a NULL column comes back as a null
            // string.
            if (reader[columnName] is DBNull)
            {
                return default(T);
            }

            // Only an object that is a T passes. A number stored where a string is expected throws
            // rather than being converted.
            if (reader[columnName] is T)
            {
                return (T)reader[columnName];
            }

            throw new Exception(string.Format("Column is incorrect type. Column Name: {0}. Expected Type: {1}. Actual Type: {2}", columnName, typeof(T), reader[columnName].GetType()));
        }

        #region ICreateDatabase Members
        /// <summary>
        /// Runs SQL supplied by the caller. Its result set must include the columns _id, with no
        /// NULLs, and SortName, or the helpers throw.
        /// </summary>
        public List<SearchCard> SearchCards(string sql, string searchText)
        {
            var result = new List<SearchCard>();

            lock (this.mDatabaseLock)
            {
                using (var conn = new SqliteConnection(AndroidShared.DatabaseConnectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // The caller's SQL takes the search text as its parameter @SearchText.
                        cmd.CommandText = sql;
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.Add(new SqliteParameter("@SearchText", searchText));
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row gives a SearchCard holding only the id and sort name,
                                // in the order the caller's SQL returns them.
                                result.Add(new SearchCard
                                {
                                    Id = CreateDatabase.GetValue<Int64>(reader, "_id"),
                                    SortName = CreateDatabase.GetNullableValueObject<string>(reader, "SortName")
                                });
                            }

                            reader.Close();
                        }
                    }

                    conn.Close();
                }
            }

            // Returns an empty list when no row matches.
            return result;
        }
        #endregion
    }
}
