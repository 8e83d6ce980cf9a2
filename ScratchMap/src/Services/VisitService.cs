/*
 * Keeps the user's rated positions, called visits here, in the local SQL database and exchanges
 * them with the server through the REST service. GetList reads the device's own visits newest
 * first and, as the filter asks, the world, recommendation and friends' tables, then maps each row
 * to a display model for the map. Set stores a new visit, links it to a nearby recommendation,
 * uploads every unsaved visit and copies back the addresses the server returns. TagEdit and Delete
 * change single visits; TagEdit marks a visit unsynced, and Sync sends such visits and replaces
 * the shared, world and recommendation tables with the server's reply.
 */
using ScratchMap.Data;
using ScratchMap.Data.Model;
using ScratchMap.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;

namespace ScratchMap.Services
{
    public class VisitService : BaseService
    {
        /// <summary>
        /// Radius in meters within which a rated position counts as a real visit, near the GPS
        /// fix, and as reaching a recommendation. The comparison is strict, so exactly 222 m does
        /// not count.
        /// </summary>
        public const double RealVisitMeters = 222d;
        public VisitService(SQLDatabase database, RestService rest) : base(database, rest)
        {
        }
        /// <summary>
        /// Own visits are always loaded, ordered by ModifyDate descending; world and recommendation
        /// rows are loaded only when filter.World is set, and shared rows only when filter.Shared
        /// is set.
        /// </summary>
        public async Task<MapContext> GetList(FilterVisit filter)
        {

            var myVisitsLocal = await db.GetItemsAsync<Visit>(t => true);
            var myVisits = new List<VisitCard>();
            foreach (var v in myVisitsLocal.OrderByDescending(d => d.ModifyDate))
            {
                var card = new VisitCard
                {
                    IsRealVisit = v.IsRealVisit,
                    FullAddress = v.FullAddress,
                    Country = v.Country,
                    City = v.City,
                    TagID = v.TagID,
                    Street = v.Street,
                    Latitude = v.Latitude,
                    Longitude = v.Longitude,
                    ModifyDate = v.ModifyDate,
                    Rating = v.Rating,
                    VisitID = v.VisitID,
                    IsSaved = v.IsSaved
                };
                myVisits.Add(card);
            }

            // Each layer starts as an already completed empty list, so a layer the filter leaves
            // out becomes an empty list below and needs no null check.
            var worldTask = Task.FromResult(new List<WorldVisit>());
            var sharedTask = Task.FromResult(new List<SharedVisit>());
            var recommendationsTask = Task.FromResult(new List<Recommendation>());
            if(filter.World)
            {
                // The selected queries are started here without awaiting, so they run together,
                // and the WhenAll below lets the Result reads that follow return without blocking.
                worldTask = db.GetItemsAsync<WorldVisit>(t => true);
                recommendationsTask = db.GetItemsAsync<Recommendation>(t => true);
            }
            if(filter.Shared)
            {
                sharedTask = db.GetItemsAsync<SharedVisit>(t => true);
            }

            await Task.WhenAll(new Task[] { worldTask, sharedTask, recommendationsTask });

            var mapContext = new MapContext
            {
                Me = myVisits,
                Worlds = worldTask.Result.Select(cc =>
                {
                    // World entries are always drawn as real visits, and the server's Count is not
                    // carried into the map model.
                    return new CircleVisit
                    {
                        IsRealVisit = true,
                        Latitude = cc.Latitude,
                        Longitude = cc.Longitude,
                        Rating = cc.Rating,
                        TagID = cc.TagID
                    };
                }).ToList(),

                Recommendations = recommendationsTask.Result.Select(cc =>
                {
                    return new RecommendationVisit
                    {
                        IsDone = cc.IsDone,
                        Latitude = cc.Latitude,
                        Longitude = cc.Longitude,
                        Address = cc.Address,
                        TagID = cc.TagID,
                        Label = cc.Label,
                        Name = cc.Name,
                        MapRecommendationID = cc.MapRecommendationID,
                        Url = cc.Url
                    };
                }).ToList(),

                Shared = sharedTask.Result.Select(cc => new CircleVisit
                {
                    IsRealVisit = cc.IsRealVisit,
                    Latitude = cc.Latitude,
                    Longitude = cc.Longitude,
                    Rating = cc.Rating,
                    TagID = cc.TagID,
                    Code = cc.Code
                }).ToList()
            };
            return mapContext;
        }

