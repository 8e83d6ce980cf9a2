// Stand-in for the app's API server (RestService.SiteName), which can't be had: the endpoints
// RestService posts to, with the bodies it sends and the answers it parses. Visits arrive
// encrypted as EncryptingData encrypts them (device key + the fixed suffix: the protocol's
// encoding). Everything is kept in memory; places and recommendations come from data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using ScratchMap.Data.Model;
using ScratchMap.Models;
using Xamarin.Forms.Maps;

namespace ScratchMap.ApiServer
{
    public class Server
    {
        const string KeySuffix = "KEY_SUFFIX_PLACEHOLDER";

        readonly object locker = new object();
        readonly Dictionary<Guid, Dictionary<Guid, Visit>> visits = new Dictionary<Guid, Dictionary<Guid, Visit>>();
        readonly Dictionary<Guid, HashSet<string>> friends = new Dictionary<Guid, HashSet<string>>();
        readonly Dictionary<Guid, List<string>> errors = new Dictionary<Guid, List<string>>();
        readonly List<Place> places = Read<List<Place>>("places.json");
        readonly List<RecommendationData> recommendations = Read<List<RecommendationData>>("recommendations.json");

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// The server, listening where --urls says (for example http://127.0.0.1:5080).
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var server = new Server();
            app.MapPost("/api/SetMapVisit", (MapVisitsRequest r) => server.SetMapVisit(r));
            app.MapPost("/api/DeleteMapVisit", (MapVisitsRequest r) => server.DeleteMapVisit(r));
            app.MapPost("/api/SyncMapVisit", (MapVisitsRequest r, HttpRequest http) => server.SyncMapVisit(r, $"{http.Scheme}://{http.Host}"));
            app.MapPost("/api/MapVisitSetFriend", (FriendRequest r) => server.SetFriend(r));
            app.MapPost("/api/MapVisitDeleteFriend", (FriendRequest r) => server.DeleteFriend(r));
            app.MapPost("/api/SetErrorList", (ErrorListRequest r) => server.SetErrorList(r));
            app.MapGet("/images/{name}", (string name) =>
            {
                var path = Path.Combine(AppContext.BaseDirectory, "data", "images", Path.GetFileName(name));
                return File.Exists(path) ? Results.File(File.ReadAllBytes(path), "image/png") : Results.NotFound();
            });
            return app;
        }

