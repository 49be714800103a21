// Stand-in for a Xamarin.Forms platform head: it does a head's part and no more. It boots the
// Android stand-in's application context, hands in the project's own platform classes as
// SplashActivity does, creates App and sends its first page Appearing, then reads typed commands
// and prints the current page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.zenvolia.ygorules;
using com.zenvolia.ygorules.Dependencies;
using com.zenvolia.ygorules.Droid;
using com.zenvolia.ygorules.Droid.Architecture;
using Xamarin.Forms;

namespace FormsHost
{
    public static class Program
    {
        static App sApp;

        /// <summary>The alerts the app has shown, as "title: message"; each is answered with its button.</summary>
        public static readonly List<string> Alerts = new List<string>();

        static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--data");
            string data = at >= 0 && at + 1 < args.Length ? args[at + 1] : "forms-data";
            Start(data, args.Contains("--tablet"), args.Contains("--offline"));
            Show();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line == "quit") break;
                Console.WriteLine("> " + line);
                try { Command(line); }
                catch (Exception ex) { Console.WriteLine("! " + (ex.InnerException ?? ex).Message); }
                Show();
            }
            return 0;
        }

        /// <summary>Boots the platform and creates the app, as a platform head does.</summary>
        public static App Start(string dataDir, bool tablet, bool offline = false)
        {
            Android.StandIn.Device.Boot(typeof(SplashActivity).Assembly, dataDir, tablet, offline);
            FormsPlatform.Init(tablet);
            Shared.CreateDatabase = new CreateDatabase();
            Shared.UserPreferences = new UserPreferences();
            Shared.ConnectivityService = new ConnectivityService();
            Shared.Cards = null;
            DependencyService.RegisterSingleton<ICreateDatabase>(Shared.CreateDatabase);
            Alerts.Clear();
            MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(Alerts, "Xamarin.SendAlert");
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(Alerts, "Xamarin.SendAlert", (page, alert) =>
            {
                Alerts.Add(alert.Title + ": " + alert.Message);
                Console.WriteLine("alert: " + alert.Title + ": " + alert.Message + " [" + alert.Cancel + "]");
                // Each alert is answered at once with the cancel button's result (false), with no
                // wait for a user as a head's dialog makes.
                alert.SetResult(false);
            });
            Android.StandIn.Device.Run(() =>
            {
                sApp = new App();
                // As a head's renderers do, each page the app shows is marked as on the platform,
                // so its alerts are sent.
                Shown(sApp.MainPage);
                sApp.DescendantAdded += (sender, e) => { if (e.Element is Page page) Shown(page); };
                // The loading screen's progress is printed as it comes.
                var progress = All<Label>(sApp.MainPage).First();
                progress.PropertyChanged += (sender, e) => { if (e.PropertyName == Label.TextProperty.PropertyName) Console.WriteLine("loading: " + progress.Text); };
                sApp.MainPage.SendAppearing();
            });
            return sApp;
        }

        static void Shown(Page page) => page.IsPlatformEnabled = true;

        public static void WaitIdle() => Android.StandIn.Device.WaitIdle();

        public static void Command(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1] : string.Empty;
            Android.StandIn.Device.Run(() =>
            {
                switch (parts[0])
                {
                    case "search": All<Entry>(Current()).First().Text = arg; break;
                    case "clear": Tap(All<Image>(Current()).Last()); break;
                    case "tap": TapRow(int.Parse(arg)); break;
                    // Back pops the page directly, where Android's back button first asks the
                    // page's OnBackButtonPressed, which can keep the page.
                    case "back": ((NavigationPage)sApp.MainPage).PopAsync(); break;
                    case "tab": var tabs = (TabbedPage)((NavigationPage)sApp.MainPage).RootPage; tabs.CurrentPage = tabs.Children.First(p => p.Title == arg); break;
                    case "toggle": var sw = All<Switch>(Current()).ToList()[int.Parse(arg)]; sw.IsToggled = !sw.IsToggled; break;
                    case "type": TypeInto(arg); break;
                    case "click": ((IButtonController)All<Button>(Current()).First(b => b.Text == arg)).SendClicked(); break;
                    case "screen": break;
                    default: throw new ArgumentException("unknown command: " + parts[0]);
                }
            });
        }

        /// <summary>The page on the screen: the pushed page, or the tabbed page's current tab.</summary>
        public static Page Current()
        {
            Page page = sApp.MainPage;
            if (page is NavigationPage nav) page = nav.CurrentPage;
            if (page is TabbedPage tabs) page = tabs.CurrentPage;
            return page;
        }

        static void Tap(View view)
        {
            // Only each recognizer's Command runs in this stub; the Tapped event, which Forms
            // raises along with the command on a real tap, is not raised.
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.Command?.Execute(tap.CommandParameter);
        }

        static void TapRow(int index)
        {
            var list = All<ListView>(Current()).First();
            list.NotifyRowTapped(index, null);
        }

        static void TypeInto(string arg)
        {
            string[] parts = arg.Split(new[] { ' ' }, 2);
            var views = Walk(Current()).ToList();
            int label = views.FindIndex(v => v is Label l && l.Text == parts[0]);
            var entry = views.Skip(label + 1).OfType<Entry>().First();
            entry.Text = parts.Length > 1 ? parts[1] : string.Empty;
        }

        public static IEnumerable<T> All<T>(Element root) => Walk(root).OfType<T>();

        /// <summary>The shown elements of a page, in layout order.</summary>
        public static IEnumerable<Element> Walk(Element element)
        {
            yield return element;
            IEnumerable<Element> children;
            switch (element)
            {
                case ContentPage page: children = new Element[] { page.Content }; break;
                case ScrollView scroll: children = new Element[] { scroll.Content }; break;
                case Grid grid: children = grid.Children; break;
                case Layout<View> layout: children = layout.Children; break;
                default: children = Enumerable.Empty<Element>(); break;
            }
            foreach (var child in children.Where(c => c != null))
                foreach (var e in Walk(child))
                    yield return e;
        }

        /// <summary>The rows a list shows: its items' sort names.</summary>
        public static List<string> Rows(ListView list) =>
            (list.ItemsSource ?? new object[0]).Cast<object>().Select(i => (string)i.GetType().GetProperty("SortName").GetValue(i)).ToList();

        public static string Screen()
        {
            var sb = new StringBuilder();
            Android.StandIn.Device.Run(() =>
            {
                Page root = sApp.MainPage;
                if (root is NavigationPage nav && nav.RootPage is TabbedPage tabs)
                    sb.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? "[" + p.Title + "]" : p.Title)));
                var page = Current();
                sb.AppendLine("== " + page.Title + " (" + page.GetType().Name + ")" + (page is ContentPage cp && cp.Content?.Opacity < 1 ? " dimmed" : "") + " ==");
                int switches = 0;
                foreach (var e in Walk(page))
                {
                    switch (e)
                    {
                        case Label label when !string.IsNullOrEmpty(label.Text): sb.AppendLine(label.Text + (label.TextColor != Color.Default && label.TextColor != Color.Black ? "   {" + label.TextColor.ToHex() + "}" : "")); break;
                        case Entry entry: sb.AppendLine("[entry] " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)); break;
                        case Switch sw: sb.AppendLine("[switch " + switches++ + "] " + (sw.IsToggled ? "on" : "off")); break;
                        case Button button: sb.AppendLine("[button] " + button.Text); break;
                        case ListView list: Rows(list).Select((r, i) => "  " + i + ": " + r).ToList().ForEach(r => sb.AppendLine(r)); break;
                    }
                }
            });
            return sb.ToString();
        }

        static void Show()
        {
            WaitIdle();
            Console.Write(Screen());
            Console.Out.Flush();
        }
    }
}
