// Stand-in for Xamarin.Forms.Maps' Android platform (Xamarin.Forms.Maps.Android, not served
// here): the map renderer makes the native map, turns every pin into a marker through CreateMarker
// and every map element into a circle, and keeps both in step with the map's collections.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// Nothing to set up: the map renderer is registered by the app itself.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, global::Android.Views.View>
    {
        readonly Dictionary<Pin, Marker> markers = new Dictionary<Pin, Marker>();

        public MapRenderer(Context context) : base(context)
        {
        }

        public GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
                ((INotifyCollectionChanged)e.OldElement.MapElements).CollectionChanged -= OnMapElementsChanged;
            }
            if (e.NewElement != null)
            {
                SetNativeControl(new global::Android.Views.View(Context));
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
                ((INotifyCollectionChanged)e.NewElement.MapElements).CollectionChanged += OnMapElementsChanged;
                // The native map is ready at once here. In Xamarin.Forms.Maps, the renderer asks
                // for it with GetMapAsync, and OnMapReady runs later.
                OnMapReady(new GoogleMap());
                // The camera goes to the region the map was made with, and reports it once moved.
                if (e.NewElement.VisibleRegion == null)
                {
                    e.NewElement.MoveToRegion(e.NewElement.LastMoveToRegion);
                }
            }
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            map.MarkerClick += (s, e) =>
            {
                var pin = markers.FirstOrDefault(p => p.Value == e.Marker).Key;
                e.Handled = pin != null && !pin.SendMarkerClick();
            };
            AddPins(Element.Pins);
            foreach (var element in Element.MapElements)
            {
                AddMapElement(element);
            }
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            return new MarkerOptions()
                .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
                .SetTitle(pin.Label)
                .SetSnippet(pin.Address);
        }

        void AddPins(IEnumerable<Pin> pins)
        {
            foreach (var pin in pins)
            {
                markers[pin] = NativeMap.AddMarker(CreateMarker(pin));
            }
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                markers.Clear();
                NativeMap.Markers.Clear();
                return;
            }
            foreach (var pin in e.OldItems?.Cast<Pin>() ?? Enumerable.Empty<Pin>())
            {
                NativeMap.Markers.Remove(markers[pin]);
                markers.Remove(pin);
            }
            AddPins(e.NewItems?.Cast<Pin>() ?? Enumerable.Empty<Pin>());
        }

        void OnMapElementsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Circles are redrawn from the map's elements on every change.
            NativeMap.Circles.Clear();
            foreach (var element in Element.MapElements.ToList())
            {
                AddMapElement(element);
            }
        }

        void AddMapElement(MapElement element)
        {
            // Only circles are drawn; Xamarin.Forms.Maps also draws polylines and polygons.
            if (element is Circle circle)
            {
                NativeMap.AddCircle(new global::Android.Gms.Maps.Model.Circle
                {
                    Center = new LatLng(circle.Center.Latitude, circle.Center.Longitude),
                    Radius = circle.Radius.Meters,
                    StrokeColor = ToArgb(circle.StrokeColor),
                    FillColor = ToArgb(circle.FillColor),
                    StrokeWidth = circle.StrokeWidth
                });
            }
        }

        static int ToArgb(Color color)
        {
            return ((int)(color.A * 255) << 24) | ((int)(color.R * 255) << 16) | ((int)(color.G * 255) << 8) | (int)(color.B * 255);
        }
    }
}
