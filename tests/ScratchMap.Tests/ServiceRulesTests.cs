/*
 * Checks service rules on a fresh database per test, without the phone screens. It covers how
 * UserService stores filter flags, tag bits and friend codes, and how LocationService puts its
 * single point on a map. It also covers how VisitService.TagEdit changes tag bits, which tables
 * GetList reads for a filter, and the distance at which GetMapRecommendation matches. Map work
 * runs on the UI thread through AppFixture.OnUi, and AppFixture.Until polls for state the map
 * updates later.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ScratchMap.Data;
using ScratchMap.Data.Model;
using ScratchMap.Models;
using ScratchMap.Services;
using Xamarin.Forms.Maps;
using Xunit;

namespace ScratchMap.Tests
{
    /// <summary>
    /// The rules of the services, each on a database file of its own.
    /// </summary>
    [Collection("app")]
    public class ServiceRulesTests
    {
        /// <summary>
        /// A new temporary folder on every call, so no test sees another's rows.
        /// </summary>
        static SQLDatabase FreshDatabase() => AppFixture.OpenDatabase(Directory.CreateTempSubdirectory("scratchmap").FullName);

        [Fact]
        public async Task UserService_Filters_KeepTypeFlagsTagBitsAndFriends()
        {
            var users = new UserService(FreshDatabase(), new RestService());
            // On an empty database SetFilter returns Me false; GetFilter then shows me and world
            // on and friends off.
            Assert.False((await users.SetFilter("me", true)).Me);

            var filter = await users.GetFilter();
            Assert.True(filter.Me && filter.World && !filter.Shared);
            filter = await users.SetFilter("friends", true);
            filter = await users.SetFilter("me", false);
            Assert.True(!filter.Me && filter.World && filter.Shared);

            // Tags are bits of TagID: food 8 and photo 4 give 12, and dropping food leaves 4.
            await users.SetFilter(TagEnum.food, true);
            Assert.Equal(12, (await users.SetFilter(TagEnum.photo, true)).TagID);
            Assert.Equal(4, (await users.SetFilter(TagEnum.food, false)).TagID);

            // The caller passes the current code list and gets it back with the code added or
            // removed.
            await users.SetFilter(filter.FilterCodes.ToList(), "aaaa1111", true);
            filter = await users.SetFilter((await users.GetFilter()).FilterCodes.ToList(), "bbbb2222", true);
            Assert.Equal(new[] { "aaaa1111", "bbbb2222" }, filter.FilterCodes.OrderBy(c => c));
            filter = await users.SetFilter(filter.FilterCodes.ToList(), "aaaa1111", false);
            Assert.Equal(new[] { "bbbb2222" }, filter.FilterCodes);

            // The one-code overload narrows the filter to that friend: shared on, me and world
            // off, tags cleared.
            await users.SetFilter("aaaa1111");
            filter = await users.GetFilter();
            Assert.True(filter.Shared && !filter.Me && !filter.World);
            Assert.Equal(0, filter.TagID);
            Assert.Equal(new[] { "aaaa1111" }, filter.FilterCodes);
        }

        [Fact]
        public async Task LocationService_ShowsAndRemovesTheOnePointOnAMap()
        {
            var service = new LocationService();
            service.Cancel();
            // The map is built and changed on the UI thread.
            var map = await AppFixture.OnUi(() => new Map(new MapSpan(new Position(0, 0), 1, 1)));
            await AppFixture.OnUi(() =>
            {
                map.Pins.Add(new Pin { Label = "old" });
                // ShowPointOnMap clears earlier pins, leaves one labelled Point and moves the
                // region to the location.
                service.ShowPointOnMap(new CurrentLocation { Latitude = 49.84, Longitude = 24.03 }, map, "");
                return 0;
            });
            // The region moves after the call returns, so Until polls for it.
            AppFixture.Until(() => map.VisibleRegion?.Center == new Position(49.84, 24.03));
            var pin = Assert.Single(map.Pins);
            Assert.Equal("Point", pin.Label);
            service.RemovePointOnMap(pin, map);
            Assert.Empty(map.Pins);

            await AppFixture.OnUi(() =>
            {
                // With no location the map centres on 50.45, 30.52333 and adds no pin.
                service.ShowPointOnMap(null, map, "");
                return 0;
            });
            AppFixture.Until(() => map.VisibleRegion.Center == new Position(50.45, 30.52333));
            Assert.Empty(map.Pins);
        }

        [Fact]
        public async Task VisitService_TagEdit_SetsAndClearsBitsAndMarksForSync()
        {
            var db = FreshDatabase();
            var visits = new VisitService(db, new RestService());
            var id = Guid.NewGuid();
            // Starts with bit 1 (interesting) set and marked synced.
            await db.InsertAsync(new Visit { VisitID = id, TagID = 1, IsSync = true });

            await visits.TagEdit(id, TagEnum.food, true);
            var visit = await db.GetItemAsync<Visit>(v => v.VisitID == id);
            // 1 | 8 = 9, and IsSync drops so the next sync sends the change.
            Assert.Equal(9, visit.TagID);
            Assert.False(visit.IsSync);
            await visits.TagEdit(id, TagEnum.interesting, false);
            Assert.Equal(8, (await db.GetItemAsync<Visit>(v => v.VisitID == id)).TagID);
        }

        [Fact]
        public async Task VisitService_GetList_LoadsWhatTheFilterShows()
        {
            var db = FreshDatabase();
            var visits = new VisitService(db, new RestService());
            await db.InsertAsync(new Visit { VisitID = Guid.NewGuid(), Rating = 2, City = "Київ" });
            await db.InsertAsync(new WorldVisit { WorldVisitID = Guid.NewGuid(), Rating = -1, TagID = 4 });
            await db.InsertAsync(new SharedVisit { SharedVisitID = Guid.NewGuid(), Code = "c0de0001" });
            await db.InsertAsync(new Recommendation { MapRecommendationID = Guid.NewGuid(), Label = "Собор" });

            var mine = await visits.GetList(new FilterVisit { Me = true });
            Assert.Equal("Київ", Assert.Single(mine.Me).City);
            Assert.Empty(mine.Worlds);
            Assert.Empty(mine.Shared);
            Assert.Empty(mine.Recommendations);

            var others = await visits.GetList(new FilterVisit { World = true, Shared = true });
            // World with Shared reads world visits, recommendations and shared visits, and the
            // world row comes back with IsRealVisit set.
            Assert.True(Assert.Single(others.Worlds).IsRealVisit);
            Assert.Equal("Собор", Assert.Single(others.Recommendations).Label);
            Assert.Equal("c0de0001", Assert.Single(others.Shared).Code);
        }

        [Fact]
        public async Task VisitService_GetMapRecommendation_ReachesOnlyWithin222Metres()
        {
            var db = FreshDatabase();
            var visits = new VisitService(db, new RestService());
            var id = Guid.NewGuid();
            await db.InsertAsync(new Recommendation { MapRecommendationID = id, Latitude = 50.45, Longitude = 30.52 });

            // At 1112.9 m per 0.01° of latitude, 0.0021° north is about 234 m and 0.0019° about
            // 211 m, either side of 222 m.
            Assert.Null(await visits.GetMapRecommendation(new Position(50.4521, 30.52)));
            Assert.False((await db.GetItemAsync<Recommendation>(r => true)).IsDone);
            Assert.Equal(id, await visits.GetMapRecommendation(new Position(50.4519, 30.52)));
            // A match marks the recommendation done; the miss before left it untouched.
            Assert.True((await db.GetItemAsync<Recommendation>(r => true)).IsDone);
        }
    }
}
