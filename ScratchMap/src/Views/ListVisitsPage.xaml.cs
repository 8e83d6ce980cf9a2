/*
 * Shows a page listing the user's saved visits, grouped by country and then by city, with an ad
 * banner shown only after a configured start time. Each time the page appears, it logs an
 * analytics event, loads the visits with the Me filter and rebuilds the list. Choosing a visit
 * closes this page and hands the visit to the root main page to open.
 */
using ScratchMap.Infrastructure;
using ScratchMap.Models;
using ScratchMap.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ScratchMap.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListVisitsPage : ContentPage
    {
        VisitService visitService;
        IFirebaseAnalyticsService firebaseService;

        /// <summary>
        /// Gets both dependencies from DependencyService, so the page can be built without
        /// arguments.
        /// </summary>
        public ListVisitsPage() : this(DependencyService.Get<VisitService>(), DependencyService.Get<IFirebaseAnalyticsService>())
        {
        }

        public ListVisitsPage(VisitService service, IFirebaseAnalyticsService firebaseService)
        {
            InitializeComponent();
            visitService = service;
            this.firebaseService = firebaseService;

            // Ads are set up only once the current time passes App.StartFullData; before that, all
            // three ad views are hidden. On platforms other than iOS and Android, no ad unit id is
            // set.
            if (DateTime.Now > App.StartFullData)
            {
                if (Device.RuntimePlatform == "iOS") {
                    this.adView.AdUnitId = "YOUR_IOS_AD_UNIT_ID";
                }
                else if (Device.RuntimePlatform == "Android") {
                    this.adView.AdUnitId = "YOUR_ANDROID_AD_UNIT_ID";
                }
           } else {
                this.adView.IsVisible = false;
                this.adViewLoad.IsVisible = false;
                this.adBannerView.IsVisible = false;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            firebaseService.LogEvent("ScratchMap_ListVisitsPage");
 
            MapContext model = await visitService.GetList(new FilterVisit() {
                Me = true
            });

            // OnAppearing runs on every return to the page, so old rows are cleared first to avoid
            // duplicates.
            lstVisits.Children.Clear();
            // Unsaved visits are dropped, and countries are ordered newest first by their latest
            // ModifyDate. For example, a country whose newest visit is from March comes before one
            // whose newest visit is from January.
            var countries = model.Me.Where(v => v.IsSaved).GroupBy(f => f.Country).Select(v => new {
                Name = v.Key?.Trim(),
                ModifyDate = v.Max(m => m.ModifyDate),
                Visits = v
            }).ToList().OrderByDescending(d => d.ModifyDate);
            foreach (var country in countries) {
                // The country header gets the average Rating of its saved visits.
                lstVisits.Children.Add(new UserControl.CountryView(country.Name, country.Visits.Select(r => r.Rating).Average()));

                // Within a country, cities keep the order in which they first appear.
                var cities = country.Visits.GroupBy(d => d.City).Select(v => new {
                    Name = v.Key?.Trim(),
                    ModifyDate = v.Max(m => m.ModifyDate),
                    Visits = v.ToList()
                });
                foreach (var city in cities.ToList()) {
                    lstVisits.Children.Add(new UserControl.CityView(city.Name, city.Visits, OpenVisit));
                }
            }
            // The empty message checks every visit in Me, saved or not.
            if (!model.Me.Any()) {
                lstVisits.Children.Add(new Label {
                    Text = Localization.Resources.EmptyList,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 18
                });
            }
        }

        async System.Threading.Tasks.Task<bool> OpenVisit(VisitCard visit)
        {
            firebaseService.LogEvent("ScratchMap_OpenVisit");
            await Navigation.PopAsync();
            // Pops first so the main page is showing, then assumes MainPage is a NavigationPage
            // whose root is MainPage.
            await ((MainPage)(App.Context.MainPage as NavigationPage).RootPage).OpenVisit(visit);

            return true;
        }

        async void ActionBar_BackClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
