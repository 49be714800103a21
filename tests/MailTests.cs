/*
 * Checks the HTML error reports the app mails when AndroidShared.ShowError runs or an exception
 * escapes the UI thread. A class fixture starts one Python mail server process for the whole
 * class, and the server writes each message it receives as an .eml file into the fixture's
 * temporary folder. Each test's constructor boots the device with a database, points
 * RULES_SMTP_HOST at localhost, empties that folder and starts MainActivity. Tests then load the
 * messages with MimeKit and check rows of the report's HTML table.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Android.StandIn;
using com.zenvolia.ygorules.Droid;
using com.zenvolia.ygorules.Droid.Architecture;
using MimeKit;
using Xunit;
using static RulesTests.TestDevice;

namespace RulesTests
{
    /// <summary>Runs the mail stand-in on port 465 (the port the app's code names) for the mail tests.</summary>
    public sealed class MailServerFixture : IDisposable
    {
        readonly Process mServer;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "rules-tests", "mail-" + Guid.NewGuid().ToString("N"));

        public MailServerFixture()
        {
            // Starting at the folder of the test assembly, the loop climbs parent folders until
            // one holds stubs/MailServer/mailserver.py.
            string dir = Path.GetDirectoryName(new Uri(typeof(MailServerFixture).Assembly.CodeBase).LocalPath);
            while (!File.Exists(Path.Combine(dir, "stubs", "MailServer", "mailserver.py"))) dir = Path.GetDirectoryName(dir);
            mServer = Process.Start(new ProcessStartInfo("/usr/bin/python3", "\"" + Path.Combine(dir, "stubs", "MailServer", "mailserver.py") + "\" --dir \"" + Folder + "\"") { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", 465)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("The mail stand-in did not start.");
        }

        /// <summary>The messages received, once at least this many have arrived (reports are sent off the UI thread).</summary>
        public MimeMessage[] Messages(int atLeast = 0)
        {
            // Waits up to 300 × 100 ms = 30 seconds for at least atLeast .eml files, then loads
            // every file sorted by name. With atLeast 0 it returns at once, and if too few arrive
            // it returns whatever is there.
            for (int i = 0; i < 300 && Directory.GetFiles(Folder, "*.eml").Length < atLeast; i++) Thread.Sleep(100);
            return Directory.GetFiles(Folder, "*.eml").OrderBy(f => f).Select(f => MimeMessage.Load(f)).ToArray();
        }

        /// <summary>
        /// Kills the server process once the class's tests are done.
        /// </summary>
        public void Dispose() => mServer.Kill();
    }

    public class MailTests : IClassFixture<MailServerFixture>
    {
        readonly MailServerFixture mMail;

        public MailTests(MailServerFixture mail)
        {
            mMail = mail;
            BootWithDatabase();
            Environment.SetEnvironmentVariable("RULES_SMTP_HOST", "localhost");
            // Emptying the folder keeps reports from earlier tests out of the Single and Empty
            // checks.
            foreach (var file in Directory.GetFiles(mail.Folder)) File.Delete(file);
            Do(() => Android.App.Application.Context.StartActivity(typeof(MainActivity)));
        }

        [Fact]
        public void ShownErrorArrivesAsOneReport()
        {
            Do(() => AndroidShared.ShowError(new InvalidOperationException("Report me"), Device.Top));
            var html = mMail.Messages(1).Single().HtmlBody;
            // Each report row pairs an FL-classed label cell with a value cell, including the
            // Partial Search setting. With no inner exception, no inner section appears.
            Assert.Contains("<td class=\"FL\">Message</td><td>Report me</td>", html);
            Assert.Contains("<td class=\"FL\">Error Type</td><td>System.InvalidOperationException</td>", html);
            Assert.Contains("<td class=\"FL\">Partial Search</td><td>False</td>", html);
            Assert.DoesNotContain("Inner Exception", html);
        }

        [Fact]
        public void AWarningIsShownButNotMailed()
        {
            Do(() => AndroidShared.ShowError(new Warning("Try again later"), Device.Top));
            Assert.Equal("Try again later", Device.Dialogs.Single().Message);
            // The half-second wait gives a report sent off the UI thread time to arrive before the
            // folder is checked as empty.
            Thread.Sleep(500);
            Assert.Empty(mMail.Messages());
        }

        [Fact]
        public void TheInnerExceptionsTableIsNestedInTheReport()
        {
            Do(() => AndroidShared.ShowError(new Exception("Outer", new TimeoutException("Inner cause")), Device.Top));
            var html = mMail.Messages(1).Single().HtmlBody;
            int inner = html.IndexOf("Inner Exception");
            Assert.True(inner > 0);
            // The nested table must open after the "Inner Exception" label and before the inner
            // message cell. The body then closes the nested table and its cell before the outer
            // table.
            Assert.True(html.IndexOf("<table", inner) < html.IndexOf("<td>Inner cause</td>"));
            Assert.EndsWith("</table></td></tr></table></body></html>", html);
        }

        [Fact]
        public void ASilentMailServerDoesNotHoldTheUiThread()
        {
            // A mail server that takes the connection and never answers.
            var silent = new TcpListener(System.Net.IPAddress.Parse("127.0.0.2"), 465);
            silent.Start();
            Environment.SetEnvironmentVariable("RULES_SMTP_HOST", "127.0.0.2");
            try
            {
                Device.Post(() => AndroidShared.ShowError(new Exception("Slow report"), Device.Top));
                // Post queues ShowError without waiting. An empty Device.Run finishing within 5
                // seconds shows the UI thread is free while the report waits on the silent server,
                // and the dialog is already shown.
                Assert.True(System.Threading.Tasks.Task.Run(() => Device.Run(() => { })).Wait(5000));
                Assert.Equal("Slow report", Device.Dialogs.Single().Message);
            }
            finally
            {
                // Stopping in finally frees the port even when an assert fails.
                silent.Stop();
            }
        }

        [Fact]
        public void AnEscapedExceptionReachesTheUnhandledExceptionHandler()
        {
            // The posted action throws on the UI thread. After WaitIdle the device counts as
            // finished, and a report holding the message is still mailed.
            Device.Post(() => throw new InvalidOperationException("escaped"));
            Device.WaitIdle(300);
            Assert.True(Device.Finished);
            Assert.Contains("<td>escaped</td>", mMail.Messages(1).Single().HtmlBody);
        }
    }
}
