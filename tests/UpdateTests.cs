/*
 * Exercises the update path: Database.UpdateDatabase, DatabaseInfo.CheckActivation,
 * CardList.Update and ImageHandler downloads. Each test boots a fresh database. It then points
 * RULES_UPDATES_URL and RULES_IMAGES_URL at the local update server or at a listener of its own.
 * Results are checked through the card rows, the stored DatabaseInfo and the progress messages
 * raised along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using com.zenvolia.ygorules;
using com.zenvolia.ygorules.Data;
using com.zenvolia.ygorules.Droid.Architecture;
using Xunit;

namespace RulesTests
{
    public class UpdateTests
    {
        static List<string> WatchDatabaseProgress()
        {
            var messages = new List<string>();
            // The lock keeps adds from overlapping if progress is raised from more than one
            // thread; each test reads the last message.
            Database.OnDownloadUpdatesProgress += (s, e) => { lock (messages) messages.Add(e.Status); };
            return messages;
        }

        [Fact]
        public async Task UpdateDatabaseActivatesAndAppliesTheFeed()
        {
            TestDevice.BootWithDatabase();
            using (TestServer.Start())
            {
                var messages = WatchDatabaseProgress();
                // The first run activates and applies the feed. It adds card 7 with "(default)" as
                // ImageUrl, rewrites fields of card 2, deletes card 4 and stores update 3 as the
                // latest applied.
                await Database.UpdateDatabase("", "");

                var added = Shared.Database.GetCard(7);
                Assert.Equal("Gilded Harbor Golem", added.CardName);
                Assert.Equal("(default)", added.ImageUrl);
                var changed = Shared.Database.GetCard(2);
                Assert.Equal("When this card is summoned: draw two cards.", changed.CardText);
                Assert.Equal(2L, changed.Restricted);
                Assert.Equal("Ember Fox Familiar", changed.SortName);
                Assert.Equal("1200", changed.Atk);
                Assert.Null(Shared.Database.GetCard(4));
                var stored = new CreateDatabase().GetDatabaseInfo();
                Assert.Equal(3, stored.LatestUpdateRecordApplied);
                Assert.True(stored.IsActivated());
                Assert.Equal("Update complete.", messages[messages.Count - 1]);

                // A second run finds nothing newer than 3 and reports that no updates are
                // available.
                await Database.UpdateDatabase("", "");
                Assert.Equal("No updates available at this time.", messages[messages.Count - 1]);
            }
        }

        [Fact]
        public async Task UpdateDatabaseSendsTheSignInAsTyped()
        {
            TestDevice.BootWithDatabase();
            // A service that records what the update request carries.
            var service = TestServer.Listen("RULES_UPDATES_URL", "/UpdatesV2/Update.ashx");
            var served = Task.Run(() =>
            {
                while (true)
                {
                    var context = service.GetContext();
                    var query = context.Request.QueryString;
                    // The answer is chosen by the t query value: "v" answers activation, "e"
                    // reports latest update 1, and anything else gets an empty update list. The
                    // loop returns the query of the first "u" request.
                    string answer = query["t"] == "v" ? "{\"success\":\"success\",\"Activate\":true}"
                        : query["t"] == "e" ? "{\"success\":\"success\",\"latestUpdate\":1}"
                        : "{\"success\":\"success\",\"Updates\":{\"LatestUpdate\":1,\"Updates\":[]}}";
                    byte[] body = System.Text.Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    if (query["t"] == "u") return query;
                }
            });
            // The &, + and = in the sign-in must arrive unchanged in yu and yp, so the request has
            // to encode them.
            await Database.UpdateDatabase("Tom & Jerry", "a+b=c");
            var sent = await served;
            service.Close();
            Assert.Equal("Tom & Jerry", sent["yu"]);
            Assert.Equal("a+b=c", sent["yp"]);
        }

        [Fact]
        public async Task ServiceThatDoesNotActivateLeavesTheCardsAlone()
        {
            TestDevice.BootWithDatabase();
            string data = Path.Combine(Path.GetTempPath(), "rules-tests", Guid.NewGuid().ToString("N") + ".json");
            // A copy of the default feed with Activate set to false makes the update stop with
            // "Web Service Unavailable." and leave the cards alone. CheckActivation then leaves
            // IsActivated false.
            File.WriteAllText(data, File.ReadAllText(UpdateServer.Server.DefaultDataFile).Replace("\"Activate\": true", "\"Activate\": false"));
            using (TestServer.Start(data))
            {
                var messages = WatchDatabaseProgress();
                await Database.UpdateDatabase("", "");
                Assert.Equal("Web Service Unavailable.", messages[messages.Count - 1]);
                Assert.NotNull(Shared.Database.GetCard(4));
                Assert.Null(Shared.Database.GetCard(7));

                var info = new DatabaseInfo();
                await info.CheckActivation();
                Assert.False(info.IsActivated());
            }
        }

        [Fact]
        public async Task CheckActivationSetsActivatedFromTheAnswer()
        {
            TestDevice.BootWithDatabase();
            using (TestServer.Start())
            {
                var info = new DatabaseInfo();
                await info.CheckActivation();
                Assert.True(info.IsActivated());
            }
        }

        [Fact]
        public async Task CardListUpdateAppliesTheFeedWithProgress()
        {
            TestDevice.BootWithDatabase();
            // CardList is set up only after FormsPlatform.Init runs.
            FormsHost.FormsPlatform.Init(false);
            using (TestServer.Start())
            {
                var list = new CardList();
                var messages = new List<string>();
                bool called = false;
                list.ProgressUpdate += (s, e) => messages.Add(e.ProgressUpdate);
                // Rethrowing in OnError makes any reported error fail the test.
                list.OnError += (s, e) => throw e.Error;
                await list.Update(false, "", "", () => called = true);
                Assert.True(called);
                Assert.Contains("Applying update 3 of 3", messages);
                Assert.Equal("All updates applied", messages[messages.Count - 1]);
                Assert.Equal("Gilded Harbor Golem", Shared.Database.GetCard(7).CardName);
                Assert.Null(Shared.Database.GetCard(4));
            }
        }

        [Fact]
        public async Task CardListUpdateReportsAFailedRequestThroughOnError()
        {
            TestDevice.BootWithDatabase();
            FormsHost.FormsPlatform.Init(false);
            // No one listens on this free port, so the request fails. The failure must come
            // through OnError rather than escape from Update.
            Environment.SetEnvironmentVariable("RULES_UPDATES_URL", "http://127.0.0.1:" + TestServer.FreePort() + "/UpdatesV2/Update.ashx");
            var list = new CardList();
            Exception reported = null;
            list.OnError += (s, e) => reported = e.Error;
            await list.Update(false, "", "", () => { });
            Assert.NotNull(reported);
        }

        [Fact]
        public void DownloadImageSavesTheFileNamedByTheAddress()
        {
            TestDevice.BootWithDatabase();
            using (TestServer.Start())
            {
                var drake = Shared.Database.GetCard(1);
                // FixImageUrl joins the images base URL, the card name, a space, the last set and
                // ".jpg". The local file is deleted first so that its existence proves the
                // download.
                Assert.Equal(Environment.GetEnvironmentVariable("RULES_IMAGES_URL") + "Azure Lantern Drake GLM-014.jpg", ImageHandler.FixImageUrl(drake));
                string path = ImageHandler.GetImagePath(ImageHandler.FixImageUrl(drake));
                File.Delete(path);
                ImageHandler.DownloadImage(drake);
                Assert.True(File.Exists(path));
                File.Delete(path);

                var missing = Shared.Database.GetCard(5);
                // The server has no image for card 5, so the download throws a WebException whose
                // message carries the 404 status.
                var error = Assert.Throws<WebException>(() => ImageHandler.DownloadImage(missing));
                Assert.Contains("404", error.Message);
            }
        }
    }
}
