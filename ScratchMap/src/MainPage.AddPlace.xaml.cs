/*
 * Adds a place at the device's current position, showing a loading state on the menu bar during
 * the location lookup, then centring the map there and dropping a pin.
 */
using System;
using ScratchMap.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Newtonsoft.Json;
using ScratchMap.Services;
using System.Net.Http;
using ScratchMap.UserControl;
using Xamarin.Forms.Maps;

namespace ScratchMap
{
    public partial class MainPage
    {
        async void OnAddPlace(object sender, EventArgs e)
        {//добавить точку
            firebaseService.LogEvent("ScratchMap_MenuBar_AddClicked");
            MenuBar.LoadStart();
            // The result is kept in the myLocation field; DisplayAlert is handed over for the
            // location service to call.
            myLocation = await DependencyService.Get<LocationService>().GetCurrentLocation(DisplayAlert);
            // This runs before the null check, so loading ends even without a location.
            MenuBar.LoadDone();
            if (myLocation != null)
            {
                Position position = new Position(myLocation.Latitude, myLocation.Longitude);
                // Keeps the current zoom, falling back to 0.5 km before the map has a visible
                // region.
                var distance = map.VisibleRegion == null ? Distance.FromKilometers(0.5) : map.VisibleRegion.Radius;
                // Ставим положение в центр
                MapSpan mapSpan = MapSpan.FromCenterAndRadius(position, distance);
                map.MoveToRegion(mapSpan);

                // Добавляем булавку на карту
                AddPin(position, true);
            }
        }        
    }
}
