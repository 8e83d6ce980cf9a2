/*
 * Exercises VisitService, UserService and RestService against the fixture's API server. The cases
 * cover sending visits and getting addresses back, failed results when the server is down or
 * replies null, a tag and a deletion reaching a friend's device, and syncing friend, world and
 * recommendation data. Friend management and error reports are covered too. The services come from
 * DependencyService as the app registered them, and db opens the fixture's data folder, so
 * assertions read the rows those services write. Other devices are made by posting one visit under
 * a fresh key, and AppFixture.WithServerDown runs a call while the server cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Perf;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using ScratchMap.Data;
using ScratchMap.Data.Model;
using ScratchMap.Models;
using ScratchMap.Services;
using Xamarin.Forms;
using Xunit;
using Position = Xamarin.Forms.Maps.Position;

namespace ScratchMap.Tests
{
    /// <summary>
    /// The app's own services, as MainActivity joined them, against the API server stand-in.
    /// </summary>
    [Collection("app")]
    public class ServerTests
    {
        readonly AppFixture app;
        readonly VisitService visits = DependencyService.Get<VisitService>();
        readonly UserService users = DependencyService.Get<UserService>();
        readonly RestService rest = new RestService();
        readonly SQLDatabase db;

        public ServerTests(AppFixture app)
        {
            this.app = app;
            // Same data folder as the registered services, so reads here see their writes.
            db = AppFixture.OpenDatabase(app.DataFolder);
        }

        /// <summary>
        /// Another phone: a device the server knows through one visit; gives its friend code.
        /// </summary>
        async Task<(Guid Key, string Code)> OtherDevice(double latitude, double longitude)
        {
            var key = Guid.NewGuid();
            var visit = new Visit { VisitID = Guid.NewGuid(), Latitude = latitude, Longitude = longitude, Rating = 2 };
            // Posting one visit under a fresh key makes that device known to the server.
            Assert.True((await rest.SetVisit(new List<Visit> { visit }, key)).Success);
            // The friend code is the key's first 8 characters, the form GetSharedCode returns.
            return (key, key.ToString().Substring(0, 8));
        }

        [Fact]
        public async Task Set_SendsEveryUnsavedVisitAndTakesTheAddresses()
        {
            // Offline, the visit is stored with an empty address and IsSaved false.
            var offline = await app.WithServerDown(() => visits.Set(new Position(49.8420, 24.0316), -2, false));
            Assert.Equal("", offline.FullAddress);
            Assert.False((await db.GetItemAsync<Visit>(v => v.VisitID == offline.VisitID)).IsSaved);

            // The next online Set also sends the earlier unsaved visit, which comes back saved
            // with its Lviv address.
            var online = await visits.Set(new Position(46.4841, 30.7381), 2, true);
            Assert.Equal("Дерибасівська вулиця, Одеса, Україна", online.FullAddress);
            var resent = await db.GetItemAsync<Visit>(v => v.VisitID == offline.VisitID);
            Assert.True(resent.IsSaved);
            Assert.Equal("площа Ринок, Львів, Україна", resent.FullAddress);
        }

        [Fact]
        public async Task ServerDown_GivesAFailedResultWithTheConnectionError()
        {
            var result = await app.WithServerDown(() => rest.Sync(new List<Visit>(), Guid.NewGuid()));

            Assert.False(result.Success);
            // The error carries the socket message, and the performance metric for the unreachable
            // address records response code 556.
            Assert.Contains("Connection refused", result.Error);
            Assert.Equal(556, FirebasePerformance.Instance.Metrics.Last(m => m.Url.StartsWith("http://127.0.0.1:9/")).ResponseCode);
        }

        [Fact]
        public async Task NullReply_GivesAFailedResultWithTheStatus()
        {
            // A throwaway server on a free port that answers the sync call with JSON null.
            var server = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.MapPost("/api/SyncMapVisit", () => Results.Text("null", "application/json"));
            await server.StartAsync();
            // RestService takes its API address from this variable; the app collection keeps tests
            // from running at once, and finally restores the address so later tests reach the
            // fixture's server.
            Environment.SetEnvironmentVariable("SCRATCHMAP_API_URL", server.Urls.First());
            try
            {
                var result = await rest.Sync(new List<Visit>(), Guid.NewGuid());

                Assert.False(result.Success);
                // A null body counts as failure even with status OK.
                Assert.EndsWith("Status code OK", result.Error);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SCRATCHMAP_API_URL", app.Url);
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task TagGoesOutWithTheNextSync_AndADeletedVisitLeavesTheServer()
        {
            var own = await visits.Set(new Position(50.4470, 30.5221), 0, false);
            await visits.TagEdit(own.VisitID, TagEnum.shop, true);
            // The sync while down fails, so the tag change stays pending for the next sync.
            await app.WithServerDown(() => visits.Sync(true));
            await visits.Sync();

            var friend = await OtherDevice(50.40, 30.40);
            // Sharing own code with the friend's key lets the friend's sync list own visits.
            Assert.True((await rest.SetFriend(await users.GetSharedCode(), friend.Key)).Success);
            bool Seen(SyncApiResult r) => r.Friends.Any(f => f.Latitude == own.Latitude && f.Longitude == own.Longitude && f.TagID == (int)TagEnum.shop);
            Assert.True(Seen(await rest.Sync(new List<Visit>(), friend.Key)));

            await visits.Delete(own.VisitID);
            // Polls until the deleted visit stops appearing in the friend's sync.
            AppFixture.Until(() => !Seen(rest.Sync(new List<Visit>(), friend.Key).Result));
        }

        [Fact]
        public async Task Sync_ReplacesFriendsWorldAndRecommendations_AndKeepsDoneFlags()
        {
            var friend = await OtherDevice(50.4348, 30.5574);
            Assert.True(await users.SetFriend(friend.Code));
            // A visit beside the Lavra marks its recommendation done.
            await visits.Set(new Position(50.4349, 30.5571), 1, false);
            // Two forced syncs, then a plain call that returns false.
            await visits.Sync(true);
            await visits.Sync(true);
            Assert.False(await visits.Sync());

            var recommendations = await db.GetItemsAsync<Recommendation>(r => true);
            Assert.Equal(3, recommendations.Count);
            var lavra = recommendations.Single(r => r.Label == "Києво-Печерська лавра");
            Assert.True(lavra.IsDone);
            Assert.True(lavra.CountVisit >= 1);
            Assert.Contains(await db.GetItemsAsync<SharedVisit>(s => true), s => s.Code == friend.Code && s.Latitude == 50.4348);
            // Own visit at 50.4349 and the friend's at 50.4348 lie within 0.001, so the world
            // point there counts at least 2.
            Assert.Contains(await db.GetItemsAsync<WorldVisit>(w => true), w => Math.Abs(w.Latitude - 50.4348) < 0.001 && w.Count >= 2);
        }

        [Fact]
        public async Task Friends_AddRenameListShareAndDelete()
        {
            var friend = await OtherDevice(50.30, 30.30);
            // An unknown code is refused.
            Assert.False(await users.SetFriend("0badc0de"));
            Assert.True(await users.SetFriend(friend.Code));
            var shared = (await users.GetShared()).Single(s => s.Code == friend.Code);

            await users.EditShared(shared.MapSharedID, "Оля");
            Assert.Equal("Оля", (await users.GetShared()).Single(s => s.Code == friend.Code).Name);

            var code = await users.GetSharedCode();
            Assert.Matches("^[0-9a-f]{8}$", code);
            // Own code is the first 8 hex characters of the user's UserID.
            Assert.StartsWith(code, (await db.GetItemAsync<UserModal>(u => true)).UserID.ToString());

            await users.DeleteFriend(shared.MapSharedID);
            Assert.DoesNotContain(await users.GetShared(), s => s.Code == friend.Code);
            var own = (await db.GetItemAsync<UserModal>(u => true)).UserID;
            // Deleting also drops the link on the server.
            Assert.DoesNotContain((await rest.Sync(new List<Visit>(), own)).Friends, f => f.DeviceKeyShort == friend.Code);
        }

        [Fact]
        public async Task ErrorReports_AreSentAndCleared_AndKeptWhileTheServerIsDown()
        {
            await users.SetErrorMessage("map tile failed");
            // While down the message is kept; once up, sending clears it.
            await app.WithServerDown(() => users.SendErrorList());
            Assert.Single(await db.GetItemsAsync<ErrorMessage>(e => true));

            await users.SendErrorList();
            Assert.Empty(await db.GetItemsAsync<ErrorMessage>(e => true));
        }
    }
}
