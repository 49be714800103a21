/*
 * Holds app-wide Android state and the error-reporting path. ShowError is the entry point: it
 * moves itself onto the UI thread if needed and shows an alert with the exception message. Unless
 * the exception is a Warning, it then hands the exception to EmailError on a background task.
 * EmailError wraps the HTML table from GetErrorHtml in a styled page and passes it to SendEmail,
 * which builds a MIME message and sends it over SMTP. Any failure in that mail chain is swallowed
 * by EmailError, so reporting never raises a second error.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;

using MailKit.Net.Smtp;

using MimeKit;

namespace com.zenvolia.ygorules.Droid.Architecture
{
	internal static class AndroidShared
	{
		/// <summary>
		/// ShowError reads this to reach the UI thread from a worker thread, so it must be set
		/// before an error can be raised off the main thread; AboutActivity sets it in OnCreate.
		/// </summary>
		internal static Activity CurrentActivity { get; set; }
		internal static string DatabaseConnectionString { get; set; }
		internal static DatabaseHelper DatabaseHelper { get; set; }
		internal static bool IsTablet { get; set; }

		/// <summary>
		/// Shows a dialog titled Information whose OK button only dismisses it; unlike ShowError,
		/// nothing is reported or sent.
		/// </summary>
		internal static void ShowMessage (string message, Context context)
		{
			var error = new AlertDialog.Builder (context);
			error.SetTitle ("Information");
			error.SetMessage (message);
			error.SetPositiveButton ("OK", (object sender, DialogClickEventArgs args) => {});
			error.Show ();
		}

		/// <summary>
		/// The context passed in serves twice: it hosts the dialog and it supplies the context rows
		/// of the emailed report.
		/// </summary>
		internal static void ShowError (Exception ex, Context context)
		{
			// Invoke from the main thread if not currently on it
			if (!(object.ReferenceEquals (Looper.MainLooper.Thread, Java.Lang.Thread.CurrentThread ())))
			{
				// Re-posts the same call on the UI thread and returns at once, so the dialog and
				// the email task are each created only once, on the second pass.
				CurrentActivity.RunOnUiThread (() => ShowError (ex, context));
				return;
			}
			
			var error = new AlertDialog.Builder (context);
			error.SetTitle ("Error");
			error.SetMessage (ex.Message);
			error.SetPositiveButton ("OK", (object sender, DialogClickEventArgs args) => {});
			error.Show ();
			// Exceptions of type Warning, including its subclasses, get the dialog only; every
			// other exception is also sent by email.
			if (!(ex is Warning))
			{
				// Sent on a worker thread, so the UI thread is not held while the mail server
				// answers.
				System.Threading.Tasks.Task.Run (() => EmailError (ex, context));
			}
		}
	    
		/// <summary>
		/// Runs on the background task started by ShowError. The empty catch keeps any failure
		/// while building or sending, such as having no network, from surfacing on that task.
		/// </summary>
		internal static void EmailError (Exception ex, Context context)
		{
			try
			{
				// Send error info to me (the developer)
				string messageSubject = "Error in Yu-Gi-Oh! Rules Resource - Android";
				// The style classes defined here are the ones GetErrorHtml uses: EHD for the main
				// heading, ESHD for section headings, FL for label cells, spacer for blank rows
				// and default-table for every table, including nested ones.
				string messageBody = "<html><head><title>Yu-Gi-Oh! Rules Resource Error</title>"
									+ "<style>.EHD {background-color:#FF7373; color:#F5F5F5; border: 2px solid #D60000; padding-left: 5px; } "
									+ ".ESHD { background-color:#faa; color:#F5F5F5; border: 2px solid #D60000; padding-left: 5px; } "
									+ ".FL { background-color: #c7d1d6; min-width: 150px; width: 20%; } .spacer { height: 30px; } "
									+ ".default-table { border-spacing: 2px !important; border-collapse: separate !important; width: 98% !important; margin: 0 auto !important; }"
									+ "</style>"
									+ "<body>"
									+ GetErrorHtml (ex, context)
									+ "</body></html>";
				
				// Send info in an email
				SendEmail (messageSubject, messageBody, "reports@errors.example", "developer@mail.example", true);
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Builds one two-column table of label and value rows: first the exception, then the
		/// device, display, configuration and app-setting rows. A null exception yields an empty
		/// string rather than null. An inner exception is rendered by a recursive call into a
		/// nested table, so a chain of three exceptions produces three nested tables, each
		/// repeating the device and settings rows.
		/// </summary>
		public static string GetErrorHtml (Exception ex, Context context)
		{
			var error = new StringBuilder ();
			if (ex != null)
			{
				// Main error info
				error.Append ("<table class=\"default-table\">");
				error.Append ("<tr><td colspan=\"2\" class=\"EHD\">UNEXPECTED ERROR</td></tr>");
				error.Append ("<tr><td class=\"FL\">Message</td><td>");
				// An empty or whitespace message leaves the value cell blank, so the row is always
				// present and the table keeps its shape.
				if (!(String.IsNullOrWhiteSpace (ex.Message))) { error.Append (ex.Message); }
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Stacktrace</td><td>");
				// CRLF pairs and bare LF line endings both become breaks.
				if (!(String.IsNullOrWhiteSpace (ex.StackTrace))) { error.Append (ex.StackTrace.Replace ("\r\n", "\n").Replace ("\n", "<br>")); }
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Error Type</td><td>");
				if (!(ex.GetType () == null))
				{
					if (!(String.IsNullOrWhiteSpace (ex.GetType().FullName))) { error.Append (ex.GetType().FullName); }
					
				}
				error.Append ("</td></tr>");
				
				// Context rows appear only when a context is given. GetType gives the .NET type,
				// while Class.CanonicalName gives the class name as seen on the Java side.
				if (context != null)
				{
					error.Append ("<tr><td class=\"FL\">Context Type</td><td>Android ");
					error.Append (context.GetType ());
					error.Append ("</td></tr>");
					error.Append ("<tr><td class=\"FL\">Class Canonical Name</td><td>");
					error.Append (context.Class.CanonicalName);
					error.Append ("</td></tr>");	
				}
				
				// Technical Info
				error.Append ("<tr><td colspan=\"2\" class=\"spacer\"></td></tr>");
				// The device section runs in a fixed order: OS release, each Build field, display
				// metrics, configuration values, then the app settings.
				error.Append ("<tr><td class=\"ESHD\" colspan=\"2\">Device Information</td></tr>");
				error.Append ("<tr><td class=\"FL\">Device OS</td><td>Android ");
				error.Append (Build.VERSION.Release);
				error.Append ("</td></tr>");
				
				// Build fields
				error.Append ("<tr><td class=\"FL\">Build.Board</td><td>");
				error.Append (Build.Board);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Bootloader</td><td>");
				error.Append (Build.Bootloader);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Brand</td><td>");
				error.Append (Build.Brand);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.CpuAbi</td><td>");
				error.Append (Build.CpuAbi);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.CpuAbi2</td><td>");
				error.Append (Build.CpuAbi2);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Device</td><td>");
				error.Append (Build.Device);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Display</td><td>");
				error.Append (Build.Display);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Fingerprint</td><td>");
				error.Append (Build.Fingerprint);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Hardware</td><td>");
				error.Append (Build.Hardware);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Host</td><td>");
				error.Append (Build.Host);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Id</td><td>");
				error.Append (Build.Id);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Manufacturer</td><td>");
				error.Append (Build.Manufacturer);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Model</td><td>");
				error.Append (Build.Model);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Product</td><td>");
				error.Append (Build.Product);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Radio</td><td>");
				error.Append (Build.Radio);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.RadioVersion</td><td>");
				error.Append (Build.RadioVersion);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Serial</td><td>");
				error.Append (Build.Serial);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Tags</td><td>");
				error.Append (Build.Tags);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Time</td><td>");
				error.Append (Build.Time);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.Type</td><td>");
				error.Append (Build.Type);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Build.User</td><td>");
				error.Append (Build.User);
				error.Append ("</td></tr>");
				
				// Display Metrics
				error.Append ("<tr><td class=\"FL\">Screen Width (Pixels)</td><td>");
				// These come from the system resources, not from the passed context, so they
				// describe the whole display.
				error.Append (Resources.System.DisplayMetrics.WidthPixels);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Screen Height (Pixels)</td><td>");
				error.Append (Resources.System.DisplayMetrics.HeightPixels);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Screen Width (DP)</td><td>");
				// Dividing by Density converts pixels into density-independent units as a float;
				// for example, 1080 pixels at density 2.625 gives about 411.43 dp.
				error.Append (Resources.System.DisplayMetrics.WidthPixels / Resources.System.DisplayMetrics.Density);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Screen Height (DP)</td><td>");
				error.Append (Resources.System.DisplayMetrics.HeightPixels / Resources.System.DisplayMetrics.Density);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Display Density</td><td>");
				error.Append (Resources.System.DisplayMetrics.Density);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Screen X DPI</td><td>");
				error.Append (Resources.System.DisplayMetrics.Xdpi);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Screen Y DPI</td><td>");
				error.Append (Resources.System.DisplayMetrics.Ydpi);
				error.Append ("</td></tr>");
				
				// Configuration
				error.Append ("<tr><td class=\"FL\">Keyboard Type</td><td>");
				// Configuration values are appended as objects, so each one shows as its ToString
				// text, a name or a number.
				error.Append (Resources.System.Configuration.Keyboard);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Keyboard Hidden</td><td>");
				error.Append (Resources.System.Configuration.KeyboardHidden);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Layout Direction</td><td>");
				error.Append (Resources.System.Configuration.LayoutDirection);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Locale</td><td>");
				error.Append (Resources.System.Configuration.Locale);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Mobile Country Code</td><td>");
				error.Append (Resources.System.Configuration.Mcc);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Mobile Network Code</td><td>");
				error.Append (Resources.System.Configuration.Mnc);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Navigation</td><td>");
				error.Append (Resources.System.Configuration.Navigation);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Navigation Hidden</td><td>");
				error.Append (Resources.System.Configuration.NavigationHidden);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Orientation</td><td>");
				error.Append (Resources.System.Configuration.Orientation);
				error.Append ("</td></tr>");
				// These dp values are read from the configuration, separately from the computed
				// pair above, and the two need not match.
				error.Append ("<tr><td class=\"FL\">Screen Height DP</td><td>");
				error.Append (Resources.System.Configuration.ScreenHeightDp);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Screen Layout</td><td>");
				error.Append (Resources.System.Configuration.ScreenLayout);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Screen Width DP</td><td>");
				error.Append (Resources.System.Configuration.ScreenWidthDp);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Smallest Screen Width DP</td><td>");
				error.Append (Resources.System.Configuration.SmallestScreenWidthDp);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Trouchscreen Type</td><td>");
				error.Append (Resources.System.Configuration.Touchscreen);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">UI Mode</td><td>");
				error.Append (Resources.System.Configuration.UiMode);
				error.Append ("</td></tr>");
                error.Append("<tr><td class=\"FL\">Hard Keyboard Hidden</td><td>");
                error.Append(Resources.System.Configuration.HardKeyboardHidden);
                error.Append("</td></tr>");
				
				// Shared fields
				error.Append ("<tr><td class=\"FL\">Timestamp</td><td>");
				// Local time, formatted with the general date and time pattern of the current
				// culture.
				error.Append (DateTime.Now.ToString ("G"));
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">App Version</td><td>");
				// Settings are read when the report is built, which happens after the dialog is
				// shown, so they reflect the state at reporting time rather than when the
				// exception was thrown.
				error.Append (Shared.AppVersion);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Database Location</td><td>");
				error.Append (Shared.DatabaseLocation);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Download Images</td><td>");
				error.Append (Shared.DownloadImages);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Extra Rulings</td><td>");
				error.Append (Shared.ExtraRulings);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Is Network Connected</td><td>");
				error.Append (Shared.IsNetworkConnected);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Is Valid Ycs Updates User</td><td>");
				error.Append (Shared.IsValidYcsUpdatesUser);				
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Keep Images</td><td>");
				error.Append (Shared.KeepImages);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Partial Search</td><td>");
				error.Append (Shared.PartialSearch);
				error.Append ("</td></tr>");
				error.Append ("<tr><td class=\"FL\">Worlds Mode</td><td>");
				error.Append (Shared.WorldsMode);
				error.Append ("</td></tr>");
				
				// Inner Exception
				error.Append ("<tr><td colspan=\"2\" class=\"spacer\"></td></tr>");
				// Recursion ends at the first null InnerException. Each nested table sits inside a
				// single full-width cell of its parent table.
				if (ex.InnerException != null)
				{
					error.Append ("<tr><td colspan=\"2\" class=\"spacer\"></td></tr>");
					error.Append ("<tr><td class=\"ESHD\" colspan=\"2\">Inner Exception</td></tr>");
					error.Append ("<tr><td colspan=\"2\">");
					error.Append (GetErrorHtml (ex.InnerException, context));
					error.Append ("</td></tr>");
				}
				
				error.Append ("</table>");
			}
			return error.ToString ();
		}

		/// <summary>
		/// Convenience overload that uses each address as its own display name.
		/// </summary>
		internal static void SendEmail (string subject, string body, string fromAddress, string toAddress, bool isHtml)
		{
			SendEmail (subject, body, fromAddress, fromAddress, toAddress, toAddress, isHtml);
		}

		internal static void SendEmail (string subject, string body, string fromName, string fromAddress, 
		                                	string toName, string toAddress, bool isHtml)
		{
			// Create message
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(fromName, fromAddress));
            message.To.Add(new MailboxAddress(toName, toAddress));
            message.Subject = subject;
			// The MIME subtype is html or plain. The Replace strips every backslash-quote pair
			// from the body before it is set.
			message.Body = new TextPart (isHtml ? "html" : "plain") { Text = body.Replace ("\\\"", String.Empty) };
			
			// Send mail
			var client = new SmtpClient ();
			try
			{
				// Connect and send
				client.Connect (Environment.GetEnvironmentVariable ("RULES_SMTP_HOST") ?? "smtp.gmail.com", 465, true);
				client.Authenticate ("reports@errors.example", "SMTP_PASSWORD_PLACEHOLDER");
				client.Send (message);
				// Passing true sends a quit command to the server before the connection closes.
				client.Disconnect (true);
			}
			finally
			{
				if (client != null) { client.Dispose (); }
			}
		}
	}
}
