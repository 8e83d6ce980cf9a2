// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, not served here):
// Forms.Init puts the platform services on the main looper, the activity loads the application,
// shows its main page and creates the renderer registered for each view, and alerts wait for the
// phone's answer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        /// <summary>
        /// Alerts the app has asked for and nobody has answered yet, oldest first.
        /// </summary>
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, alert) => Alerts.Add(alert));
        }

        /// <summary>
        /// Answers the oldest open alert: true for its accept button, false for cancel.
        /// </summary>
        public static void AnswerAlert(bool accept)
        {
            var alert = Alerts[0];
            Alerts.RemoveAt(0);
            alert.SetResult(accept);
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            /// <summary>
            /// Any Forms animation, such as FadeTo, ends in this exception here, where Android
            /// drives it with a ticker.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException("Animations are not drawn here.");
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            /// <summary>
            /// Android's text sizes in scaled pixels.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro:
                        return 10;
                    case NamedSize.Small:
                        return 14;
                    case NamedSize.Medium:
                        return 17;
                    case NamedSize.Large:
                        return 22;
                    default:
                        return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Device.OpenUri ends here and throws, where Android opens the link in a browser or
            /// other app.
            /// </summary>
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            /// <summary>
            /// Views sized by their native control measure as zero here, where Android measures the
            /// native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (TView)element;
            Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    /// <summary>
    /// The renderers the platform made, one for each view that has one registered.
    /// </summary>
    public static class Platform
    {
        static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        internal static void Render(Element element, Context context)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                // Only views with a registered renderer get one here; Android gives every view a
                // renderer, the default for its type where none is registered.
                if (!renderers.ContainsKey(visual) && Registrar.Registered.GetHandlerType(visual.GetType()) != null)
                {
                    var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, context);
                    if (renderer != null)
                    {
                        renderers[visual] = renderer;
                        renderer.SetElement(visual);
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Render(child, context);
            }
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// This does nothing here, unlike Android's, which sets up the activity and must run before
        /// the activity does anything else.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Shows the application's main page: renderers for its views, then its appearing. Pages
        /// pushed or popped later appear and disappear as the platform's navigation does.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Platform.Render(application, this);
            application.DescendantAdded += (s, e) => Platform.Render(e.Element, this);
            if (application.MainPage is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) =>
                {
                    navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault()?.SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage.SendAppearing();
                };
            }
            application.MainPage.SendAppearing();
        }
    }
}
