using System;
using System.IO;

using Android.Content;
using Android.Database;
using Android.Database.Sqlite;

namespace com.zenvolia.ygorules.Droid.Architecture
{
    /// <summary>
    /// Database Helper: This controls how the app updates the database and where it is stored
    /// </summary>
    public class DatabaseHelper : SQLiteOpenHelper
    {
        /// <summary>
        /// Both the asset and the file under the app's database folder use this name; changing it
        /// leaves the old copy behind and looks for a new asset.
        /// </summary>
        private const string cDatabaseName = "ygo20150514.mp3";
        /// <summary>
        /// Raising this number makes OnUpgrade run for an existing install, which has CopyDatabase
        /// replace the copied file.
        /// </summary>
        private const int cDatabaseVersion = 14;
        private readonly Context mContext;
        private bool mNeedsUpgrade;

        /// <summary>
        /// Gets the database path.
        /// </summary>
        /// <value>
        /// The database path.
        /// </value>
        public string DatabasePath
        {
            get
            {
                try
                {
                    // Opening the database here is what makes SQLiteOpenHelper call OnCreate or
                    // OnUpgrade.
                    return ReadableDatabase.Path;
                }
                catch (Java.Lang.RuntimeException e)
                {
                    // Matched by the text in the Java stack trace. The database is rebuilt from
                    // the asset, then it is opened again.
                    if (e.StackTrace.Contains("Can't upgrade read-only database"))
                    {
                        RecreateDatabase();
                        return ReadableDatabase.Path;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseHelper"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public DatabaseHelper(Context context) : base(context, DatabaseHelper.cDatabaseName, null, DatabaseHelper.cDatabaseVersion) 
        {
            mContext = context;
        }

        /// <summary>
        /// Handling the first time the database is loaded
        /// </summary>
        /// <param name="db">The db.</param>
        public override void OnCreate(SQLiteDatabase db)
        {
        }

        /// <summary>
        /// Setting up an upgraded database
        /// </summary>
        /// <param name="db">The db.</param>
        /// <param name="oldVersion">The old version.</param>
        /// <param name="newVersion">The new version.</param>
        public override void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion)
        {
            // Only sets a flag; the file is replaced in CopyDatabase, because replacing it while
            // Android holds it open for the upgrade is not done here.
            mNeedsUpgrade = true;
        }

        /// <summary>
        /// Copies source database file into destination file
        /// </summary>
        public void CopyDatabase()
        {
            var databasePath = mContext.GetDatabasePath(cDatabaseName).AbsolutePath;

            if (string.IsNullOrWhiteSpace(databasePath))
            {
                throw new Exception("Could not find database path.");
            }

            if (!Directory.Exists(Path.GetDirectoryName(databasePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
            }

            // Reading DatabasePath opens the existing file, which runs OnUpgrade and sets
            // mNeedsUpgrade when the file's version is older than cDatabaseVersion.
            if (File.Exists(databasePath) && DatabasePath != null && mNeedsUpgrade)
            {
                // The helper's open database still reads the old file, so it is closed first.
                Close();
                File.Delete(databasePath);
            }

            if (!File.Exists(databasePath))
            {
                var dataInput = mContext.Assets.Open(DatabaseHelper.cDatabaseName);

                // Copy Database
                var dataOutput = new FileStream(databasePath, FileMode.OpenOrCreate);
                var buffer = new byte[1024];
                int count;
                while ((count = dataInput.Read(buffer, 0, buffer.Length)) > 0)
                {
                    dataOutput.Write(buffer, 0, count);
                }
                
                dataOutput.Flush();

                // Close the streams
                dataOutput.Close();
                dataInput.Close();
            }
        }

        /// <summary>
        /// Recreates the database.
        /// </summary>
        public void RecreateDatabase()
        {
            var databasePath = mContext.GetDatabasePath(cDatabaseName).AbsolutePath;

            if (File.Exists(databasePath))
            {
                File.Delete(databasePath);
            }

            // Copy Asset (database file)
            var dataInput = mContext.Assets.Open(DatabaseHelper.cDatabaseName);

            // The file was deleted just above, so OpenOrCreate writes into an empty file.
            var dataOutput = new FileStream(databasePath, FileMode.OpenOrCreate);
            var buffer = new byte[1024];
            int count;
            while ((count = dataInput.Read(buffer, 0, buffer.Length)) > 0)
            {
                dataOutput.Write(buffer, 0, count);
            }

            dataOutput.Flush();

            // Close the streams
            dataOutput.Close();
            dataInput.Close();
        }

        /// <summary>
        /// Executes the SQL.
        /// </summary>
        public ICursor ExecSql(string sql, params string[] parameters)
        {
            return ReadableDatabase.RawQuery(sql, parameters);
        }
    }
}
