// The phone stand-in: it starts the app's launcher activity as Android does, shows the page on top
// as text after each input, and takes the user's input from standard input, one command a line
// (so a file of lines replays a session). Commands: see Help below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Gms.Ads;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Firebase.Analytics;
using Firebase.Perf;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

namespace ScratchMap.Phone
{
    public class Phone
    {
        const string Help = "commands: tap N | map LAT LON | zoom METERS | marker N | info | ok | cancel | back | gps LAT,LON | gps off | log | quit";

        readonly Looper looper = Looper.MainLooper;
        readonly List<Action> taps = new List<Action>();
        readonly List<Marker> markers = new List<Marker>();
        readonly List<string> crashes = new List<string>();
        Marker infoWindowMarker;

        /// <summary>
        /// Pool threads that the program hosting the phone keeps at work before the app starts.
        /// </summary>
        int hostWorkers;

        public static int Main(string[] args)
        {
            var phone = new Phone();
            phone.Start();
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    Console.Write(phone.Input(line));
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + (e.InnerException ?? e).Message);
                }
                Console.WriteLine(phone.Screen());
            }
            return 0;
        }

        /// <summary>
        /// Finds the activity marked as the launcher in the app, creates it and calls its OnCreate
        /// on the UI thread, as Android does.
        /// </summary>
        public void Start()
        {
            hostWorkers = BusyWorkers();
            looper.UnhandledException += e => crashes.Add(e.ToString());
            var app = Assembly.Load("ScratchMap.Droid");
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = Activator.CreateInstance(launcher);
            var onCreate = launcher.GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic, new[] { typeof(Bundle) });
            // Only OnCreate runs here, while Android goes on to call the activity's OnStart and
            // OnResume.
            looper.Invoke(() => onCreate.Invoke(activity, new object[] { null })).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Carries out one input line on the UI thread and gives what it printed, if anything.
        /// </summary>
        public string Input(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            double Number(int i) => double.Parse(words[i], CultureInfo.InvariantCulture);
            var alertOpen = looper.Invoke(() => Forms.Alerts.Count > 0).GetAwaiter().GetResult();
            if (alertOpen && new[] { "tap", "map", "zoom", "marker", "info", "back" }.Contains(words[0]))
            {
                return "the alert is open: ok or cancel\n";
            }
            switch (words[0])
            {
                case "tap":
                    return Run(() => taps[(int)Number(1) - 1]());
                case "map":
                    return Run(() => CurrentMap().SendMapClicked(new Position(Number(1), Number(2))));
                case "zoom":
                    return Run(() =>
                    {
                        var map = CurrentMap();
                        map.SetVisibleRegion(MapSpan.FromCenterAndRadius(map.VisibleRegion.Center, new Distance(Number(1))));
                    });
                case "marker":
                    var window = looper.Invoke(() =>
                    {
                        infoWindowMarker = markers[(int)Number(1) - 1];
                        return NativeMap().ClickMarker(infoWindowMarker);
                    }).GetAwaiter().GetResult();
                    if (window == null)
                    {
                        return "";
                    }
                    // The window as first drawn, then as drawn again while the app settled.
                    Screen();
                    var redrawn = looper.Invoke(() => NativeMap().InfoWindow).GetAwaiter().GetResult();
                    return "info window:\n" + Describe(window) + (redrawn == window ? "" : "info window, drawn again:\n" + Describe(redrawn));
                case "info":
                    return Run(() => NativeMap().ClickInfoWindow(infoWindowMarker));
                case "ok":
                case "cancel":
                    return Run(() => Forms.AnswerAlert(words[0] == "ok" && Forms.Alerts[0].Accept != null));
                case "back":
                    // The page is told directly. On Android, the activity's OnBackPressed does
                    // this, and it closes the activity when no page takes the press, which doesn't
                    // happen here.
                    return Run(() => Xamarin.Forms.Application.Current.MainPage.SendBackButtonPressed());
                case "gps":
                    Environment.SetEnvironmentVariable(Xamarin.Essentials.Geolocation.FixVariable, words[1] == "off" ? null : words[1]);
                    return "";
                case "log":
                    return Log();
                default:
                    return Help + "\n";
            }
        }

        string Run(Action action)
        {
            looper.Invoke(action).GetAwaiter().GetResult();
            return "";
        }

        /// <summary>
        /// The page on top once the app has settled: the screen is taken until it has stayed the
        /// same for half a second with no more pool threads at work than before the app started (the
        /// app's database work runs there).
        /// </summary>
        public string Screen()
        {
            string last = null;
            int stable = 0;
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (stable < 4 && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(125);
                var screen = looper.Invoke(Draw).GetAwaiter().GetResult();
                var idle = BusyWorkers() <= hostWorkers && ThreadPool.PendingWorkItemCount == 0;
                stable = screen == last && idle ? stable + 1 : 0;
                last = screen;
            }
            return last;
        }

        /// <summary>
        /// Pool threads at work other than the caller's.
        /// </summary>
        static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out var maxWorkers, out _);
            ThreadPool.GetAvailableThreads(out var idleWorkers, out _);
            return maxWorkers - idleWorkers - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        string Draw()
        {
            taps.Clear();
            markers.Clear();
            var text = new StringBuilder();
            var page = Xamarin.Forms.Application.Current.MainPage;
            if (page is NavigationPage navigation)
            {
                page = navigation.CurrentPage;
            }
            text.AppendLine("=== " + page.GetType().Name);
            Draw(page, text);
            foreach (var alert in Forms.Alerts)
            {
                text.AppendLine($"alert: {alert.Title} {alert.Message} [{alert.Accept ?? "-"} | {alert.Cancel}] (ok / cancel)");
            }
            foreach (var crash in crashes)
            {
                text.AppendLine("crash: " + crash);
            }
            return text.ToString();
        }

        void Draw(Element element, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Map map:
                    DrawMap(map, text);
                    return;
                case ImageButton button:
                    text.AppendLine($"[{Tappable(() => ((IButtonController)button).SendClicked())}] ({Image(button.Source)})");
                    break;
                case Label label:
                    var tapsOf = label.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    var number = tapsOf.Any() ? $"[{Tappable(() => tapsOf.ForEach(t => t.SendTapped(label)))}] " : "";
                    var background = label.BackgroundColor == Color.Default ? "" : $" (background {label.BackgroundColor.ToHex()})";
                    text.AppendLine($"{number}\"{label.Text}\" {label.TextColor.ToHex()}{background}");
                    break;
                case ActivityIndicator indicator when indicator.IsRunning:
                    text.AppendLine("(loading...)");
                    break;
                case Image image:
                    text.AppendLine($"({Image(image.Source)})");
                    break;
                case ScratchMap.UserControl.AdMobView ad:
                    var adView = (Platform.GetRenderer(ad) as ViewRenderer<ScratchMap.UserControl.AdMobView, AdView>)?.Control;
                    text.AppendLine($"ad banner {adView?.AdUnitId}: {(adView?.IsLoaded == true ? "ad shown" : "no ad")}");
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Draw(child, text);
            }
        }

        void DrawMap(Map map, StringBuilder text)
        {
            text.AppendLine($"map: {map.VisibleRegion?.ToString() ?? "no region yet"}");
            var nativeMap = (Platform.GetRenderer(map) as MapRenderer)?.NativeMap;
            if (nativeMap == null)
            {
                return;
            }
            foreach (var circle in nativeMap.Circles)
            {
                text.AppendLine($"  circle {circle.Center} radius {circle.Radius:0} m stroke #{circle.StrokeColor:X8} width {circle.StrokeWidth:0.#} fill #{circle.FillColor:X8}");
            }
            foreach (var marker in nativeMap.Markers)
            {
                markers.Add(marker);
                var icon = marker.Icon == null ? "default" : ResourceIdManager.NameOf("drawable", marker.Icon.ResourceId);
                text.AppendLine($"  marker {markers.Count}: {marker.Position} \"{marker.Title}\" icon {icon}");
            }
        }

        static string Describe(Android.Views.View view)
        {
            switch (view)
            {
                case Android.Widget.TextView textView:
                    return $"  \"{textView.Text}\"\n";
                case Android.Widget.ImageView image:
                    return image.Bitmap != null
                        ? $"  image: {image.Bitmap.Data.Length} bytes\n"
                        : $"  image: {ResourceIdManager.NameOf("drawable", image.ResourceId)}\n";
                case Android.Views.ViewGroup group:
                    return string.Concat(group.Children.Select(Describe));
                default:
                    return "";
            }
        }

        static string Image(ImageSource source) => (source as FileImageSource)?.File ?? "";

        int Tappable(Action tap)
        {
            taps.Add(tap);
            return taps.Count;
        }

        Map CurrentMap()
        {
            var page = ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage;
            return FindMap(page) ?? throw new InvalidOperationException("no map on this page");
        }

        static Map FindMap(Element element)
        {
            return element as Map ?? ((IElementController)element).LogicalChildren.Select(FindMap).FirstOrDefault(m => m != null);
        }

        GoogleMap NativeMap() => ((MapRenderer)Platform.GetRenderer(CurrentMap())).NativeMap;

        static string Log()
        {
            var text = new StringBuilder();
            foreach (var e in FirebaseAnalytics.GetInstance(null).Events.ToList())
            {
                text.AppendLine("analytics: " + e.Name);
            }
            foreach (var metric in FirebasePerformance.Instance.Metrics.ToList())
            {
                text.AppendLine($"metric: {metric.HttpMethod} {metric.Url} {metric.ResponseCode}");
            }
            foreach (var intent in Android.Content.Context.StartedIntents)
            {
                text.AppendLine("opened: " + intent);
            }
            return text.ToString();
        }
    }
}