        /// <summary>
        /// Returns the first recommendation, in table order, that lies within RealVisitMeters. It
        /// is marked done and written to the database before returning. Returns null if none is
        /// close enough.
        /// </summary>
        public async Task<Guid?> GetMapRecommendation(Position position)
        {
            var recommendations = await db.GetItemsAsync<Recommendation>(t => true);
            foreach (var recommend in recommendations)
            {
                // Only the first match is marked; if two recommendations are both closer than
                // RealVisitMeters, the later one in table order stays not done.
                if (Distance.BetweenPositions(position, new Position(recommend.Latitude, recommend.Longitude)).Meters < RealVisitMeters)
                {
                    recommend.IsDone = true;
                    await db.UpdateAsync(recommend);
                    return recommend.MapRecommendationID;
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts the visit before reading the unsaved ones, so the upload carries it together
        /// with any earlier visit whose upload failed.
        /// </summary>
        public async Task<VisitCard> Set(Position position, int rating, bool isRealVisit)
        {
            var date = DateTime.Now;
            // The matched recommendation is marked done here, before the upload, so it stays done
            // even if the upload below fails.
            var recommendationId = await GetMapRecommendation(position);

            // IsSaved false queues the visit for the upload below, while IsSync true keeps Sync
            // from sending it until TagEdit clears that flag.
            var visit = new Visit
            {
                IsRealVisit = isRealVisit,
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                ModifyDate = date,
                FullAddress = "",
                Rating = rating,
                VisitID = Guid.NewGuid(),
                IsSaved = false,
                TagID = 0,
                IsSync = true,
                MapRecommendationID = recommendationId,
            };

            await db.InsertAsync(visit);

            // The upload identifies the device by its key, whereas Sync identifies the user by
            // UserID.
            var deviceKey = await GetDeviceKey();
            var newVisits = await db.GetItemsAsync<Visit>(t => t.IsSaved == false);
            var saveResult = await restService.SetVisit(newVisits, deviceKey);
           
            // On a null or unsuccessful reply nothing is changed, so the visits keep IsSaved false
            // and are sent again on the next Set.
            if (saveResult != null && saveResult.Success)
            {
                newVisits.ForEach(v =>
                {
                    // Every sent visit is marked saved, even one the reply does not list; address
                    // fields are filled only when the local visit has no FullAddress and the reply
                    // holds an entry with the same VisitID.
                    v.IsSaved = true;
                    var f = saveResult.Visits.Where(vv => vv.VisitID == v.VisitID).FirstOrDefault();
                    if (string.IsNullOrEmpty(v.FullAddress) && f != null)
                    {
                        v.Country = f.Country;
                        v.City = f.City;
                        v.TagID = f.TagID;
                        v.Street = f.Street;
                        v.FullAddress = f.FullAddress;

                        // The returned card is built from visit, not from the list, so its address
                        // fields are set here when the reply entry belongs to it.
                        if (visit.VisitID == f.VisitID)
                        {
                            visit.FullAddress = f.FullAddress;
                            visit.Country = f.Country;
                            visit.City = f.City;
                            visit.Street = f.Street;
                        }
                    }
                });

                // One update writes back the saved flag and any filled addresses for all visits
                // that were sent.
                await db.UpdateAllAsync(newVisits);
            }

            // вернуть только что созданную визитку
            return new VisitCard
            {
                IsRealVisit = visit.IsRealVisit,
                City = visit.City,
                TagID = visit.TagID,
                Street = visit.Street,
                Country = visit.Country,

                FullAddress = visit.FullAddress,
                Latitude = visit.Latitude,
                Longitude = visit.Longitude,
                ModifyDate = visit.ModifyDate,
                Rating = visit.Rating,
                VisitID = visit.VisitID,
            };
        }

        /// <summary>
        /// Removes the local row before telling the server, using the device key; an empty string
        /// is returned whether or not a visit with that ID existed.
        /// </summary>
        internal async Task<string> Delete(Guid visitID)
        {
            var visit = await db.GetItemAsync<Visit>(t => t.VisitID == visitID);
            if (visit != null)
            {
                await db.DeleteAsync(visit);
                var deviceKey = await GetDeviceKey();
                restService.DeleteVisit(visit, deviceKey);
            }
            return "";
        }

        /// <summary>
        /// Treats the tag value as bit flags: with TagID 5 and a tag of value 2, enabling gives 7;
        /// disabling a tag of value 4 from 7 gives 3.
        /// </summary>
        internal async Task TagEdit(Guid visitID, TagEnum tag, bool isEnable)
        {
            var visit = await db.GetItemAsync<Visit>(t => t.VisitID == visitID);
            if (visit != null)
            {
                var tagNow = (TagEnum)visit.TagID;
                if (isEnable)
                {
                    visit.TagID = (int)tagNow | (int)tag;
                }
                else
                {
                    tagNow = tagNow & ~tag;
                    visit.TagID = (int)tagNow;
                }
                // Clearing IsSync queues the visit for the next Sync, and any dirty visit alone is
                // enough to make Sync call the server.
                visit.IsSync = false;
                await db.UpdateAsync(visit);
            }
        }

        /// <summary>
        /// Returns true when there is no user row or the stored LastSync is before the year 2000,
        /// for example DateTime.MinValue, whether or not the server call then succeeds.
        /// </summary>
        internal async Task<bool> Sync(bool force = false)
        {
            // 1. take the dirty visits; they are marked synced only once the server took them
            var visits = await db.GetItemsAsync<Visit>(t => t.IsSync == false);

            // 2. Update shared,world and recommendations
            var user = await db.GetItemAsync<UserModal>(t => true);
            var needRefresh = user == null || user.LastSync.Year < 2000;
            if (user != null)
            {
                // 0.8 days is 19.2 hours: a last sync 20 hours ago triggers a call, one 18 hours
                // ago does not.
                if (
                    force ||              // direct sync
                    visits.Any() ||       // local changes
                    (DateTime.Now - user.LastSync).TotalDays > 0.8) // per day sync
                {
                    // This is the time the request starts; it is kept only in memory until the
                    // reply succeeds.
                    user.LastSync = DateTime.Now;
                    var data = await restService.Sync(visits, user.UserID);
                    if (data != null && data.Success)
                    {
                        // A visit is marked synced as it was sent; one tagged again during the
                        // call stays marked for the next sync.
                        foreach (var v in visits)
                        {
                            // A visit deleted during the call is not found, so it is skipped.
                            var sent = await db.GetItemAsync<Visit>(t => t.VisitID == v.VisitID && t.TagID == v.TagID);
                            if (sent != null)
                            {
                                sent.IsSync = true;
                                await db.UpdateAsync(sent);
                            }
                        }

                        // Done flags are keyed by recommendation ID before the table is cleared,
                        // so a recommendation the server sends again keeps its local done state.
                        var recommendationsDone = (await db.GetItemsAsync<Recommendation>(t => t.IsDone)).ToDictionary(r => r.MapRecommendationID);

                        // The three tables are emptied and refilled from the reply, so their rows
                        // get new GUIDs on each successful sync.
                        await db.ClearTableAsync<SharedVisit>();
                        await db.ClearTableAsync<WorldVisit>();
                        await db.ClearTableAsync<Recommendation>();
                        // A missing TagID from the server is stored as 0.
                        await db.InsertAllAsync(data.Friends.Select(f => new SharedVisit
                        {
                            Code = f.DeviceKeyShort,
                            IsRealVisit = f.IsRealVisit,
                            Latitude = f.Latitude,
                            Longitude = f.Longitude,
                            Rating = f.Rating,
                            TagID = f.TagID ?? 0,
                            SharedVisitID = Guid.NewGuid()
                        }));

                        await db.InsertAllAsync(data.Worlds.Select(f => new WorldVisit
                        {
                            TagID = f.TagID ?? 0,
                            Rating = f.Rating,
                            Latitude = f.Latitude,
                            Count = f.Count,
                            Longitude = f.Longitude,
                            WorldVisitID = Guid.NewGuid()
                        }));

                        await db.InsertAllAsync(data.Recommendations.Select(f => new Recommendation
                        {
                            TagID = f.TagID,
                            Label = f.Label,
                            Latitude = f.Latitude,
                            Address = f.Address,
                            Longitude = f.Longitude,
                            MapRecommendationID = f.MapRecommendationID,
                            Url = f.Url,
                            Name = f.Name,
                            CountVisit = f.CountVisit,
                            IsDone = recommendationsDone.ContainsKey(f.MapRecommendationID)
                        }));

                        // LastSync is stored only after a successful reply, so a failed sync runs
                        // again on the next call. The row is read again so that filter changes
                        // made during the call are kept.
                        var stored = await db.GetItemAsync<UserModal>(t => t.UserID == user.UserID);
                        stored.LastSync = user.LastSync;
                        await db.UpdateAsync(stored);
                    }
                }
            }

            // Without a user row nothing is sent to the server; GetDeviceKey is called instead and
            // the method returns true.
            if (user == null)
            {
                await GetDeviceKey();
            }
            return needRefresh;
        }
    }
}
