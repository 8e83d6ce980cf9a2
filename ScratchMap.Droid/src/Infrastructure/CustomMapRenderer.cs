/*
 * Draws the shared CustomMap on Google Maps with colour-coded markers and a custom info window
 * that can show a remote image. OnElementChanged takes the CustomPins list from the Forms map, and
 * OnMapReady subscribes the click handler and installs this renderer as the info window adapter. A
 * marker is matched back to its CustomPin by position, both for a click, which opens the pin's
 * Url, and for GetInfoContents, which fills title, address and image. The imageMarker and
 * imageBitmap fields carry a finished download to the next redraw of that window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Net;
using Android.Views;
using Android.Widget;
using ScratchMap.Droid.Infrastructure;
using ScratchMap.UserControl;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Map = Xamarin.Forms.Maps.Map;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace ScratchMap.Droid.Infrastructure
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        List<CustomPin> customPins;
        /// <summary>
        /// The marker whose image download has ended, and that image, for the redraw of its info
        /// window.
        /// </summary>
        Marker imageMarker;
        Android.Graphics.Bitmap imageBitmap;

        public CustomMapRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            // Unsubscribes from the old native map so a detached element no longer reaches
            // OnInfoWindowClick; the subscription itself is made in OnMapReady.
            if (e.OldElement != null)
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }
            if (e.NewElement != null)
            {
                var formsMap = (CustomMap)e.NewElement;
                customPins = formsMap.CustomPins;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            // Because GetInfoWindow returns null, the map calls GetInfoContents and places the
            // returned view inside its default window frame.
            NativeMap.SetInfoWindowAdapter(this);
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            // Only a CustomPin gets a custom icon, green when IsDone and red otherwise; any other
            // pin gets the base class's default marker.
            if (pin is CustomPin customPin)
            {
                var marker = new MarkerOptions();
                marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
                marker.SetTitle(pin.Label);
                marker.SetSnippet(pin.Address);

                if (customPin.IsDone)
                {
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_green));
                }
                else {
                    marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.marker_red));
                }
                return marker;
            }
            return base.CreateMarker(pin);
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            {
                return;
            }

            // A blank or null Url makes the click do nothing; NewTask is required because the
            // activity starts from the application context, not from an activity.
            if (!string.IsNullOrWhiteSpace(customPin.Url))
            {
                var url = Android.Net.Uri.Parse(customPin.Url);
                var intent = new Intent(Intent.ActionView, url);
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }

        }

        public View GetInfoContents(Marker marker)
        {
            var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as Android.Views.LayoutInflater;
            if (inflater != null)
            {
                var customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    return null;
                }

                var view = inflater.Inflate(Resource.Layout.custom_info_window_with_image, null);

                var image = view.FindViewById<ImageView>(Resource.Id.imageView);
                var title = view.FindViewById<TextView>(Resource.Id.tvTitle);
                var address = view.FindViewById<TextView>(Resource.Id.tvAddress);


                if (title != null)
                {
                    title.Text = marker.Title;
                }
                if (address != null)
                {
                    address.Text = marker.Snippet;
                }

                // The pin's Name is used as the image URL. The download runs off the UI thread;
                // when it ends, the window is drawn again, with the image, if it is still shown.
                var bitmap = default(Android.Graphics.Bitmap);
                // A match means this call is the redraw from a finished download: the cached
                // bitmap is used once and imageMarker is cleared, so the next opening of this
                // window downloads again.
                if (marker.Equals(imageMarker))
                {
                    bitmap = imageBitmap;
                    imageMarker = null;
                }
                else
                {
                    // ShowInfoWindow makes the map call GetInfoContents again, which then takes
                    // the branch above; if the window was closed meanwhile, the bitmap stays
                    // cached until this marker's window next opens.
                    GetBitmapFromUrl(customPin.Name).ContinueWith(download => Device.BeginInvokeOnMainThread(() =>
                    {
                        imageMarker = marker;
                        imageBitmap = download.Result;
                        if (marker.IsInfoWindowShown)
                        {
                            marker.ShowInfoWindow();
                        }
                    }));
                }
                if (bitmap != null)
                {
                    image.SetImageBitmap(bitmap);
                }
                else
                {
                    // Until the download ends, and after any download or decode failure (a null
                    // bitmap), the placeholder image is shown.
                    image.SetImageResource(Resource.Drawable.image_placeholder);
                }

                return view;
            }
            return null;
        }

        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Positions are compared exactly, so pins sharing coordinates resolve to the first in the
        /// list, and a marker without a matching pin yields null.
        /// </summary>
        CustomPin GetCustomPin(Marker marker)
        {
            var position = new Xamarin.Forms.Maps.Position(marker.Position.Latitude, marker.Position.Longitude);
            foreach (var pin in customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }

        /// <summary>
        /// The task yields null on any exception, such as an invalid URL, a failed connection or an
        /// unreadable stream; DecodeStream also returns null for data it cannot decode.
        /// </summary>
        public Task<Android.Graphics.Bitmap> GetBitmapFromUrl(string src)
        {
            return Task.Run(() => {

                try
                {
                    var url = new Java.Net.URL(src);
                    var connection = url.OpenConnection();
                    connection.DoInput = true;
                    connection.Connect();
                    using (var input = connection.InputStream)
                    {
                        return Android.Graphics.BitmapFactory.DecodeStream(input);
                    }
                }
                catch
                {
                    return null;
                }
            });
        }
    }
}
