using System;
using System.IO;
using Android.StandIn;
using com.zenvolia.ygorules;
using com.zenvolia.ygorules.Droid;
using com.zenvolia.ygorules.Droid.Architecture;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RulesTests
{
    /// <summary>Boots the device stand-in on a fresh data folder, as a new install.</summary>
    static class TestDevice
    {
        public static string Boot(bool tablet = false, bool offline = false)
        {
            string data = Path.Combine(Path.GetTempPath(), "rules-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("RULES_SMTP_HOST", "127.0.0.1");
            Device.Boot(typeof(SplashActivity).Assembly, data, tablet, offline);
            Shared.Cards = null;
            return data;
        }

        /// <summary>Sets up the platform classes and the database as SplashActivity does.</summary>
        public static string BootWithDatabase()
        {
            string data = Boot();
            Shared.CreateDatabase = new CreateDatabase();
            Shared.UserPreferences = new UserPreferences();
            Shared.ConnectivityService = new ConnectivityService();
            com.zenvolia.ygorules.Data.Database.GetDatabase();
            return data;
        }

        /// <summary>Runs SQL straight on the app's card database, as a damaged or older file would hold it.</summary>
        public static void Sql(string sql)
        {
            using (var conn = new Mono.Data.Sqlite.SqliteConnection(AndroidShared.DatabaseConnectionString))
            {
                conn.Open();
                new Mono.Data.Sqlite.SqliteCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>Stores a preference before the app reads it.</summary>
        public static void Prefer(string name, bool value) => new UserPreferences().UpdateUserPreference(name, value);

        /// <summary>Waits until the condition holds on the UI thread and the app is idle again.</summary>
        public static void Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < end)
            {
                bool ok = false;
                Device.Run(() => ok = condition());
                if (ok)
                {
                    Device.WaitIdle(300);
                    return;
                }
                System.Threading.Thread.Sleep(50);
            }
            throw new TimeoutException("The app did not get there.");
        }

        public static T View<T>(int id) where T : Android.Views.View => Device.Top.FindViewById<T>(id);

        public static string Text(int id) => View<Android.Widget.TextView>(id)?.Text;

        public static bool Shown(int id) => View<Android.Views.View>(id)?.Visibility == Android.Views.ViewStates.Visible;

        public static System.Collections.Generic.List<string> Rows()
        {
            var adapter = (Android.Widget.SimpleCursorAdapter)View<Android.Widget.ListView>(Android.Resource.Id.List).Adapter;
            var rows = new System.Collections.Generic.List<string>();
            for (int i = 0; i < adapter.Count; i++) rows.Add(adapter.GetRowText(i));
            return rows;
        }

        /// <summary>Opens the card page for this card id, as a tap in the list does on a phone.</summary>
        public static void OpenCard(long id)
        {
            Do(() => Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.App.Application.Context, typeof(CardActivity)).PutExtra("id", id)));
            Until(() => Device.Top is CardActivity && Text(com.zenvolia.ygorules.Droid.Resource.Id.lblSortName) != "");
        }

        /// <summary>Does as the user does, on the UI thread, and waits for the app to settle.</summary>
        public static void Do(Action action)
        {
            Device.Run(action);
            Device.WaitIdle(300);
        }
    }
}

namespace RulesTests
{
    /// <summary>Starts the update stand-in on a free port and points the app's settings at it.</summary>
    static class TestServer
    {
        public static int FreePort()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>A listener of the test's own on a free port, with the setting pointed at its path.</summary>
        public static System.Net.HttpListener Listen(string setting, string path)
        {
            int port = FreePort();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Environment.SetEnvironmentVariable(setting, "http://127.0.0.1:" + port + path);
            return listener;
        }

        public static UpdateServer.Server Start(string dataFile = null)
        {
            int port = FreePort();
            var server = new UpdateServer.Server(port, dataFile ?? UpdateServer.Server.DefaultDataFile);
            Environment.SetEnvironmentVariable("RULES_UPDATES_URL", "http://127.0.0.1:" + port + "/UpdatesV2/Update.ashx");
            Environment.SetEnvironmentVariable("RULES_IMAGES_URL", "http://127.0.0.1:" + port + "/app/");
            return server;
        }
    }
}
