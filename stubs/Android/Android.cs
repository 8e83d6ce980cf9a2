// Stand-in for the Android SDK types that the Android head calls (no Android is served here):
// contexts and intents, bundles, the build version, views, the layout inflater (which reads the
// head's Resources/layout files), bitmaps, the main looper, and Java's URL for a real HTTP GET.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Names the application's Resource class, as the generated Resource file does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Library resource ids are merged into the application's at run time on a phone; here the
        /// application's ids are the only ones, so there is nothing to merge.
        /// </summary>
        public static void UpdateIdValues()
        {
        }

        /// <summary>
        /// The name of an application resource id of the given kind ("layout", "id", "drawable").
        /// </summary>
        public static string NameOf(string kind, int id)
        {
            return Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
        }

        internal static int IdOf(string kind, string name)
        {
            return (int)Fields(kind).First(f => f.Name == name).GetValue(null);
        }

        static IEnumerable<FieldInfo> Fields(string kind)
        {
            var nestedName = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetCustomAttribute<ResourceDesignerAttribute>())
                .Where(d => d != null && d.IsApplication)
                .Select(d => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(d.FullName + "+" + nestedName)).FirstOrDefault(t => t != null))
                .Where(t => t != null)
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static));
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            values[key] = value;
        }
    }

    public enum BuildVersionCodes
    {
        Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The API level of the phone stand-in.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>
    /// The main (UI) thread and its message queue, as Android's main looper: one thread runs every
    /// posted action in order, with a synchronisation context, so awaits on it come back to it.
    /// </summary>
    public class Looper : SynchronizationContext
    {
        static readonly Lazy<Looper> mainLooper = new Lazy<Looper>(() => new Looper());
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static Looper MainLooper => mainLooper.Value;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>
        /// Reports an exception that an action on the UI thread let through, as a crash would.
        /// </summary>
        public event Action<Exception> UnhandledException;

        public override void Post(SendOrPostCallback d, object state)
        {
            Post(() => d(state));
        }

        public void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>
        /// Runs the function on the UI thread and gives its result.
        /// </summary>
        public Task<T> Invoke<T>(Func<T> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public Task Invoke(Action action)
        {
            return Invoke(() =>
            {
                action();
                return true;
            });
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The loop goes on with the next action after reporting, whereas on Android an
                    // exception left unhandled on the main thread ends the app's process.
                    UnhandledException?.Invoke(e);
                }
            }
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        Uri(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => Text;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString() => $"{Action} {Data} ({Flags})";
    }

    public class Context
    {
        public const string LayoutInflaterService = "layout_inflater";

        /// <summary>
        /// Every intent the app asked to open, in order.
        /// </summary>
        public static List<Intent> StartedIntents { get; } = new List<Intent>();

        public object GetSystemService(string name)
        {
            // Every other service name gives null here, and each call makes a new inflater;
            // Android returns the system service for each name it knows.
            return name == LayoutInflaterService ? new Android.Views.LayoutInflater(this) : null;
        }

        public void StartActivity(Intent intent)
        {
            // The intent is only recorded and printed; no activity starts, and Android's checks,
            // such as its throw when a non-activity context starts one without NewTask, are not
            // made.
            StartedIntents.Add(intent);
            Console.WriteLine($"[phone] open {intent}");
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Android.Content.Context
    {
    }

    public static class Application
    {
        static readonly Android.Content.Context context = new Android.Content.Context();

        /// <summary>
        /// The application's context.
        /// </summary>
        public static Android.Content.Context Context => context;
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        internal Bitmap(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public static class BitmapFactory
    {
        static readonly byte[][] signatures =
        {
            new byte[] { 0x89, 0x50, 0x4E, 0x47 },
            new byte[] { 0xFF, 0xD8, 0xFF },
            new byte[] { 0x47, 0x49, 0x46, 0x38 }
        };

        /// <summary>
        /// Decodes PNG, JPEG or GIF data; anything else gives null, as on Android.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            var data = memory.ToArray();
            // Only the first bytes are compared and the data is kept undecoded, so truncated or
            // damaged image data still gives a bitmap here, where Android gives null.
            return signatures.Any(s => data.Length > s.Length && data.Take(s.Length).SequenceEqual(s)) ? new Bitmap(data) : null;
        }
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Android.Content.Context context)
        {
            Context = context;
        }

        public Android.Content.Context Context { get; }
        public int Id { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public T FindViewById<T>(int id) where T : View
        {
            return Find(id) as T;
        }

        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }

        public List<View> Children { get; } = new List<View>();

        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
            }
        }
    }

    public class LayoutInflater
    {
        readonly Android.Content.Context context;

        internal LayoutInflater(Android.Content.Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Reads the layout file of that id from the app's Resources/layout folder and creates its
        /// views with their ids.
        /// </summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var name = Android.Runtime.ResourceIdManager.NameOf("layout", resource);
            var path = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml");
            var view = Create(XDocument.Load(path).Root);
            // Given a root, Android attaches the view and returns the root; here the inflated view
            // itself is returned either way, and layout attributes other than the id are not
            // applied.
            root?.Children.Add(view);
            return view;
        }

        View Create(XElement element)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            View view;
            switch (element.Name.LocalName)
            {
                case "ImageView":
                    view = new Android.Widget.ImageView(context);
                    break;
                case "TextView":
                    view = new Android.Widget.TextView(context);
                    break;
                // Any element other than ImageView and TextView becomes a LinearLayout of its
                // children, whatever class it names; Android creates the named class.
                default:
                    var group = new Android.Widget.LinearLayout(context);
                    group.Children.AddRange(element.Elements().Select(Create));
                    view = group;
                    break;
            }
            var id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.Id = Android.Runtime.ResourceIdManager.IdOf("id", id.Substring(id.IndexOf('/') + 1));
            }
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Android.Content.Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Android.Content.Context context) : base(context)
        {
        }

        public Android.Graphics.Bitmap Bitmap { get; private set; }
        public int ResourceId { get; private set; }

        public void SetImageBitmap(Android.Graphics.Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public void SetImageResource(int resId)
        {
            ResourceId = resId;
        }
    }

    public class LinearLayout : Android.Views.ViewGroup
    {
        public LinearLayout(Android.Content.Context context) : base(context)
        {
        }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}

namespace Java.Net
{
    public class URL
    {
        readonly System.Uri uri;

        public URL(string spec)
        {
            uri = new System.Uri(spec, UriKind.Absolute);
        }

        public URLConnection OpenConnection() => new URLConnection(uri);
    }

    /// <summary>
    /// A real HTTP GET of the URL.
    /// </summary>
    public class URLConnection
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly System.Uri uri;

        internal URLConnection(System.Uri uri)
        {
            this.uri = uri;
        }

        public bool DoInput { get; set; }
        public Stream InputStream { get; private set; }

        public void Connect()
        {
            // Blocks on whatever thread calls it and throws for any status outside 2xx; Android
            // throws NetworkOnMainThreadException on the main thread, and Java leaves error
            // statuses to reading the stream.
            var response = client.GetAsync(uri).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            InputStream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
        }
    }
}
