// Stand-in for Android.Database, Android.Database.Sqlite and Android.Graphics on the device
// stand-in: SQLite through Mono.Data.Sqlite, and bitmaps read from real image files.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Mono.Data.Sqlite;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        int Position { get; }
        bool IsClosed { get; }
        int GetColumnIndex(string columnName);
        bool MoveToPosition(int position);
        bool MoveToNext();
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }

    /// <summary>A cursor over rows read in full.</summary>
    class RowCursor : Java.Lang.Object, ICursor
    {
        readonly string[] mColumns;
        readonly List<object[]> mRows;

        public RowCursor(string[] columns, List<object[]> rows) { mColumns = columns; mRows = rows; }

        public int Count => mRows.Count;
        public int Position { get; private set; } = -1;
        public bool IsClosed { get; private set; }
        public int GetColumnIndex(string columnName) => Array.FindIndex(mColumns, c => string.Equals(c, columnName, StringComparison.OrdinalIgnoreCase));

        public bool MoveToPosition(int position)
        {
            Position = Math.Max(-1, Math.Min(position, Count));
            return Position >= 0 && Position < Count;
        }

        public bool MoveToNext() => MoveToPosition(Position + 1);
        public string GetString(int columnIndex) => mRows[Position][columnIndex] is DBNull ? null : Convert.ToString(mRows[Position][columnIndex]);
        public long GetLong(int columnIndex) => mRows[Position][columnIndex] is DBNull ? 0 : Convert.ToInt64(mRows[Position][columnIndex]);
        /// <summary>
        /// This only sets the flag, so rows can still be read after closing, whereas Android throws
        /// when a closed cursor is read.
        /// </summary>
        public void Close() => IsClosed = true;
    }
}

namespace Android.Database.Sqlite
{
    public class SQLiteDatabase : Java.Lang.Object
    {
        public interface ICursorFactory
        {
        }

        internal SQLiteDatabase(string path) { Path = path; }

        public string Path { get; }

        SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + Path + ";Version=3;");
            connection.Open();
            return connection;
        }

        internal long UserVersion
        {
            get { using (var c = Open()) using (var cmd = new SqliteCommand("PRAGMA user_version", c)) return (long)cmd.ExecuteScalar(); }
            set { using (var c = Open()) using (var cmd = new SqliteCommand("PRAGMA user_version = " + value, c)) cmd.ExecuteNonQuery(); }
        }

        /// <summary>Runs the query with each "?" bound to the next argument.</summary>
        public ICursor RawQuery(string sql, string[] selectionArgs)
        {
            using (var connection = Open())
            using (var command = new SqliteCommand(sql, connection))
            {
                foreach (var arg in selectionArgs ?? new string[0])
                    command.Parameters.Add(new SqliteParameter { Value = arg });
                using (var reader = command.ExecuteReader())
                {
                    var columns = new string[reader.FieldCount];
                    for (int i = 0; i < columns.Length; i++) columns[i] = reader.GetName(i);
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[columns.Length];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return new RowCursor(columns, rows);
                }
            }
        }
    }

    /// <summary>Opens the named database in the data folder and keeps PRAGMA user_version.</summary>
    public abstract class SQLiteOpenHelper : Java.Lang.Object
    {
        readonly Context mContext;
        readonly string mName;
        readonly int mVersion;
        SQLiteDatabase mDatabase;

        protected SQLiteOpenHelper(Context context, string name, SQLiteDatabase.ICursorFactory factory, int version)
        {
            mContext = context;
            mName = name;
            mVersion = version;
        }

        public SQLiteDatabase ReadableDatabase => GetDatabase();
        public SQLiteDatabase WritableDatabase => GetDatabase();

        /// <summary>Drops the open database; the next read opens the file again.</summary>
        public void Close() => mDatabase = null;

        public abstract void OnCreate(SQLiteDatabase db);
        public abstract void OnUpgrade(SQLiteDatabase db, int oldVersion, int newVersion);

        SQLiteDatabase GetDatabase()
        {
            if (mDatabase != null) return mDatabase;
            string path = mContext.GetDatabasePath(mName).AbsolutePath;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            var db = new SQLiteDatabase(path);
            long version = db.UserVersion;
            // A file version above mVersion is simply lowered here, whereas Android calls
            // onDowngrade, which throws by default. Nor are these steps wrapped in a transaction
            // as they are on Android.
            if (version != mVersion)
            {
                if (version == 0) OnCreate(db);
                else if (version < mVersion) OnUpgrade(db, (int)version, mVersion);
                db.UserVersion = mVersion;
            }
            return mDatabase = db;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b) : this() { R = (byte)r; G = (byte)g; B = (byte)b; A = 255; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
        public override string ToString() => string.Format("#{0:X2}{1:X2}{2:X2}", R, G, B);
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, byte[] pixels) { Width = width; Height = height; Pixels = pixels; }
        public int Width { get; }
        public int Height { get; }
        internal byte[] Pixels { get; private set; }
        public bool IsRecycled { get; private set; }
        public void Recycle() { IsRecycled = true; Pixels = null; }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Reads a PNG or JPEG file: its size, and its data unless only the bounds are asked.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName)) return null;
            byte[] data = File.ReadAllBytes(pathName);
            if (!TryReadSize(data, out int width, out int height)) return null;
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds) return null;
            }
            // Any sample size is used as given, whereas Android rounds it down to a power of two:
            // width 300 with InSampleSize 3 gives 100 here and 150 on Android.
            int sample = opts == null ? 1 : Math.Max(1, opts.InSampleSize);
            return new Bitmap(Math.Max(1, width / sample), Math.Max(1, height / sample), data);
        }

        static bool TryReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    byte marker = d[i + 1];
                    int length = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }
}
