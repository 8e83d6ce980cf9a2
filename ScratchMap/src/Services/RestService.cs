/*
 * Sends the app's data to a REST API as JSON POSTs and returns typed results. Each public method
 * builds a request body and passes it to Send with a relative path. Visit data is encrypted first,
 * using a key made from the device key plus a fixed suffix. Send does the HTTP call, records a
 * performance metric, and turns any failure into a result object with Error filled. Callers
 * therefore always get a result back, with Success set to false and an error text when something
 * goes wrong.
 */
using Newtonsoft.Json;
using ScratchMap.Data.Model;
using ScratchMap.Localization;
using ScratchMap.Infrastructure;
using ScratchMap.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ScratchMap.Services
{
    public class RestService
    {
        /// <summary>
        /// Resolved once in the constructor and used for every request. Send calls it before its
        /// try block, so it must resolve to an implementation.
        /// </summary>
        private IFirebasePerformanceService firebasePerformance;

        /// <summary>
        /// Read from the environment variable on every access, falling back to a fixed default. The
        /// paths given to Send begin with a slash and are joined as plain strings, so the base is
        /// expected without a trailing slash.
        /// </summary>
        public static string SiteName => Environment.GetEnvironmentVariable("SCRATCHMAP_API_URL") ?? "https://api.example";
        
        public RestService()
        {
            firebasePerformance = Xamarin.Forms.DependencyService.Get<IFirebasePerformanceService>();
        }

        public async Task<ApiResult> SendErrorList(Guid deviceKey, IEnumerable<ErrorMessage> messages, string version)
        {
            // An empty sequence returns success at once, with no network call and no metric.
            if (!messages.Any())
                return new ApiResult { Success = true };

            string json = JsonConvert.SerializeObject(
                new
                {
                    DeviceKey = deviceKey,
                    Version = version,


                    Messages = messages.Select(v => new
                    {
                        Message = v.Value
                    }),
                    Device = GetDeviceInfo()
                });
            var url = "/api/SetErrorList";
            var result = await Send<ApiResult>(json, url);
            // A failed reply is replaced by a new object that carries only Success and Error. The
            // error is the server's text, or the localized generic text when there is none.
            if (result == null || !result.Success)
                return new ApiResult { Success = false, Error = result?.Error ?? Resources.Error };

            return result;
        }

        public async Task<MapVisitsApiResult> SetVisit(List<Visit> visits, Guid deviceKey)
        {
            var device = GetDeviceInfo();

            string json = JsonConvert.SerializeObject(visits);

            // The whole list is encrypted as one JSON string. The key is the device key's standard
            // string form followed by the fixed suffix.
            var encrypt = EncryptingData.Encrypt(json, deviceKey.ToString() + "KEY_SUFFIX_PLACEHOLDER") ;

            // The outer DeviceKey is sent empty and the real key goes in MapVisitsDeviceKey.
            // Version is the signed number from GetDeviceInfo, so its sign tells Android apart
            // from other platforms.
            string serverJson = JsonConvert.SerializeObject(new
            {
                DeviceKey = Guid.Empty,
                MapVisitsDeviceKey = deviceKey,
                Version = device.AndroidVERSION,
                MapVisits = encrypt,
                isIOS = Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.Android

            });

            var url = "/api/SetMapVisit";
            var result = await Send<MapVisitsApiResult>(serverJson, url);
            if (result == null || !result.Success)
                return new MapVisitsApiResult { Success = false, Error = result?.Error ?? Resources.Error };

            return result;
        }

        public async Task<ApiResult> DeleteVisit(Visit visit, Guid deviceKey)
        {
            // Only the visit's id is serialized, so the encrypted payload is the JSON form of that
            // single value.
            string json = JsonConvert.SerializeObject(visit.VisitID);

            var encrypt = EncryptingData.Encrypt(json, deviceKey.ToString() + "KEY_SUFFIX_PLACEHOLDER");
            string serverJson = JsonConvert.SerializeObject(new
            {
                DeviceKey = Guid.Empty,
                MapVisitsDeviceKey = deviceKey,
                MapVisits = encrypt
            });

            var url = "/api/DeleteMapVisit";
            var result = await Send<ApiResult>(serverJson, url);
            if (result == null || !result.Success)
                return new ApiResult { Success = false, Error = result?.Error ?? Resources.Error };

            return result;
        }

        /// <summary>
        /// Uses the same encrypted envelope as DeleteVisit, but with the full visit list and a
        /// SyncApiResult reply.
        /// </summary>
        public async Task<SyncApiResult> Sync(List<Visit> visits, Guid deviceKey)
        {
            string json = JsonConvert.SerializeObject(visits);

            var encrypt = EncryptingData.Encrypt(json, deviceKey.ToString() + "KEY_SUFFIX_PLACEHOLDER");
            string serverJson = JsonConvert.SerializeObject(new
            {
                DeviceKey = Guid.Empty,
                MapVisitsDeviceKey = deviceKey,
                MapVisits = encrypt
            });

            var url = "/api/SyncMapVisit";
            var result = await Send<SyncApiResult>(serverJson, url);
            if (result == null || !result.Success)
                return new SyncApiResult { Success = false, Error = result?.Error ?? Resources.Error };

            return result;
        }

        public async Task<FriendsApiResult> SetFriend(string code, Guid deviceKey)
        {
            // Friend requests are not encrypted. The code goes in as given, beside the caller's
            // device key.
            string serverJson = JsonConvert.SerializeObject(new
            {
                DeviceKey = Guid.Empty,
                UserDeviceKey = deviceKey,
                FriendCode = code
            });

            var url = "/api/MapVisitSetFriend";
            var result = await Send<FriendsApiResult>(serverJson, url);
            if (result == null || !result.Success)
                return new FriendsApiResult { Success = false, Error = result?.Error ?? Resources.Error };

            return result;
        }

        internal async Task<ApiResult> DeleteFriend(string code, Guid deviceKey)
        {
            string serverJson = JsonConvert.SerializeObject(new
            {
                DeviceKey = Guid.Empty,
                UserDeviceKey = deviceKey,
                FriendCode = code
            });

            var url = "/api/MapVisitDeleteFriend";
            var result = await Send<ApiResult>(serverJson, url);
            if (result == null || !result.Success)
                return new ApiResult { Success = false, Error = result?.Error ?? Resources.Error };

            return result;
        }

        /// <summary>
        /// Virtual, so a subclass can replace the transport for every request method above. Before
        /// the call, T starts as a freshly constructed result that serves as the fallback on every
        /// failure path.
        /// </summary>
        public virtual async Task<T> Send<T>(string json, string url) where T : ApiResult, new()
        {
            var result = new T();

            var metric = firebasePerformance.StartHttpMetric(SiteName + url);

            try
            {
                HttpStatusCode statusCode;

                using (var dataContent = new StringContent(json, Encoding.UTF8, "application/json"))
                using (var client = new HttpClient())
                {
                    // A request slower than this is canceled by HttpClient with a
                    // TaskCanceledException, which lands in the general catch below.
                    client.Timeout = TimeSpan.FromSeconds(7);

                    var response = await client.PostAsync(SiteName + url, dataContent);

                    // The metric is stopped here on every completed response, whatever the status,
                    // before the body is read.
                    firebasePerformance.StopHttpMetric(metric, (int)response.StatusCode);

                    statusCode = response.StatusCode;

                    // On a non-success status the body is never read, so the fresh T decides the
                    // outcome.
                    if (response.IsSuccessStatusCode)
                    {
                        string message = await response.Content.ReadAsStringAsync();
                        //PATCH! remove Zero Width No-Break Space.
                        message = message.Replace('\xFEFF', ' ');
                        // DeserializeObject returns null for a body of "null"; the fresh T is kept
                        // then, so the reply counts as a failure with the fallback message below.
                        result = JsonConvert.DeserializeObject<T>(message) ?? result;
                    }
                }

                if (result.Success)
                    return result;

                // This fills in a message only when the server gave none. For example, a 500 reply
                // leaves the fresh T in place, and the text becomes "... Status code
                // InternalServerError".
                if (string.IsNullOrEmpty(result.Error))
                    result.Error = $"No connection to the Internet. Status code {statusCode}";

                return result;
            }
            catch (WebException e)
            {
                // The WebExceptionStatus enum value is recorded as the metric's status code.
                firebasePerformance.StopHttpMetric(metric, (int)e.Status);
                result.Error = $"No connection to the Internet. \nTry again. ";
                
                return result;
            }
            catch (Exception e)
            {
                // Fixed code 556 marks any other exception, timeouts included, in the metric. The
                // exception's message is shown to the user.
                firebasePerformance.StopHttpMetric(metric, 556);
                result.Error = $"The error on the server. \n\nError code: {e.Message}";

                return result;
            }
        }

        public DeviceModel GetDeviceInfo()
        {
            // An Unknown platform yields a default DeviceModel, with no version parsing.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Unknown)
                return new DeviceModel();

            int versionSdk = 0;
            // Android stores its positive SDK level. Other platforms store the negated major
            // version: "14.2" cuts at index 2 to "14" and is stored as -14, while "15" is stored
            // as -15.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                versionSdk = Xamarin.Forms.DependencyService.Get<IDeviceInfo>().Sdk();
            else if (Xamarin.Essentials.DeviceInfo.VersionString.IndexOf('.') != -1)
                versionSdk = -int.Parse(Xamarin.Essentials.DeviceInfo.VersionString.Remove(Xamarin.Essentials.DeviceInfo.VersionString.IndexOf('.')));
            else
                versionSdk = -int.Parse(Xamarin.Essentials.DeviceInfo.VersionString);

            // Several fields are filled from unrelated DeviceInfo properties. For example, Brand
            // holds the device type and Serial holds the idiom.
            return new DeviceModel
            {
                AndroidVERSION = versionSdk,
                ModelViewUser = Xamarin.Essentials.DeviceInfo.Model,
                Manufacturer = Xamarin.Essentials.DeviceInfo.Manufacturer,
                Brand = Xamarin.Essentials.DeviceInfo.DeviceType.ToString(),
                Product = Xamarin.Essentials.DeviceInfo.Platform.ToString(),
                Model = Xamarin.Essentials.DeviceInfo.Model,
                Serial = Xamarin.Essentials.DeviceInfo.Idiom.ToString(),
                Device = Xamarin.Essentials.DeviceInfo.Name,
                BuildId = Xamarin.Essentials.DeviceInfo.Version.ToString(),
            };
        }
    }
}
