// Runner of the Android device stand-in (stubs/Mono.Android): boots the app, then reads typed
// commands and prints the screen after each one, once the app is idle.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace AndroidDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: AndroidDevice.exe <app dll> [--tablet] [--offline] [--data DIR]");
                return 2;
            }
            int at = Array.IndexOf(args, "--data");
            string data = Path.GetFullPath(at >= 0 && at + 1 < args.Length ? args[at + 1] : "android-data");
            string personal = Path.Combine(data, "files");

            // The app's personal folder is the process's home, as on a device: start again with it.
            if (Environment.GetEnvironmentVariable("HOME") != personal)
            {
                Directory.CreateDirectory(personal);
                var start = new ProcessStartInfo("mono", "\"" + Assembly.GetExecutingAssembly().Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
                start.EnvironmentVariables["HOME"] = personal;
                using (var child = Process.Start(start))
                {
                    child.WaitForExit();
                    return child.ExitCode;
                }
            }

            var app = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            Device.Boot(app, data, args.Contains("--tablet"), args.Contains("--offline"));
            Device.Launch();
            Show();
            string line;
            while (!Device.Finished && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line == "quit") break;
                Console.WriteLine("> " + line);
                try
                {
                    Command(line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("! " + (ex.InnerException ?? ex).Message);
                }
                Show();
            }
            return Device.Crash != null ? 1 : 0;
        }

        static void Command(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 3);
            string verb = parts[0];
            string arg = parts.Length > 1 ? parts[1] : null;
            string rest = parts.Length > 2 ? parts[2] : string.Empty;
            switch (verb)
            {
                case "type": Device.Run(() => Find<EditText>(arg).Text = rest); break;
                case "click": Device.Run(() => Find<Button>(arg).PerformClick()); break;
                case "check": Device.Run(() => Find<CheckBox>(arg).Checked = rest == "on"); break;
                case "tap": Device.Run(() => List().PerformItemClick(int.Parse(arg))); break;
                case "filter": Device.Run(() => List().SetFilterText(line.Substring(7))); break;
                case "menu": Device.Run(() => Device.Top.SelectMenuItem(IdOf(arg))); break;
                case "ok": Device.PressOk(); break;
                case "back": Device.Back(); break;
                case "screen": break;
                default: throw new ArgumentException("unknown command: " + verb);
            }
        }

        static int IdOf(string name) => (int)Device.ResourceClass.GetNestedType("Id").GetField(name).GetValue(null);

        /// <summary>A view the user can reach: it and every view around it are shown.</summary>
        static T Find<T>(string idName) where T : View
        {
            var view = Device.Top.FindViewById<T>(IdOf(idName));
            for (View v = view; v != null; v = v.Parent)
                if (v.Visibility != ViewStates.Visible) view = null;
            return view ?? throw new ArgumentException("no " + typeof(T).Name + " " + idName + " on the screen");
        }

        static ListView List() => Device.Top.FindViewById<ListView>(Android.Resource.Id.List) ?? throw new ArgumentException("no list on the screen");

        static void Show()
        {
            Device.WaitIdle();
            var sb = new StringBuilder();
            if (Device.Crash != null)
                sb.AppendLine("App stopped: " + Device.Crash.GetType().FullName + ": " + Device.Crash.Message);
            else if (Device.Top == null)
                sb.AppendLine("App closed");
            else
            {
                Device.Run(() =>
                {
                    sb.AppendLine("== " + Device.Top.GetType().Name + " ==");
                    Print(Device.Top.Window, sb);
                    foreach (var dialog in Device.Dialogs)
                        sb.AppendLine("[dialog] " + dialog);
                });
            }
            Console.Write(sb.ToString());
            Console.Out.Flush();
        }

        static void Print(View view, StringBuilder sb)
        {
            if (view.Visibility != ViewStates.Visible) return;
            string name = Device.IdName(view.Id);
            if (name != null && view.Id != Android.Resource.Id.Content)
            {
                sb.Append(name).Append(' ').Append(view.GetType().Name);
                if (view is CheckBox check) sb.Append(check.Checked ? " [x] " : " [ ] ").Append(check.Text);
                else if (view is TextView text) sb.Append(" \"").Append(text.Text).Append('"').Append(text.TextColor.HasValue ? " colour " + text.TextColor : "");
                else if (view is ImageView image) sb.Append(image.Bitmap == null ? " (no image)" : " image " + image.Bitmap.Width + "x" + image.Bitmap.Height);
                sb.AppendLine();
                if (view is ListView list && list.Adapter is SimpleCursorAdapter adapter)
                    for (int i = 0; i < adapter.Count; i++)
                        sb.AppendLine("  " + i + ": " + adapter.GetRowText(i));
            }
            foreach (var child in view.Children) Print(child, sb);
        }
    }
}
