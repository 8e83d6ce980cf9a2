// Stand-in for the view types of Xamarin.Forms.Maps, which is not served here: the map view with
// its pins and elements, which the platform's map renderer draws and which reports taps and the
// visible region back from the platform.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Hybrid
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public PinType Type { get; set; }
        public Position Position { get; set; }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        /// <summary>
        /// Called by the platform when the pin's marker is tapped; true when the info window may show.
        /// </summary>
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return !args.HideInfoWindow;
        }
    }

    public class MapElement
    {
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
    }

    public class Circle : MapElement
    {
        public Position Center { get; set; }
        public Distance Radius { get; set; }
        public Color FillColor { get; set; }
    }

    public class Map : View
    {
        MapSpan visibleRegion;

        public Map(MapSpan region)
        {
            LastMoveToRegion = region;
        }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }

        /// <summary>
        /// The region last asked for, which the platform moves the camera to.
        /// </summary>
        public MapSpan LastMoveToRegion { get; private set; }

        public MapSpan VisibleRegion
        {
            get => visibleRegion;
            private set
            {
                OnPropertyChanging();
                visibleRegion = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        /// <summary>
        /// Moves the camera; like a native map, the new region is reported once the camera has
        /// moved, on the UI thread.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            LastMoveToRegion = mapSpan;
            Device.BeginInvokeOnMainThread(() => SetVisibleRegion(mapSpan));
        }

        /// <summary>
        /// Called by the platform when the camera has moved, for example after a pinch.
        /// </summary>
        public void SetVisibleRegion(MapSpan region)
        {
            VisibleRegion = region;
        }

        /// <summary>
        /// Called by the platform when the user taps the map.
        /// </summary>
        public void SendMapClicked(Position position)
        {
            MapClicked?.Invoke(this, new MapClickedEventArgs(position));
        }
    }
}
