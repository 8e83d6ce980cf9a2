// Stand-in for Google Play services' maps (not served here): the native map keeps the markers and
// circles that the map renderer put on it, and reports marker and info-window taps.
using System;
using System.Collections.Generic;

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        /// <summary>
        /// Latitude and longitude are kept as given, unlike the Google Maps LatLng, which clamps
        /// latitude to -90..90 and wraps longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => $"{Latitude:0.######},{Longitude:0.######}";
    }

    public class BitmapDescriptor
    {
        internal BitmapDescriptor(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public class MarkerOptions
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public class Marker
    {
        readonly GoogleMap map;

        internal Marker(MarkerOptions options, GoogleMap map)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
            this.map = map;
        }

        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
        public BitmapDescriptor Icon { get; }
        public bool IsInfoWindowShown => map.InfoWindowMarker == this;

        /// <summary>
        /// Draws the marker's info window again from the map's adapter.
        /// </summary>
        public void ShowInfoWindow() => map.ShowInfoWindow(this);
    }

    public class Circle
    {
        public LatLng Center { get; set; }
        public double Radius { get; set; }
        public int StrokeColor { get; set; }
        public int FillColor { get; set; }
        public float StrokeWidth { get; set; }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public class GoogleMap
    {
        IInfoWindowAdapter infoWindowAdapter;

        public List<Marker> Markers { get; } = new List<Marker>();
        public List<Circle> Circles { get; } = new List<Circle>();

        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options, this);
            Markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(Circle circle)
        {
            Circles.Add(circle);
            return circle;
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
            infoWindowAdapter = adapter;
        }

        /// <summary>
        /// The marker whose info window is open, and that window as last drawn.
        /// </summary>
        internal Marker InfoWindowMarker { get; private set; }
        public Android.Views.View InfoWindow { get; private set; }

        /// <summary>
        /// A tap on a marker: unless a handler takes it, its info window opens, made by the
        /// adapter; null when no window opens or the adapter leaves the default one.
        /// </summary>
        public Android.Views.View ClickMarker(Marker marker)
        {
            var args = new MarkerClickEventArgs(marker);
            MarkerClick?.Invoke(this, args);
            InfoWindowMarker = null;
            // With no adapter, the Google Maps map still opens a default window with the marker's
            // title and snippet; here no window opens and null is returned.
            if (args.Handled || infoWindowAdapter == null)
            {
                return null;
            }
            // When the tap is not handled, the Google Maps map also moves the camera to center the
            // marker; this stub only opens the info window.
            return ShowInfoWindow(marker);
        }

        internal Android.Views.View ShowInfoWindow(Marker marker)
        {
            InfoWindowMarker = marker;
            return InfoWindow = infoWindowAdapter.GetInfoWindow(marker) ?? infoWindowAdapter.GetInfoContents(marker);
        }

        public void ClickInfoWindow(Marker marker)
        {
            InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
        }

        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
            public bool Handled { get; set; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }
    }
}
