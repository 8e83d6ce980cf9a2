/*
 * Event handlers on the main map page turn a temporary plain pin into a rated visit, open a visit
 * for editing, change its tags, delete it, and toggle the visit filters. Markers of saved visits
 * are CustomPin instances, while the single temporary pin is a plain Pin, which lets ClearPins
 * remove it without touching saved markers. CurrentVisitID is set by OpenVisit and read by the
 * remove and tag handlers, so those only act after a visit has been opened. The filter handlers
 * save the new filter through userService, reload mapContext from visitService with it, and redraw
 * via BuildVisits.
 */
using ScratchMap.Infrastructure;
using ScratchMap.Localization;
using ScratchMap.Models;
using ScratchMap.Services;
using ScratchMap.UserControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ScratchMap
{
    public partial class MainPage : ContentPage
    {
        private void RatingButton_Clicked(object sender, EventArgs e)
        {
            // The rating applies to the first plain pin, which is the temporary marker the user
            // placed; if none exists, nothing is saved and the panels are only cleared.
            firebaseService.LogEvent("ScratchMap_Rating_Add");
            var pin = this.map
                .Pins
                .Where(r => (r as CustomPin) == null)
                .FirstOrDefault();

            if (pin != null)
            {
                // The button's ClassId carries the rating as an integer; int.Parse throws if it is
                // not numeric.
                var rating = int.Parse(((ImageButton)sender).ClassId);

                // A VisitCard array is assigned to a PointMapElement array, so the new circle is
                // drawn at once, before the save below has finished.
                PointMapElement[] circle = new VisitCard[] {
                    new VisitCard()
                    {
                        Latitude = pin.Position.Latitude,
                        Longitude = pin.Position.Longitude,
                        Rating = rating
                    },
                };
                BuildCircles(circle, 0);

                // Distance check and save run off the UI thread; adding and opening the new visit
                // have to return to the main thread because they touch the visit list, map and
                // view elements.
                Task.Run(async () =>
                {
                    // The position is read inside the background task, after Clear at the end of
                    // this handler has already removed the pin from the map; the Pin object itself
                    // is still held by the closure.
                    Position position = pin.Position;
                    bool isRealVisit = await IsRealVisit(position);
                    var newVisit = await visitService.Set(position, rating, isRealVisit);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        mapContext.Me.Add(newVisit);
                        await OpenVisit(newVisit);
                    });
                });
            }

            // Clear runs without waiting for the background save, so the rating box closes
            // immediately.
            Clear();
        }

        private void Clear()
        {
            this.CurrentVisitID = null;
            this.boxVisitRating.IsVisible = false;
            this.boxVisitEditing.IsVisible = false;
            this.boxFilters.IsVisible = false;
            ClearPins();
        }

        private void ClearPins()
        {
            // Iterating backwards keeps the indices of the pins not yet checked valid while pins
            // are removed.
            for (int i = this.map.Pins.Count - 1; i >= 0; i--)
            {
                if (this.map.Pins[i] as CustomPin == null)
                {
                    this.map.Pins.Remove(this.map.Pins[i]);
                }
            }
        }

        /// <summary>
        /// Without a known location the answer is false and no new fix is requested. A cached
        /// location that is too far away is refreshed once and tested again, and the refreshed
        /// value replaces this.myLocation for later calls.
        /// </summary>
        private async Task<bool> IsRealVisit(Position position)
        {
            bool isRealVisit = false;
            if (this.myLocation != null)
            {
                var distance = Distance.BetweenPositions(
                    position,
                    new Position(this.myLocation.Latitude, this.myLocation.Longitude));
                // The distance must be strictly below VisitService.RealVisitMeters; a distance
                // exactly equal to it does not count.
                if (distance.Meters < VisitService.RealVisitMeters)
                {
                    isRealVisit = true;
                }
                else
                {
                    this.myLocation = await DependencyService.Get<LocationService>().GetCurrentLocation(null);
                    if (this.myLocation != null)
                    {
                        distance = Distance.BetweenPositions(
                            position,
                            new Position(this.myLocation.Latitude, this.myLocation.Longitude));
                        if (distance.Meters < VisitService.RealVisitMeters)
                        {
                            isRealVisit = true;
                        }
                    }
                }
            }

            return isRealVisit;
        }

        /// <summary>
        /// The map is centred on the visit with a 0.2 km radius and only this visit's plain pin is
        /// left. CurrentVisitID is set and the editing panel's labels and tag images are filled.
        /// The method runs synchronously and returns a completed task.
        /// </summary>
        public Task OpenVisit(VisitCard visit)
        {
            firebaseService.LogEvent("ScratchMap_OpenVisit_Main");

            var position = new Position(visit.Latitude, visit.Longitude);
            var mapSpan = MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(0.2));
            this.map.MoveToRegion(mapSpan);
            this.ClearPins();
            this.AddPin(position, false);

            this.CurrentVisitID = visit.VisitID;

            this.lblNameVisitEditing.Text = visit.FullAddress;
            this.tagInteresting.Source = GetTagSource(visit.TagID, TagEnum.interesting);
            this.tagChild.Source = GetTagSource(visit.TagID, TagEnum.child);
            this.tagPhoto.Source = GetTagSource(visit.TagID, TagEnum.photo);
            this.tagFood.Source = GetTagSource(visit.TagID, TagEnum.food);
            this.tagHotel.Source = GetTagSource(visit.TagID, TagEnum.hotel);
            this.tagShop.Source = GetTagSource(visit.TagID, TagEnum.shop);

            // Exactly one of the three rating views is shown: negative, zero or positive.
            this.viewVisitMinus.IsVisible = visit.Rating < 0;
            this.viewVisitAverage.IsVisible = visit.Rating == 0;
            this.viewVisitPlus.IsVisible = visit.Rating > 0;
            this.viewVisitIsRealVisit.IsVisible = visit.IsRealVisit;

            visitService.Sync(false);

            return Task.CompletedTask;
        }

        private string GetTagSource(int tagID, TagEnum tag)
        {
            // TagID is read as a bit set; if every bit of the tag is set, the tag name is returned
            // as the image, otherwise the name with "_dis". For example, food with its bit clear
            // gives "food_dis".
            return ((TagEnum)tagID).HasFlag(tag) ? tag.ToString() : tag.ToString() + "_dis";
        }

        private async void Remove_Clicked(object sender, EventArgs e)
        {
            firebaseService.LogEvent("ScratchMap_Remove_Clicked");
            var answer = await this.DisplayAlert("", Localization.Resources.DeleteMessage, Localization.Resources.OK, Localization.Resources.Cancel);
            if (answer)
            {
                if (CurrentVisitID.HasValue)
                {
                    // The visit is looked up in the local list before deleting; if it is absent,
                    // no delete call is made but the panels are still cleared and visits redrawn.
                    var item = mapContext.Me.Where(v => v.VisitID == CurrentVisitID).FirstOrDefault();
                    if (item != null)
                    {
                        var result = await visitService.Delete(CurrentVisitID.Value);
                        // A non-empty string from Delete is shown as an error message, yet the
                        // item is still removed from the local list afterwards.
                        if (!String.IsNullOrEmpty(result))
                        {
                            await this.DisplayAlert(Localization.Resources.Error, result, Localization.Resources.OK);
                        }
                        mapContext.Me.Remove(item);
                    }
                    Clear();
                    BuildVisits();
                }
            }
        }

        private async void TagEdit_Clicked(object sender, EventArgs e)
        {
            firebaseService.LogEvent("ScratchMap_TagEdit");
            if (CurrentVisitID.HasValue)
            {
                var imgButton = ((ImageButton)sender);
                var tag = (TagEnum)int.Parse(imgButton.ClassId);
                // An image name ending in "_dis" means the tag is currently off, so the click
                // turns it on; the new state is then sent for the open visit.
                var state = default(bool);
                if (imgButton.Source.ToString().EndsWith("_dis"))
                {
                    imgButton.Source = tag.ToString();
                    state = true;
                }
                else
                {
                    imgButton.Source = tag.ToString() + "_dis";
                    state = false;
                }

                await visitService.TagEdit(CurrentVisitID.Value, tag, state);
            }
        }

        #region Filter
        private void MenuBar_FilterClicked(object sender, EventArgs e)
        {
            firebaseService.LogEvent("ScratchMap_MenuBar_Filter");
            // Visibility is read before Clear hides the panel, so the button toggles: an open
            // filter panel is closed, a closed one is opened.
            var isVisible = this.boxFilters.IsVisible;
            Clear();
            if (!isVisible)
            {
                this.boxFilters.IsVisible = true;
            }
        }

        private async void TypeFilter_Clicked(object sender, EventArgs e)
        {
            firebaseService.LogEvent("ScratchMap_TypeFilter");
            var imgButton = (ImageButton)sender;
            // ClassId serves both as the image name and as the filter key passed to SetFilter.
            var classID = imgButton.ClassId;
            var state = default(bool);
            if (imgButton.Source.ToString().EndsWith("_dis"))
            {
                imgButton.Source = classID;
                state = true;
            }
            else
            {
                imgButton.Source = classID + "_dis";
                state = false;
            }

            // SetFilter returns the updated filter, which is used to reload the visit list before
            // the map is redrawn.
            this.filterVisits = await userService.SetFilter(classID, state);
            this.mapContext = await visitService.GetList(this.filterVisits);
            BuildVisits();
            // The friends list is shown only while the filter has Shared set.
            this.filterListFriends.IsVisible = this.filterVisits.Shared;
        }

        private async void TagFilter_Clicked(object sender, EventArgs e)
        {
            firebaseService.LogEvent("ScratchMap_TagFilter");
            var imgButton = ((ImageButton)sender);
            // Unlike the type filter, ClassId here is an integer parsed into a TagEnum, whose name
            // forms the image source.
            var tag = (TagEnum)int.Parse(imgButton.ClassId);
            var state = default(bool);
            if (imgButton.Source.ToString().EndsWith("_dis"))
            {
                imgButton.Source = tag.ToString();
                state = true;
            }
            else
            {
                imgButton.Source = tag.ToString() + "_dis";
                state = false;
            }

            this.filterVisits = await userService.SetFilter(tag, state);
            this.mapContext = await visitService.GetList(this.filterVisits);
            BuildVisits();
        }
        #endregion
    }
}
