/*
 * Drives whole screen flows through Run, which starts the app on a data folder with a location fix
 * ("lat,lon", or empty for none), replays text commands such as "map lat lon", "tap name", "zoom
 * n", "ok" and "back", and returns each rendered screen as text. Index 0 is the start screen and
 * index i the screen after the i-th command. Assertions match that text for circles, markers,
 * bracketed button names and alerts, and some open the database in the same folder to check what
 * was stored. Runs on one folder share their stored data, so a later run sees what an earlier one
 * saved.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ScratchMap.Data.Model;
using ScratchMap.Services;
using Xunit;
using static ScratchMap.Tests.PhoneSession;

namespace ScratchMap.Tests
{
    /// <summary>
    /// The jobs of the screens, each on a phone of its own started from MainActivity, against the
    /// API server stand-in.
    /// </summary>
    [Collection("app")]
    public class PhoneTests
    {
        const string Maidan = "50.4501,30.5234";
        readonly AppFixture app;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets an empty temporary folder,
        /// shared only by the runs inside it.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("scratchmap").FullName;

        public PhoneTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void Start_CentresOnTheFixOrTheFirstVisitOrTheDefault_AndShowsStoredVisits()
        {
            // With a fix and nothing stored, the map opens on the fix; rating a tapped point in
            // Lviv stores a visit and creates the user row.
            var first = Run(app.Url, folder, Maidan, "map 49.8419 24.0315", "tap Pluse");
            Assert.StartsWith("=== MainPage\nmap: 50.4501,30.5234 radius", first[0]);
            Assert.NotNull(AppFixture.OpenDatabase(folder).GetItemAsync<UserModal>(u => true).Result);

            // Same folder, no fix: the map centres on the stored visit and draws its circle.
            var second = Run(app.Url, folder, "");
            Assert.StartsWith("=== MainPage\nmap: 49.8419,24.0315 radius", second[0]);
            Assert.Contains("circle 49.8419,24.0315", second[0]);

            // A new folder and no fix leave only the default centre.
            var fresh = Run(app.Url, Directory.CreateTempSubdirectory("scratchmap").FullName, "");
            Assert.StartsWith("=== MainPage\nmap: 50.450001,30.523333 radius", fresh[0]);
        }

        [Fact]
        public void RateATappedPlace_DrawsStoresAndOpensTheRealVisit()
        {
            var screens = Run(app.Url, folder, Maidan, "map 50.4503 30.5236", "tap Pluse");

            Assert.Matches(@"\(Minus\)\n.*\(Average\)\n.*\(Pluse\)", screens[1]);
            var opened = screens[2];
            // Rating draws a 20 m circle in the 00ff00 stroke that Helper.GetColor gives ratings
            // from 1.6 up, and opens the visit with only the chosen rating, gps and the server's
            // address.
            Assert.Contains("circle 50.4503,30.5236 radius 20 m stroke #FF00FF00", opened);
            Assert.Matches(@"\(Pluse\)\n.*\(gps\)\n", opened);
            Assert.DoesNotContain("(Minus)", opened);
            Assert.Contains("\"Майдан Незалежності, Київ, Україна\"", opened);
            Assert.True(AppFixture.OpenDatabase(folder).GetItemAsync<Visit>(v => true).Result.IsSaved);
        }

        [Fact]
        public void AddAtMyLocation_PinsTheFix_OrAlertsWithoutOne()
        {
            // Screens: 1 after add, 2 after a map tap, 3 with location off, 4 after the second
            // add, 5 after the alert is dismissed.
            var screens = Run(app.Url, folder, Maidan, "tap ic_add", "map 50.46 30.5", "gps off", "tap ic_add", "ok");

            Assert.Contains("marker 1: 50.4501,30.5234", screens[1]);
            Assert.Matches(@"\(Minus\)\n.*\(Average\)\n.*\(Pluse\)", screens[1]);
            // Without location, add turns into a loading state under an error alert; ok clears the
            // alert and restores the button.
            Assert.Contains("alert: Ошибка Device does not enabled location function", screens[4]);
            Assert.Contains("(loading...)", screens[4]);
            Assert.DoesNotContain("alert:", screens[5]);
            Assert.Contains("(ic_add)", screens[5]);
        }

        [Fact]
        public void EditingBox_TagsAndDeletesAfterTheConfirmAlert()
        {
            var screens = Run(app.Url, folder, Maidan,
                "map 50.4503 30.5236", "tap Pluse", "tap interesting_dis",
                "map 50.46 30.5", "map 50.4470 30.5220", "tap Minus", "tap ic_remove", "cancel", "tap ic_remove", "ok");

            // Tapping a name ending in _dis turns that tag on and drops the suffix.
            Assert.Contains("(interesting)", screens[3]);
            // Remove asks first: Cancel keeps the circle (screen 8), Ok removes it and closes the
            // box (screen 10).
            Assert.Contains("alert:  Вы точно хотите удалить запись? [Ок | Отмена]", screens[7]);
            Assert.Contains("circle 50.447,30.522", screens[8]);
            Assert.DoesNotContain("circle 50.447,30.522", screens[10]);
            Assert.DoesNotContain("(ic_remove)", screens[10]);
            var kept = Assert.Single(AppFixture.OpenDatabase(folder).GetItemsAsync<Visit>(v => true).Result);
            // The kept visit carries the interesting tag, bit 1 of TagID.
            Assert.Equal(1, kept.TagID);
        }

        [Fact]
        public async Task FilterPanel_TypesFriendsAndTags()
        {
            var friendKey = System.Guid.NewGuid();
            var friendVisit = new Visit { VisitID = System.Guid.NewGuid(), Latitude = 50.4593, Longitude = 30.515, Rating = -2 };
            Assert.True((await new RestService().SetVisit(new() { friendVisit }, friendKey)).Success);
            // A friend code is the first 8 characters of the device key.
            var friendCode = friendKey.ToString().Substring(0, 8);
            Run(app.Url, folder, Maidan, "map 50.4503 30.5236", "tap Pluse");
            // The friend is added and synced as the app's UserService and VisitService do.
            var db = AppFixture.OpenDatabase(folder);
            Assert.True(await new UserService(db, new RestService()).SetFriend(friendCode));
            await new VisitService(db, new RestService()).Sync(true);

            // Screens: 1 opens the filter, 2 hides the world, 3 shows friends, 4 hides own visits,
            // 5 picks the friend's code, 6 turns on food.
            var screens = Run(app.Url, folder, Maidan,
                "tap ic_filter", "tap words", "tap friends_dis", "tap me", "tap " + friendCode, "tap food_dis");

            Assert.Matches(@"\(me\)\n.*\(words_dis\)\n.*\(friends_dis\)", screens[2]);
            Assert.Equal(1, Count(screens[2], "circle "));
            Assert.Contains("circle 50.4593,30.515", screens[3]);
            // The code chip is grey until picked and black after; the pick is stored as
            // FilterFriends.
            Assert.Contains($"\"{friendCode}\" #FFFFFFFF (background #FFC6C6C6)", screens[3]);
            Assert.Contains("(me_dis)", screens[4]);
            Assert.Equal(1, Count(screens[4], "circle "));
            Assert.Contains($"\"{friendCode}\" #FFFFFFFF (background #FF000000)", screens[5]);
            Assert.Contains("circle 50.4593,30.515", screens[5]);
            Assert.Equal(friendCode, (await db.GetItemAsync<UserModal>(u => true)).FilterFriends);
            Assert.Contains("(food)", screens[6]);
            // No visit carries the food tag, so no circle is left.
            Assert.Equal(0, Count(screens[6], "circle "));
        }

        [Fact]
        public void Zoom_RegroupsTheCirclesOnlyPast4Point5Percent()
        {
            // The world's visits are left out, so only the two own circles are drawn.
            var screens = Run(app.Url, folder, Maidan, "tap ic_filter", "tap words", "map 50.46 30.5",
                "map 50.4503 30.5236", "tap Pluse", "map 50.46 30.5", "map 50.4530 30.5236", "tap Minus",
                "zoom 20000", "zoom 20500");

            // The two own circles lie about 300 m apart (latitude 50.4503 and 50.4530).
            Assert.Equal(2, Count(screens[8], "circle "));
            // At zoom 20000 they merge into one 2000 m circle; 20500 is only a 2.5% change, under
            // 4.5%, so the grouping and radius stay.
            Assert.Equal(1, Count(screens[9], "circle "));
            Assert.Contains("radius 2000 m", screens[9]);
            Assert.Contains("radius 2000 m", screens[10]);
        }

        [Fact]
        public void VisitsList_ShowsCountriesAndCities_AndOpensAVisitOnTheMap()
        {
            var screens = Run(app.Url, folder, Maidan,
                "tap ic_list", "tap ic_back",
                "map 50.4503 30.5236", "tap Pluse", "map 50.46 30.5", "map 49.8420 24.0316", "tap Minus",
                "tap ic_list", "tap Майдан Незалежності, Київ, Україна", "tap ic_list", "back");

            Assert.Contains("=== ListVisitsPage\n[1] (ic_back)\n\"Список пуст\"", screens[1]);
            // Later screens start with their command echoed, the tapped name resolved to its
            // number.
            Assert.StartsWith("> tap 1\n=== MainPage", screens[2]);
            var list = screens[8];
            // Country rows carry a number, here 0.0 for one Pluse and one Minus visit; addresses
            // group under cities in the circle colours.
            Assert.Contains("\"Україна\" #FFFFFFFF\n\"0.0\"", list);
            Assert.Contains("\"Львів\" #FFFFFFFF\n[2] \"площа Ринок, Львів, Україна\" #FFFF0000", list);
            Assert.Contains("\"Київ\" #FFFFFFFF\n[3] \"Майдан Незалежності, Київ, Україна\" #FF00FF00", list);
            // Opening an entry centres the map on the visit at 200 m and opens its box with
            // remove.
            Assert.Contains("=== MainPage\nmap: 50.4503,30.5236 radius 200 m", screens[9]);
            Assert.Matches(@"\(Pluse\)\n.*\(gps\)\n.*\(ic_remove\)\n""Майдан Незалежності, Київ, Україна""", screens[9]);
            Assert.Contains("=== MainPage", screens[11]);
        }
    }
}
