/*
 * Wraps Xamarin.Essentials geolocation and Xamarin.Forms.Maps for a map page. GetCurrentLocation
 * takes one location fix, ShowPointOnMap centres the map on it with a pin, and GetDistance
 * measures metres between two coordinates. The alert callback passed to GetCurrentLocation is kept
 * in a field for ShowError. Cancel acts on the token source made by the latest lookup, so it has
 * an effect only once a lookup has started.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms.Maps;
using Map = Xamarin.Forms.Maps.Map;
using ScratchMap.Models;
using ScratchMap.Localization;

namespace ScratchMap.Services
{
    public class LocationService
    {
        CancellationTokenSource ctsLocation;

        Func<string, string, string, Task> displayAlert;

        /// <summary>
        /// Returns null on any failure or when the platform gives no location. Errors are reported
        /// through the callback only when one is given and are otherwise swallowed.
        /// </summary>
        public async Task<CurrentLocation> GetCurrentLocation(Func<string, string, string, Task> _displayAlert = null)
        {
            try
            {
                // Each call replaces the previous callback, including with null.
                displayAlert = _displayAlert;

                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                // A fresh source per call, so Cancel reaches only the newest lookup.
                ctsLocation = new CancellationTokenSource();

                var location = await Geolocation.GetLocationAsync(request, ctsLocation.Token);

                if (location != null)
                {
                    return new CurrentLocation()
                    {
                        IsFromMockProvider = location.IsFromMockProvider,
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        Altitude = location.Altitude,
                        Accuracy = location.Accuracy
                    };
                }
            }
            catch (FeatureNotSupportedException)
            {
                await ShowError("Device does not support get location function");
            }
            catch (FeatureNotEnabledException)
            {
                await ShowError("Device does not enabled location function");
            }
            catch (PermissionException)
            {
               await ShowError("Device does not have permission to get location function");
            }
            catch (Exception)
            {
               await ShowError("An error occurred while retrieving location data");
            }

            return null;
        }

        async Task ShowError(string text)
        {
            if (displayAlert != null)
                await displayAlert(Resources.Error, text, Resources.OK);
        }

        /// <summary>
        /// Haversine great-circle distance on a sphere of radius 6376500 m; note that longitude
        /// comes before latitude. Example: (0,0) to (0,1) gives 6376500 × π/180 ≈ 111291 m.
        /// </summary>
        public double GetDistance(double longitude, double latitude, double otherLongitude, double otherLatitude)
        {
            var latitudeRadians = latitude * (Math.PI / 180.0);
            var longitudeRadians = longitude * (Math.PI / 180.0);
            var otherLatitudeRadians = otherLatitude * (Math.PI / 180.0);
            var longitudeDifference = otherLongitude * (Math.PI / 180.0) - longitudeRadians;
            var haversine = Math.Pow(Math.Sin((otherLatitudeRadians - latitudeRadians) / 2.0), 2.0) + Math.Cos(latitudeRadians) * Math.Cos(otherLatitudeRadians) * Math.Pow(Math.Sin(longitudeDifference / 2.0), 2.0);

            return 6376500.0 * (2.0 * Math.Atan2(Math.Sqrt(haversine), Math.Sqrt(1.0 - haversine)));
        }

        public void Cancel()
        {
            // Skips the call before any lookup has started and when the lookup is already
            // cancelled.
            if (ctsLocation != null && !ctsLocation.IsCancellationRequested)
                ctsLocation.Cancel();
        }

        public void RemovePointOnMap(Pin pin, Map map)
        {
            map.Pins.Remove(pin);
        }

        public void ShowPointOnMap(CurrentLocation location, Map map, string pointName)
        {
            if (location == null)
            {
                // With no location, the map shows a fixed one-degree region and no pin is added.
                var mapSpan = new MapSpan(new Position(50.45, 30.52333), 1, 1);
                map.MoveToRegion(mapSpan);
            }
            else
            {
                var position = new Position(location.Latitude, location.Longitude);
                var mapSpan = new MapSpan(position, 0.0005, 0.0005);
                var pinName = pointName;
                if(string.IsNullOrEmpty(pinName))
                    pinName = "Point";
                var pin = new Pin()
                {
                    Label = pinName,
                    Type = PinType.Place,
                    Position = position
                };
                // Clearing first leaves this pin as the only one on the map.
                map.Pins.Clear();
                map.Pins.Add(pin);
                map.MoveToRegion(mapSpan);
            }
        }
    }
}
