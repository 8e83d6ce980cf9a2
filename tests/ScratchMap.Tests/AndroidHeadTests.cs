using System.Linq;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Firebase.Analytics;
using Firebase.Perf;
using ScratchMap.Infrastructure;
using ScratchMap.Services;
using ScratchMap.UserControl;
using Xamarin.Forms;
using Xunit;

namespace ScratchMap.Tests
{
    /// <summary>
    /// The Android head as MainActivity joins it: its renderers and platform services.
    /// </summary>
    [Collection("app")]
    public class AndroidHeadTests
    {
        readonly AppFixture app;

        public AndroidHeadTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Searches depth-first: it returns the element itself if it is a T, otherwise the first
        /// match among its logical children in order, or null when there is none.
        /// </summary>
        static T Find<T>(Element element) where T : Element
        {
            return element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// Throws InvalidCastException if the main page is not a NavigationPage.
        /// </summary>
        static Page TopPage => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        [Fact]
        public void Start_ShowsMainPageCentredOnTheFixWithTheFilterPanelBuilt()
        {
            // StartScreen is the screen taken when the fixture started, before any test tapped,
            // and its map line shows the fix as Position formats it, 50.4501,30.5234.
            Assert.StartsWith("=== MainPage\nmap: " + AppFixture.Gps + " radius", app.StartScreen);
            var events = FirebaseAnalytics.GetInstance(null).Events.Select(e => e.Name).ToList();
            Assert.Contains("ScratchMap_MainPage", events);
            Assert.Contains("ScratchMap_GetLocation_True", events);

            var filters = app.Tap("ic_filter");
            Assert.Contains("(me)\n", filters);
            Assert.Contains("(words)\n", filters);
            Assert.Contains("(friends_dis)\n", filters);
            // Closing the panel again leaves the shared screen as the next test expects it.
            app.Tap("ic_filter");
        }

        [Fact]
        public void MapRenderer_DrawsRecommendationMarkersWithTheirInfoWindows()
        {
            // A rating beside a recommended place marks it done: its marker turns green.
            app.Do("map 50.4528 30.5145");
            app.Tap("Pluse");
            // Do("log") reads the screen anew on each poll, until ic_remove shows on it.
            AppFixture.Until(() => app.Do("log").Contains("(ic_remove)"));
            app.Tap("ic_filter");
            var tagged = app.Tap("food_dis");
            tagged = app.Tap("interesting_dis");

            Assert.Contains("\"Софійський собор\" icon marker_green", tagged);
            Assert.Contains("\"Києво-Печерська лавра\" icon marker_", tagged);
            Assert.Contains("\"Бессарабський ринок\" icon marker_red", tagged);

            var markers = tagged.Split('\n').Where(l => l.Contains("  marker ")).ToList();
            // Markers are numbered from 1 in screen order: a title on the third marker line has
            // index 2 and gives marker 3, while a missing title gives 0.
            int MarkerOf(string title) => markers.FindIndex(l => l.Contains(title)) + 1;
            app.Phone.Input("marker " + MarkerOf("Бессарабський ринок"));
            var window = app.Phone.Input("marker " + MarkerOf("Софійський собор"));
            Assert.Contains("\"Софійський собор\"", window);
            Assert.Contains("\"Володимирська вулиця, 24, Київ\"", window);
            // The tap does not wait for the download: the placeholder first, then the image.
            Assert.Matches(@"image: image_placeholder\n(.*\n)*info window, drawn again:\n  image: 74 bytes", window);
            Assert.Contains("image: image_placeholder", app.Phone.Input("marker " + MarkerOf("Бессарабський ринок")));

            app.Phone.Input("marker " + MarkerOf("Софійський собор"));
            app.Phone.Input("info");
            // Tapping "info" must start an intent whose data holds Софійський_собор and whose
            // flags are exactly NewTask.
            Assert.Contains(Android.Content.Context.StartedIntents, i => i.Data.ToString().Contains("Софійський_собор") && i.Flags == Android.Content.ActivityFlags.NewTask);

            // The world filter off and on again brings the recommendation pins back.
            Assert.DoesNotContain("  marker ", app.Tap("words"));
            Assert.Contains("\"Софійський собор\" icon marker_green", app.Tap("words_dis"));

            app.Tap("interesting");
            // Turning both filters off again undoes the taps above for later tests.
            app.Tap("food");
        }

        [Fact]
        public void Banner_ShowsTheFallbackWithNoFillAndTheAdWithOne()
        {
            Assert.Contains("ad banner <ANDROID_AD_UNIT_ID>: no ad\n(ad_banner)", app.StartScreen);
            Assert.DoesNotContain("(loading...)", app.StartScreen);

            // The ad switch is shared by the whole app, so the finally block turns it off and
            // leaves the list page whatever the asserts do.
            AdNetwork.ServeAds(true);
            try
            {
                var list = app.Tap("ic_list");
                Assert.Contains("ad banner YOUR_ANDROID_AD_UNIT_ID: ad shown", list);
                Assert.DoesNotContain("(ad_banner)", list);
                Assert.DoesNotContain("(loading...)", list);
            }
            finally
            {
                AdNetwork.ServeAds(false);
                app.Tap("ic_back");
            }

            // The banner is found and changed on the UI thread, and the log screen then shows it
            // loaded again under the new unit.
            AppFixture.OnUi(() => Find<AdMobView>(TopPage).AdUnitId = "ca-app-pub-new").Wait();
            Assert.Contains("ad banner ca-app-pub-new:", app.Do("log"));
        }

        [Fact]
        public void Interstitial_HidesTheIndicatorAndShowsALoadedAd()
        {
            var ads = DependencyService.Get<IAdInterstitialMob>();
            var failed = AppFixture.OnUi(() => new ActivityIndicator { IsVisible = true }).Result;
            // The lambda returns 0 only because OnUi takes a Func<T>, and Wait blocks until Load
            // has been called on the UI thread.
            AppFixture.OnUi(() => { ads.Load("unit-no-fill", failed); return 0; }).Wait();
            AppFixture.Until(() => !failed.IsVisible);
            Assert.DoesNotContain(InterstitialAd.Shown, ad => ad.AdUnitId == "unit-no-fill");

            AdNetwork.ServeAds(true);
            try
            {
                var loaded = AppFixture.OnUi(() => new ActivityIndicator { IsVisible = true }).Result;
                AppFixture.OnUi(() => { ads.Load("unit-fill", loaded); return 0; }).Wait();
                AppFixture.Until(() => InterstitialAd.Shown.Any(ad => ad.AdUnitId == "unit-fill"));
                Assert.False(loaded.IsVisible);
            }
            finally
            {
                AdNetwork.ServeAds(false);
            }
        }

        [Fact]
        public void Analytics_MetricsAndDeviceInfo_RecordWhatTheAppDoes()
        {
            app.Tap("ic_filter");
            app.Tap("ic_filter");
            Assert.Contains(FirebaseAnalytics.GetInstance(null).Events, e => e.Name == "ScratchMap_MenuBar_Filter");

            // First throws if no request to SyncMapVisit was measured.
            var sync = FirebasePerformance.Instance.Metrics.First(m => m.Url == app.Url + "/api/SyncMapVisit");
            Assert.True(sync.IsStarted && sync.IsStopped);
            Assert.Equal(200, sync.ResponseCode);
            Assert.Equal("POST", sync.HttpMethod);

            Assert.Equal(33, new RestService().GetDeviceInfo().AndroidVERSION);
        }
    }
}
