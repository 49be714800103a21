/*
 * Drives the card image, card page, settings, update and error screens on a test device. Each test
 * here boots it with its database first, sets only the preferences it relies on, then works
 * through views and waits with Until for the screen, dialog or file state it asserts. Tests that
 * need network answers start a local test server for their duration. Image tests all find the
 * image file through ImagePath, and tests that end with a downloaded image still present delete it
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
    public class AndroidJobTests
    {
        /// <summary>
        /// Starts a screen by activity type from the application context, for screens a test
        /// reaches directly instead of by navigation.
        /// </summary>
        static void Open(Type activity) => Do(() => Application.Context.StartActivity(activity));

        /// <summary>
        /// Reads the card row, normalises its image URL with FixImageUrl and maps that to a local
        /// path, so tests check the same file the download lands in.
        /// </summary>
        static string ImagePath(long id) => ImageHandler.GetImagePath(ImageHandler.FixImageUrl(Shared.Database.GetCard(id)));

        /// <summary>
        /// Opens the card page and presses the view button. It returns only once the image screen
        /// is on top and no progress dialog is left, so the download has finished or failed when
        /// callers inspect the result.
        /// </summary>
        static void ViewImage(long id)
        {
            OpenCard(id);
            Do(() => View<Button>(Id.btnViewCard).PerformClick());
            Until(() => Device.Top is CardImageActivity && Device.Dialogs.All(d => !(d is ProgressDialog)));
        }

        [Fact]
        public void CardImageIsShownAndDeletedOnLeavingUnlessKept()
        {
            BootWithDatabase();
            // With automatic downloads off, the image is fetched only by the view button, so the
            // file's presence is tied to the image screen.
            Prefer("download_images", false);
            using (TestServer.Start())
            {
                ViewImage(1);
                var image = View<TouchImageView>(Id.imgCard).Bitmap;
                // 168 by 246 is the size of the image the test server returns for card 1, so the
                // bitmap must come from that download.
                Assert.Equal(168, image.Width);
                Assert.Equal(246, image.Height);
                Assert.False(Shown(Id.textView1));
                Assert.True(File.Exists(ImagePath(1)));
                // Without keep_images, going back from the image screen removes the downloaded
                // file.
                Do(Device.Back);
                Assert.False(File.Exists(ImagePath(1)));

                // With keep_images on, the same round trip must leave the file behind, so the test
                // deletes it itself before the next test runs.
                Prefer("keep_images", true);
                ViewImage(1);
                Do(Device.Back);
                Assert.True(File.Exists(ImagePath(1)));
                File.Delete(ImagePath(1));
            }
        }

        [Fact]
        public void MissingImageShowsTheInvalidUrlMessage()
        {
            BootWithDatabase();
            Prefer("download_images", false);
            using (TestServer.Start())
            {
                // Card 5 has no image on the test server, so the download fails and one dialog
                // reports the file name the app asked for.
                ViewImage(5);
                var dialog = Device.Dialogs.Single();
                Assert.StartsWith("The Image URL for card is invalid.", dialog.Message);
                Assert.EndsWith("Image URL: Pendulum Sage of Dawn PSD-005.jpg", dialog.Message);
            }
        }

        [Fact]
        public void LeavingTheImageScreenBeforeTheImageArrivesKeepsTheAppRunning()
        {
            BootWithDatabase();
            Prefer("download_images", false);
            // An image host that answers only once the user has left the image screen.
            var host = TestServer.Listen("RULES_IMAGES_URL", "/app/");
            // Set only after the user has gone back, so the host's reply cannot reach the app
            // while the image screen is still open.
            var left = new ManualResetEventSlim();
            var answered = System.Threading.Tasks.Task.Run(() =>
            {
                // Blocks until the app requests the image, then holds the reply until the user has
                // left.
                var context = host.GetContext();
                left.Wait();
                // The body is the card 1 image from the update server's images folder, found
                // beside its default data file.
                byte[] image = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(UpdateServer.Server.DefaultDataFile), "images", "Azure Lantern Drake GLM-014.jpg"));
                context.Response.OutputStream.Write(image, 0, image.Length);
                context.Response.Close();
            });
            // Removes any earlier copy, so the later wait for the file can only succeed from this
            // late download.
            File.Delete(ImagePath(1));
            OpenCard(1);
            Do(() => View<Button>(Id.btnViewCard).PerformClick());
            Until(() => Device.Top is CardImageActivity);
            // The order is back first, then release the host, then wait for the reply to be
            // written. This makes the download finish after the screen has closed.
            Do(Device.Back);
            left.Set();
            answered.Wait();
            // Waits for the late image to be saved, then allows half a second for follow-up work
            // before checking there was no crash and the card page is still on top.
            Until(() => File.Exists(ImagePath(1)));
            Thread.Sleep(500);
            Assert.Null(Device.Crash);
            Assert.IsType<CardActivity>(Device.Top);
            File.Delete(ImagePath(1));
            host.Close();
        }

        [Fact]
        public void ACardThatCannotBeReadShowsTheError()
        {
            BootWithDatabase();
            Prefer("download_images", false);
            // Renaming the Card table makes card queries fail, so opening a card page must show an
            // Error dialog with SQLite's no such table message.
            Sql("ALTER TABLE Card RENAME TO OldCard");
            Do(() => Application.Context.StartActivity(new Intent(Application.Context, typeof(CardActivity)).PutExtra("id", 1L)));
            Until(() => Device.Dialogs.Count == 1);
            Assert.Equal("Error", Device.Dialogs[0].Title);
            Assert.Contains("no such table: Card", Device.Dialogs[0].Message);
        }

        [Fact]
        public void DownloadImagesFetchesTheImageWhenTheCardPageOpens()
        {
            BootWithDatabase();
            using (TestServer.Start())
            {
                // download_images is left unset here; an unset bool preference reads as true, so
                // opening the page alone must fetch the image.
                File.Delete(ImagePath(1));
                OpenCard(1);
                Until(() => File.Exists(ImagePath(1)));
                File.Delete(ImagePath(1));
            }
        }

        [Fact]
        public void SettingsShowAndStoreThePreferences()
        {
            BootWithDatabase();
            Prefer("keep_images", true);
            Open(typeof(SettingsActivity));
            Assert.True(View<CheckBox>(Id.chkKeepImages).Checked);
            Assert.False(View<CheckBox>(Id.chkWorldsMode).Checked);
            // Checkbox changes reach Shared at once, before the screen is left.
            Do(() => View<CheckBox>(Id.chkWorldsMode).Checked = true);
            Do(() => View<CheckBox>(Id.chkKeepImages).Checked = false);
            Do(() => View<EditText>(Id.txtUsername).Text = "judge");
            Do(() => View<EditText>(Id.txtPassword).Text = "secret");
            Assert.True(Shared.WorldsMode);
            Assert.False(Shared.KeepImages);
            // A freshly opened settings screen must show the stored text fields and checkbox
            // again.
            Do(Device.Back);
            Open(typeof(SettingsActivity));
            Assert.Equal("judge", Text(Id.txtUsername));
            Assert.Equal("secret", Text(Id.txtPassword));
            Assert.True(View<CheckBox>(Id.chkWorldsMode).Checked);

            // Left for a moment and resumed, the screen still stores what is changed.
            Open(typeof(AboutActivity));
            Do(Device.Back);
            Do(() => View<CheckBox>(Id.chkWorldsMode).Checked = false);
            Assert.False(Shared.WorldsMode);
        }

        [Fact]
        public void GetUpdatesWithoutANetworkSaysSo()
        {
            BootWithDatabase();
            // Offline, the update button reports the missing network in a single dialog, so no
            // test server is needed.
            Device.Offline = true;
            Open(typeof(SettingsActivity));
            Do(() => View<Button>(Id.btnGetUpdates).PerformClick());
            Assert.Equal("No network connection detected", Device.Dialogs.Single().Message);
        }

        [Fact]
        public void GetUpdatesShowsEachProgressMessage()
        {
            BootWithDatabase();
            using (TestServer.Start())
            {
                Open(typeof(SettingsActivity));
                var shown = new List<string>();
                // Each text the status label takes is recorded in order, because later messages
                // replace earlier ones on screen.
                Do(() => View<TextView>(Id.lblStatus).TextChanged += (s, e) => shown.Add(e.Text));
                Do(() => View<Button>(Id.btnGetUpdates).PerformClick());
                // Update complete. is the last message. The first must be the availability check,
                // and the add and remove messages come from the updates the test server lists.
                Until(() => shown.LastOrDefault() == "Update complete.");
                Assert.Equal("Checking web service availability.", shown[0]);
                Assert.Contains("Adding card Gilded Harbor Golem", shown);
                Assert.Contains("Removing card Shattered Oath", shown);
            }
        }

        [Fact]
        public void AboutFromTheMenuShowsTitleAndVersion()
        {
            BootWithDatabase();
            Open(typeof(MainActivity));
            // Choosing about in the menu must leave AboutActivity on top.
            Do(() => Device.Top.SelectMenuItem(Id.about));
            Assert.IsType<AboutActivity>(Device.Top);
            Assert.Equal("About " + Shared.AppTitle, Text(Id.AboutLabel));
            Assert.Equal("2.1", Text(Id.VersionLabel));
        }

        [Fact]
        public void ShowErrorFromAWorkerThreadShowsTheMessageOnTheUiThread()
        {
            BootWithDatabase();
            Open(typeof(MainActivity));
            // ShowError is called from a plain thread and joined, so the dialog may appear only
            // later on the UI thread; Until waits for it.
            var worker = new Thread(() => AndroidShared.ShowError(new Exception("Something failed"), Device.Top));
            worker.Start();
            worker.Join();
            Until(() => Device.Dialogs.Count == 1);
            Assert.Equal("Error", Device.Dialogs[0].Title);
            Assert.Equal("Something failed", Device.Dialogs[0].Message);
            // The first dialog must close before the second case, so Single then sees only the
            // warning.
            Device.PressOk();
            Until(() => Device.Dialogs.Count == 0);
            Do(() => AndroidShared.ShowError(new Warning("Only a warning"), Device.Top));
            Assert.Equal("Only a warning", Device.Dialogs.Single().Message);
        }

        [Fact]
        public void ErrorHtmlNestsTheInnerExceptionsTable()
        {
            BootWithDatabase();
            string html = AndroidShared.GetErrorHtml(new Exception("Outer", new InvalidOperationException("Inner")), Application.Context);
            // Splitting on <table and subtracting one counts the tables; 2 means the inner
            // exception got its own table besides the outer one.
            Assert.Equal(2, html.Split(new[] { "<table" }, StringSplitOptions.None).Length - 1);
            // The Inner Exception heading must come before the inner exception's type name.
            Assert.True(html.IndexOf("Inner Exception") < html.IndexOf("System.InvalidOperationException"));
            Assert.Contains("<td>Inner</td>", html);
            // A null exception with a null context gives an empty string instead of throwing.
            Assert.Equal("", AndroidShared.GetErrorHtml(null, null));
        }
    }
}
