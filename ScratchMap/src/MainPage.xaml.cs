/*
 * Shows the user's own visits, friends' shared visits and world visits as circles on a map,
 * grouping nearby points so that the number of circles follows the zoom level. On first appearance
 * it loads the saved filter, draws the map from the local visit list, centers the map and builds
 * the filter controls. It also starts a background sync and, when that returns true, reloads and
 * redraws. Region changes, friend filter taps and that post-sync reload all funnel through
 * BuildVisits, which clears and redraws the circles from the shared mapContext and filterVisits
 * state under a static lock. Map clicks and the add button place a temporary generic pin and open
 * a visit panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ScratchMap.Data.Model;
using ScratchMap.Infrastructure;
using ScratchMap.Models;
using ScratchMap.Services;
using ScratchMap.UserControl;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ScratchMap
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Services come in through the three-argument constructor; the parameterless one resolves
        /// them from DependencyService.
        /// </summary>
        private readonly VisitService visitService;
        private readonly UserService userService;
        private readonly IFirebaseAnalyticsService firebaseService;

        /// <summary>
        /// Holds the Me, Shared, Worlds and Recommendations lists that BuildVisits reads. It starts
        /// as an empty MapContext, so code running before the first load sees empty lists; every
        /// filter change replaces it with a fresh GetList result.
        /// </summary>
        private MapContext mapContext;
        private CurrentLocation myLocation;
        private Guid? CurrentVisitID = null;
        /// <summary>
        /// Current filter state, loaded in OnAppearing and replaced by the result of SetFilter when
        /// a friend label is tapped.
        /// </summary>
        private FilterVisit filterVisits;
        /// <summary>
        /// Tag filter the recommendation pins were last built for, so BuildVisits rebuilds pins
        /// only when the tag changes.
        /// </summary>
        private int lastTagID = 0;

        /// <summary>
        /// Static, so rebuilds triggered by region changes, filter taps and the post-sync reload
        /// run one at a time.
        /// </summary>
        public static object locker = new object();


        /// <summary>
        /// Chains to the three-argument constructor first, so InitializeComponent has already
        /// created adView and map before they are touched here. After App.StartFullData the banner
        /// gets a per-platform ad unit, and other platforms get none; before that date all three ad
        /// views are hidden.
        /// </summary>
        public MainPage():this(DependencyService.Get<VisitService>(), DependencyService.Get<UserService>(), DependencyService.Get<IFirebaseAnalyticsService>())
        {
            if (DateTime.Now > App.StartFullData)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    adView.AdUnitId = "<IOS_AD_UNIT_ID>";
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    adView.AdUnitId = "<ANDROID_AD_UNIT_ID>";
                }
            }
            else
            {
                adView.IsVisible = false;
                adViewLoad.IsVisible = false;
                adBannerView.IsVisible = false;
            }

            // BuildVisits adds recommendation pins to both CustomPins and Pins, so this list must
            // exist before the first rebuild.
            map.CustomPins = new List<UserControl.CustomPin>();
            
        }
        
        /// <summary>
        /// Visible radius in meters at the last rebuild. Starting at 1 makes the first real region
        /// read as a huge zoom-out: a 500 m radius gives (1 - 500) * 100 = -49900 percent, so that
        /// first region triggers a rebuild.
        /// </summary>
        double zoomMeters = 1;
        public MainPage(VisitService visitService, UserService userService, IFirebaseAnalyticsService firebaseService)
        {
            InitializeComponent();

            this.firebaseService = firebaseService;

            this.visitService = visitService;
            this.userService = userService;
            mapContext = new MapContext();

            map.MapClicked += Map_MapClicked;
        }

        private void Map_MapClicked(object sender, MapClickedEventArgs e)
        {
            // Only AddPin adds a non-custom pin, so a click while that temporary pin is shown, or
            // while the filter panel is open, acts as a dismiss: it calls Clear and places
            // nothing.
            if (map.Pins.Any(r => !(r is CustomPin)) || boxFilters.IsVisible)
            {
                Clear();
                return;
            }
            AddPin(e.Position, true);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // App.IsLoadMainPage lets the load run once per app run; later appearances only run
            // base.OnAppearing.
            if (App.IsLoadMainPage == true)
                return;
            App.IsLoadMainPage = true;

            firebaseService.LogEvent("ScratchMap_MainPage");

            filterVisits = await userService.GetFilter();
            mapContext = await visitService.GetList(filterVisits);
            // Sync is started without awaiting, so the map is drawn from the local list first; its
            // bool result decides later whether to reload.
            var syncTask = visitService.Sync();
            
            // BuildVisits returns early while VisibleRegion is null, so this first draw may add
            // nothing; the region handler subscribed below redraws once the map has a region.
            BuildVisits();

            await LoadDefaultLocation();
            // Removing before adding keeps exactly one handler attached.
            map.PropertyChanged -= CustomMap_PropertyChanged;
            map.PropertyChanged += CustomMap_PropertyChanged;

            BuildFilterControl();
            if (await syncTask)
            {
                mapContext = await visitService.GetList(filterVisits);
                BuildVisits();
            }

            // Runs on the thread pool and is awaited, so the page is already drawn when errors are
            // sent.
            await Task.Run(async () => await userService.SendErrorList());
        }


        private async void BuildFilterControl()
        {
            // Each type image switches to its _dis source when that filter is off; tag images come
            // from GetTagSource.
            filterTypeMe.Source = filterVisits.Me ? "me" : "me_dis";
            filterTypeFriends.Source = filterVisits.Shared ? "friends" : "friends_dis";
            filterTypeWorlds.Source = filterVisits.World ? "words" : "words_dis";

            filterInteresting.Source = GetTagSource(filterVisits.TagID, TagEnum.interesting);
            filterChild.Source = GetTagSource(filterVisits.TagID, TagEnum.child);
            filterPhoto.Source = GetTagSource(filterVisits.TagID, TagEnum.photo);
            filterFood.Source = GetTagSource(filterVisits.TagID, TagEnum.food);
            filterHotel.Source = GetTagSource(filterVisits.TagID, TagEnum.hotel);
            filterShop.Source = GetTagSource(filterVisits.TagID, TagEnum.shop);

            var shareds = await userService.GetShared();
            filterListFriends.Children.Clear();
            var textColorDis = Color.FromHex("#C6C6C6");
            foreach (var f in shareds)
            {
                // A friend counts as active when their code is in FilterCodes; active labels are
                // black, inactive grey, and the name falls back to the code.
                var friend = filterVisits.FilterCodes.Contains(f.Code);
                var r = new Label()
                {
                    TextColor = Color.White,
                    Text = String.IsNullOrEmpty(f.Name) ? f.Code : f.Name,
                    FontSize = 16,
                    Padding = 7,
                    Margin = 3,
                    BackgroundColor = friend ? Color.Black : textColorDis,
                    ClassId = f.Code
                };

                var tap = new TapGestureRecognizer();
                tap.Tapped += async (s, e) =>
                {
                    var label = (Label)s;
                    // The label's ClassId carries the friend code, and each tap toggles it. The
                    // color changes before the awaits so the tap shows at once; SetFilter gets a
                    // copy of the codes and returns the new filter, which then drives the reload
                    // and redraw.
                    var activateFilter = !filterVisits.FilterCodes.Contains(label.ClassId);
                    label.BackgroundColor = activateFilter ? Color.Black : textColorDis;
                    filterVisits = await userService.SetFilter(filterVisits.FilterCodes.ToList(), label.ClassId, activateFilter);                    
                    mapContext = await visitService.GetList(filterVisits);
                    BuildVisits();
                };

                r.GestureRecognizers.Add(tap);

                filterListFriends.Children.Add(r);
            }
            // The friend list is visible only while the shared filter is on.
            filterListFriends.IsVisible = filterVisits.Shared;
        }

        private void BuildVisits()
        {
            // Without a visible region neither the grouping distance nor the circle radius can be
            // computed.
            if (map.VisibleRegion == null)
                return;
            lock (locker)
            {
                map.MapElements.Clear();

                var distance = SquareVisible();
                // Grouping distance is one eleventh of the center-to-edge distance: with 33 km
                // from the center to the right edge, points within 3 km of a seed merge into one
                // circle.
                var distanceMeters = distance.Meters / 11;

                if (filterVisits.World)
                {
                    // Greedy grouping: the first remaining point seeds a group, and every
                    // remaining point within distanceMeters joins it, including the seed itself at
                    // distance 0. One circle is drawn for the group and all its points are
                    // removed. Points that fail the tag filter are dropped one at a time. The same
                    // loop runs for shared and own visits.
                    var stackWorlds = mapContext.Worlds.ToList();
                    while (stackWorlds.Count > 0)
                    {
                        if (!CheckFilterTag(filterVisits.TagID, stackWorlds[0].TagID))
                        {
                            stackWorlds.Remove(stackWorlds[0]);
                            continue;
                        }

                        var currentPoint = new Position(stackWorlds[0].Latitude, stackWorlds[0].Longitude);
                        var points = stackWorlds.Where(pp => Distance.BetweenPositions(new Position(pp.Latitude, pp.Longitude), currentPoint).Meters <= distanceMeters).ToArray();
                        // World circles use white layer 1 when the user has own visits and the own
                        // or shared filter is on; otherwise they use rating colors.
                        BuildCircles(points, mapContext.Me.Count > 0 && (filterVisits.Me || filterVisits.Shared) ? 1 : 0);
                        points.ForEach(row => stackWorlds.Remove(row));
                    }

                    // Recommendation pins are cleared and rebuilt only when the tag changes; a
                    // change to tag 0 clears them and adds none.
                    if (lastTagID != filterVisits.TagID)
                    {
                        map.Pins.Clear();
                        map.CustomPins.Clear();
                    }
                    if (filterVisits.TagID > 0 && lastTagID != filterVisits.TagID)
                    {
                        foreach (var row in mapContext.Recommendations)
                        {
                            if (CheckFilterTag(filterVisits.TagID, row.TagID))
                            {
                                var pin = new UserControl.CustomPin()
                                {
                                    Type = PinType.Place,
                                    Position = new Position(row.Latitude, row.Longitude),
                                    Label = row.Label,
                                    Address = row.Address,
                                    Name = row.Name,
                                    Url = row.Url,
                                    IsDone = row.IsDone
                                };
                                map.CustomPins.Add(pin);
                                map.Pins.Add(pin);
                            }
                        }
                    }
                    lastTagID = filterVisits.TagID;
                }
                else if (map.CustomPins.Any())
                {
                    map.Pins.Clear();
                    map.CustomPins.Clear();
                    // The pins are gone, so turning the world filter on again rebuilds them.
                    lastTagID = 0;
                }

                //Посещения
                if (filterVisits.Shared)
                {
                    var stackShareds = mapContext.Shared.ToList();
                    while (stackShareds.Count > 0)
                    {
                        if (!CheckFilterTag(filterVisits.TagID, stackShareds[0].TagID))
                        {
                            stackShareds.Remove(stackShareds[0]);
                            continue;
                        }
                        // With friend codes selected, only those friends' visits are grouped; an
                        // empty code list shows every shared visit that passes the tag filter.
                        if (filterVisits.FilterCodes.Count > 0 && !filterVisits.FilterCodes.Contains(stackShareds[0].Code))
                        {
                            stackShareds.Remove(stackShareds[0]);
                            continue;
                        }
                        var currentPoint = new Position(stackShareds[0].Latitude, stackShareds[0].Longitude);
                        var points = stackShareds.Where(pp => Distance.BetweenPositions(new Position(pp.Latitude, pp.Longitude), currentPoint).Meters <= distanceMeters).ToArray();
                        // Shared circles turn white when own visits are shown as well.
                        BuildCircles(points, filterVisits.Me == true ? 1 : 0);
                        points.ForEach(row => stackShareds.Remove(row));
                    }
                }

                if (filterVisits.Me)
                {
                    // Newest first, so the most recently modified visit seeds each group.
                    var stackVisits = mapContext.Me.OrderByDescending(r => r.ModifyDate).ToList();
                    while (stackVisits.Count > 0)
                    {
                        if (!CheckFilterTag(filterVisits.TagID, stackVisits[0].TagID))
                        {
                            stackVisits.Remove(stackVisits[0]);
                            continue;
                        }
                        var currentPoint = new Position(stackVisits[0].Latitude, stackVisits[0].Longitude);
                        var points = stackVisits.Where(pp => Distance.BetweenPositions(new Position(pp.Latitude, pp.Longitude), currentPoint).Meters <= distanceMeters).ToArray();

                        BuildCircles(points);
                        points.ForEach(row => stackVisits.Remove(row));
                    }
                }
            }
        }

        /// <summary>
        /// Returns (stroke, fill). The fill gets a two-hex-digit alpha prefix: on layer 1 it comes
        /// from Helper.GetAlpha by rating, on layer 2 it is a fixed 88, and otherwise a fixed 99 is
        /// placed over Helper.GetColor's rating color. Layers 1 and 2 draw a white stroke.
        /// </summary>
        private (Color, Color) GetColor(double rating, int layer)
        {
            if (layer == 1)
            {
                var alpha = Helper.GetAlpha(rating);
                var hex = "ffffff";
                return (Color.FromHex("#" + hex), Color.FromHex("#" + alpha + hex));
            }
            else if (layer == 2)
            {
                var hex = "ffffff";
                return (Color.FromHex("#" + hex), Color.FromHex("#88" + hex));
            }
            else
            {
                var hex = Helper.GetColor(rating);
                return (Color.FromHex("#" + hex), Color.FromHex("#99" + hex));
            }
        }


        /// <summary>
        /// A filter tag of 0 disables tag filtering. Otherwise a mark passes if it shares any of
        /// the six flags with the filter: a filter of interesting|food against a mark of food|shop
        /// passes on food. A null or 0 mark tag fails.
        /// </summary>
        private bool CheckFilterTag(int filterTagID, int? tagID)
        {
            if (filterTagID == 0)
                return true;

            if (tagID == null || tagID == 0)
                return false;

            var filterData = (TagEnum)filterTagID;
            var markData = (TagEnum)tagID.Value;

            if (filterData.HasFlag(TagEnum.interesting) && markData.HasFlag(TagEnum.interesting))
                return true;
            if (filterData.HasFlag(TagEnum.child) && markData.HasFlag(TagEnum.child))
                return true;
            if (filterData.HasFlag(TagEnum.photo) && markData.HasFlag(TagEnum.photo))
                return true;
            if (filterData.HasFlag(TagEnum.food) && markData.HasFlag(TagEnum.food))
                return true;
            if (filterData.HasFlag(TagEnum.hotel) && markData.HasFlag(TagEnum.hotel))
                return true;
            if (filterData.HasFlag(TagEnum.shop) && markData.HasFlag(TagEnum.shop))
                return true;

            return false;
        }
        /// <summary>
        /// Each circle sits at the mean position of its points and takes their mean rating. From
        /// BuildVisits, points always holds at least its seed, so the divisions have a nonzero
        /// length. Radius is a tenth of the visible radius, so circles scale with zoom, and stroke
        /// width grows with the square root of the count: 10 points give sqrt(100) = 10.
        /// </summary>
        private void BuildCircles(PointMapElement[] points, int layer = 0)
        {
            double rating = 0;
            double latitude = 0;
            double longitude = 0;
            points.ForEach(pp =>
            {
                rating = rating + pp.Rating;
                latitude = latitude + pp.Latitude;
                longitude = longitude + pp.Longitude;
            });

            var (strokeColor, fillColor) = GetColor(rating / points.Length, layer);

            var radius = map.VisibleRegion.Radius.Meters / 10;
            var circle = new Circle()
            {
                Center = new Position(latitude / points.Length, longitude / points.Length),
                Radius = new Distance(radius),
                StrokeColor = strokeColor,
                StrokeWidth = (float)Math.Sqrt(10 * points.Length),
                FillColor = fillColor,
            };
            map.MapElements.Add(circle);
        }


        /// <summary>
        /// Distance from the region center to its right edge along the center's latitude.
        /// Longitudes past 180 wrap by 360: a center at 170 with a 30-degree span gives 170 + 15 =
        /// 185, which wraps to -175.
        /// </summary>
        private Distance SquareVisible()
        {
            if (map.VisibleRegion == null)

                return Distance.FromKilometers(300);

            var len = map.VisibleRegion.LongitudeDegrees / 2;
            var lng = map.VisibleRegion.Center.Longitude + len;
            if (lng > 180)
                lng = lng - 180 - 180;
            return Distance.BetweenPositions(map.VisibleRegion.Center, new Position(map.VisibleRegion.Center.Latitude, lng));
        }
        private void CustomMap_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CustomMap.VisibleRegion) && map.VisibleRegion != null)
            {
                var radius = map.VisibleRegion.Radius;

                var changePercent = (1 - (radius.Meters / zoomMeters)) * 100;

                // The visits are only rebuilt when the visible radius has changed by more than
                // 4.5% since the last rebuild. For example, with zoomMeters at 1000 and a new
                // radius of 1050, changePercent is -5, so the map is redrawn and 1050 becomes the
                // new reference.
                if (changePercent < -4.5 || changePercent > 4.5)
                {
                    zoomMeters = radius.Meters;
                    BuildVisits();
                }
            }
        }
        private async Task LoadDefaultLocation()
        {
            // Like IsLoadMainPage, this flag limits centering to once per app run.
            if (App.IsLoadDefaultLocation == true)
                return;
            App.IsLoadDefaultLocation = true;

            myLocation = await DependencyService.Get<LocationService>().GetCurrentLocation();
            // LoadDone runs whether or not a location was found.
            MenuBar.LoadDone();

            if (myLocation != null)
            {
                firebaseService.LogEvent("ScratchMap_GetLocation_True");
                // Keeps the current zoom when the map already has a region; otherwise the map
                // opens at 0.5 km.
                var span = MapSpan.FromCenterAndRadius(new Position(myLocation.Latitude, myLocation.Longitude), map.VisibleRegion == null ? Distance.FromKilometers(0.5) : map.VisibleRegion.Radius);
                map.MoveToRegion(span);
            }
            else
            {
                firebaseService.LogEvent("ScratchMap_GetLocation_False");
                // Without a device location, the map centers on the first own visit if there is
                // one, else on this fixed position.
                var myLocationDefault = new Position(50.450001, 30.523333);
                if (mapContext.Me.Any())
                {
                    myLocationDefault = new Position(mapContext.Me[0].Latitude, mapContext.Me[0].Longitude);
                }
                var span = MapSpan.FromCenterAndRadius(myLocationDefault, map.VisibleRegion == null ? Distance.FromKilometers(0.5) : map.VisibleRegion.Radius);
                map.MoveToRegion(span);
            }
        }


        //Menu

        private async void MenuBar_AddClicked(object sender, EventArgs e)
        {
            Clear();
            var currentLocation = await DependencyService.Get<LocationService>().GetCurrentLocation();
            // With no location available, nothing happens beyond Clear.
            if (currentLocation != null)
            {
                var myLocation = new Position(currentLocation.Latitude, currentLocation.Longitude);
                var span = MapSpan.FromCenterAndRadius(myLocation, map.VisibleRegion == null ? Distance.FromKilometers(0.5) : map.VisibleRegion.Radius);
                map.MoveToRegion(span);
                // isEdit is false here, so the editing panel opens rather than the rating panel.
                AddPin(myLocation, false);
            }
        }


        /// <summary>
        /// Clear runs first, so only one temporary pin exists at a time. A map click passes true
        /// and opens the rating box; the add button passes false and opens the editing box.
        /// </summary>
        private void AddPin(Position position, bool isEdit)
        {
            Clear();
            var pin = new Pin
            {
                Label = "",
                Address = "",
                Type = PinType.Generic,
                Position = position
            };

            pin.MarkerClicked += (object sender, PinClickedEventArgs e) =>
            {
                // The pin has an empty label and address, and tapping it shows no info window.
                e.HideInfoWindow = true;
            };


            map.Pins.Add(pin);
            if (isEdit)
            {
                boxVisitRating.IsVisible = true;
            }
            else
            {
                boxVisitEditing.IsVisible = true;
            }
        }
    }
}