        static T Read<T>(string name)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", name)));
        }

        static string Code(Guid deviceKey) => deviceKey.ToString().Split('-')[0];

        static T Decrypt<T>(MapVisitsRequest request)
        {
            return JsonConvert.DeserializeObject<T>(EncryptingData.Decrypt(request.MapVisits, request.MapVisitsDeviceKey + KeySuffix));
        }

        Dictionary<Guid, Visit> VisitsOf(Guid deviceKey)
        {
            if (!visits.TryGetValue(deviceKey, out var own))
            {
                visits[deviceKey] = own = new Dictionary<Guid, Visit>();
            }
            return own;
        }

        MapVisitsApiResult SetMapVisit(MapVisitsRequest request)
        {
            var sent = Decrypt<List<Visit>>(request) ?? new List<Visit>();
            lock (locker)
            {
                var own = VisitsOf(request.MapVisitsDeviceKey);
                var answer = new List<MapVisitApiResult>();
                foreach (var visit in sent)
                {
                    var place = places.OrderBy(p => Distance.BetweenPositions(p.Position, new Position(visit.Latitude, visit.Longitude)).Meters).First();
                    visit.Country = place.Country;
                    visit.City = place.City;
                    visit.Street = place.Street;
                    visit.FullAddress = $"{place.Street}, {place.City}, {place.Country}";
                    own[visit.VisitID] = visit;
                    answer.Add(new MapVisitApiResult
                    {
                        VisitID = visit.VisitID,
                        Country = visit.Country,
                        City = visit.City,
                        Street = visit.Street,
                        FullAddress = visit.FullAddress,
                        TagID = visit.TagID
                    });
                }
                return new MapVisitsApiResult { Success = true, Visits = answer };
            }
        }

        ApiResult DeleteMapVisit(MapVisitsRequest request)
        {
            var visitID = Decrypt<Guid>(request);
            lock (locker)
            {
                return new ApiResult { Success = VisitsOf(request.MapVisitsDeviceKey).Remove(visitID) };
            }
        }

        SyncApiResult SyncMapVisit(MapVisitsRequest request, string siteName)
        {
            var changed = Decrypt<List<Visit>>(request) ?? new List<Visit>();
            lock (locker)
            {
                var own = VisitsOf(request.MapVisitsDeviceKey);
                foreach (var visit in changed.Where(v => own.ContainsKey(v.VisitID)))
                {
                    own[visit.VisitID].TagID = visit.TagID;
                    own[visit.VisitID].Rating = visit.Rating;
                }
                friends.TryGetValue(request.MapVisitsDeviceKey, out var codes);
                var all = visits.SelectMany(d => d.Value.Values.Select(v => (Device: d.Key, Visit: v))).ToList();
                return new SyncApiResult
                {
                    Success = true,
                    Friends = all.Where(v => codes != null && codes.Contains(Code(v.Device))).Select(v => new VSharedVisit
                    {
                        Latitude = v.Visit.Latitude,
                        Longitude = v.Visit.Longitude,
                        IsRealVisit = v.Visit.IsRealVisit,
                        Rating = (int)v.Visit.Rating,
                        TagID = v.Visit.TagID,
                        DeviceKeyShort = Code(v.Device)
                    }).ToList(),
                    // A place is a cell of a thousandth of a degree (about 100 m).
                    Worlds = all.GroupBy(v => (Math.Round(v.Visit.Latitude, 3), Math.Round(v.Visit.Longitude, 3))).Select(g => new VWorldVisit
                    {
                        Latitude = g.Average(v => v.Visit.Latitude),
                        Longitude = g.Average(v => v.Visit.Longitude),
                        Rating = g.Average(v => v.Visit.Rating),
                        TagID = g.Aggregate(0, (tags, v) => tags | v.Visit.TagID),
                        Count = g.Count()
                    }).ToList(),
                    Recommendations = recommendations.Select(r => new VRecommendation
                    {
                        MapRecommendationID = r.MapRecommendationID,
                        Latitude = r.Latitude,
                        Longitude = r.Longitude,
                        TagID = r.TagID,
                        Label = r.Label,
                        Address = r.Address,
                        Url = r.Url,
                        Name = $"{siteName}/images/{r.Image}",
                        CountVisit = all.Count(v => v.Visit.MapRecommendationID == r.MapRecommendationID)
                    }).ToList()
                };
            }
        }

        FriendsApiResult SetFriend(FriendRequest request)
        {
            lock (locker)
            {
                if (!visits.Keys.Any(k => Code(k) == request.FriendCode))
                {
                    return new FriendsApiResult { Success = false, Error = $"No device with the code {request.FriendCode}." };
                }
                if (!friends.TryGetValue(request.UserDeviceKey, out var codes))
                {
                    friends[request.UserDeviceKey] = codes = new HashSet<string>();
                }
                codes.Add(request.FriendCode);
                return new FriendsApiResult { Success = true, Friends = codes.ToList() };
            }
        }

        ApiResult DeleteFriend(FriendRequest request)
        {
            lock (locker)
            {
                return new ApiResult { Success = friends.TryGetValue(request.UserDeviceKey, out var codes) && codes.Remove(request.FriendCode) };
            }
        }

        ApiResult SetErrorList(ErrorListRequest request)
        {
            lock (locker)
            {
                if (!errors.TryGetValue(request.DeviceKey, out var kept))
                {
                    errors[request.DeviceKey] = kept = new List<string>();
                }
                foreach (var message in request.Messages)
                {
                    kept.Add(message.Message);
                    Console.WriteLine($"[api] error report from {Code(request.DeviceKey)} ({request.Version}): {message.Message}");
                }
            }
            return new ApiResult { Success = true };
        }

        public class MapVisitsRequest
        {
            public Guid MapVisitsDeviceKey { get; set; }
            public string MapVisits { get; set; }
        }

        public class FriendRequest
        {
            public Guid UserDeviceKey { get; set; }
            public string FriendCode { get; set; }
        }

        public class ErrorListRequest
        {
            public Guid DeviceKey { get; set; }
            public string Version { get; set; }
            public List<ErrorListMessage> Messages { get; set; }
        }

        public class ErrorListMessage
        {
            public string Message { get; set; }
        }

        class Place
        {
            public string Country { get; set; }
            public string City { get; set; }
            public string Street { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public Position Position => new Position(Latitude, Longitude);
        }

        class RecommendationData : VRecommendation
        {
            public string Image { get; set; }
        }
    }
}
