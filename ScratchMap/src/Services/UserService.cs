/*
 * Keeps the user's local app state: queued error messages, the friends whose maps are shared, and
 * the map filter settings. It stores them through the base class's database and calls the REST
 * service for the server side. Error messages are inserted one at a time and later sent together,
 * and the table is emptied only after a successful send. The friend methods keep the MapShared
 * table in step with the friend list the server returns. Each filter setter loads the first
 * UserModal row, changes it, saves it and then rebuilds the result through GetFilter, which turns
 * the stored fields into a FilterVisit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ScratchMap.Data;
using ScratchMap.Data.Model;
using ScratchMap.Models;
using Xamarin.Essentials;

namespace ScratchMap.Services
{
    public class UserService : BaseService
    {
        public UserService(SQLDatabase database, RestService rest) : base(database, rest)
        {
        }

        /// <summary>
        /// Returns true on every path, so a failed send shows only in the messages staying in the
        /// table for a later call. Any non-Android platform gets " iOS" appended to the version
        /// text.
        /// </summary>
        public async Task<bool> SendErrorList()
        {
            string version = AppInfo.Version.ToString() + " Scratch map";
            if (Xamarin.Essentials.DeviceInfo.Platform != Xamarin.Essentials.DevicePlatform.Android)
            {
                version += " iOS";
            }

            // An empty table returns before the device key is read or the server is called.
            List<ErrorMessage> allMessages = await db.GetItemsAsync<ErrorMessage>(t => true);
            if (allMessages.Count == 0)
            {
                return true;
            }

            Guid deviceKey = await GetDeviceKey();
            var sendResult = await restService.SendErrorList(deviceKey, allMessages, version);
            if (sendResult.Success)
            {
                await db.ClearTableAsync<ErrorMessage>();
            }
            return true;
        }

        public async Task SetErrorMessage(string message)
        {
            await db.InsertAsync(new ErrorMessage
            {
                ErrorMessageID = Guid.NewGuid(),
                Value = message
            });
        }

        public async Task<UserSetting> GetSettings()
        {
            UserModal user = await db.GetItemAsync<UserModal>(t => true);
            if (user == null)
            {
                return null;
            }
            return new UserSetting { UserID = user.UserID };
        }

        public async Task<List<MapShared>> GetShared()
        {
            return await db.GetItemsAsync<MapShared>(t => true);
        }

        /// <summary>
        /// Takes the part of the device key's GUID text before the first hyphen, so a key beginning
        /// "3f2a9c1b-" yields "3f2a9c1b".
        /// </summary>
        public async Task<string> GetSharedCode()
        {
            Guid deviceKey = await GetDeviceKey();
            return deviceKey.ToString().Split('-')[0];
        }

        /// <summary>
        /// A code that is already stored returns true without contacting the server. Otherwise the
        /// server's reply is treated as the full friend list. For example, stored {A, B} and reply
        /// {B, C} delete A, insert C with an empty Name, and leave B and its name unchanged.
        /// </summary>
        internal async Task<bool> SetFriend(string code)
        {
            MapShared existing = await db.GetItemAsync<MapShared>(t => t.Code == code);
            if (existing != null)
            {
                return true;
            }

            Guid deviceKey = await GetDeviceKey();
            FriendsApiResult saveResult = await restService.SetFriend(code, deviceKey);
            if (!saveResult.Success)
            {
                return false;
            }

            List<MapShared> oldShared = await db.GetItemsAsync<MapShared>(t => true);
            await db.DeleteAllAsync(oldShared
                .Where(shared => !saveResult.Friends.Contains(shared.Code)).ToList());

            foreach (string friendCode in saveResult.Friends)
            {
                // Checks against the snapshot taken before the deletes; those deleted rows are not
                // in the reply, so the snapshot gives the right answer.
                if (!oldShared.Any(shared => shared.Code == friendCode))
                {
                    await db.InsertAsync(new MapShared
                    {
                        Code = friendCode,
                        MapSharedID = Guid.NewGuid(),
                        ModifyDate = DateTime.Now,
                        Name = ""
                    });
                }
            }
            return true;
        }

        /// <summary>
        /// An unknown ID does nothing and does not signal it.
        /// </summary>
        internal async Task EditShared(Guid mapSharedID, string text)
        {
            MapShared shared = await db.GetItemAsync<MapShared>(r => r.MapSharedID == mapSharedID);
            if (shared != null)
            {
                shared.Name = text;
                await db.UpdateAsync(shared);
            }
        }

        /// <summary>
        /// The server call's result is not inspected, so the local row is removed after the call
        /// completes whatever the server answered.
        /// </summary>
        internal async Task DeleteFriend(Guid mapSharedID)
        {
            MapShared friend = await db.GetItemAsync<MapShared>(t => t.MapSharedID == mapSharedID);
            if (friend == null)
            {
                return;
            }

            Guid deviceKey = await GetDeviceKey();
            await restService.DeleteFriend(friend.Code, deviceKey);
            await db.DeleteAsync(friend);
        }

        internal async Task<FilterVisit> GetFilter()
        {
            UserModal user = await db.GetItemAsync<UserModal>(t => true);
            if (user == null)
            {
                // With no user row, this calls GetDeviceKey, discards the key, and returns a
                // default filter with Me and World on.
                await GetDeviceKey();
                return new FilterVisit { Me = true, World = true };
            }

            // FilterFriends holds friend codes joined by commas; a null or empty value gives an
            // empty set.
            HashSet<string> filterCodes = string.IsNullOrEmpty(user.FilterFriends)
                ? new HashSet<string>()
                : new HashSet<string>(user.FilterFriends.Split(','));

            return new FilterVisit
            {
                Me = user.IsFilterMe,
                Shared = user.IsFilterFriends,
                World = user.IsFilterWords,
                TagID = user.IsFilterTagID,
                FilterCodes = filterCodes
            };
        }

        /// <summary>
        /// Narrows the map to the given friend string: friends on, Me and World off, all tag bits
        /// cleared.
        /// </summary>
        internal async Task SetFilter(string friend)
        {
            UserModal user = await db.GetItemAsync<UserModal>(t => true);
            if (user == null)
            {
                return;
            }
            user.IsFilterFriends = true;
            user.FilterFriends = friend;
            user.IsFilterMe = false;
            user.IsFilterWords = false;
            user.IsFilterTagID = 0;
            await db.UpdateAsync(user);
        }

        /// <summary>
        /// Adds or removes the code in the caller's list itself, then stores the distinct codes
        /// joined by commas.
        /// </summary>
        internal async Task<FilterVisit> SetFilter(List<string> friends, string code, bool isEnable)
        {
            UserModal user = await db.GetItemAsync<UserModal>(t => true);
            if (user == null)
            {
                return new FilterVisit();
            }

            if (isEnable)
            {
                friends.Add(code);
            }
            else
            {
                friends.Remove(code);
            }
            user.FilterFriends = string.Join(",", friends.Distinct());
            await db.UpdateAsync(user);
            return await GetFilter();
        }

        /// <summary>
        /// Type must be exactly "me", "words" or "friends"; any other value changes nothing but is
        /// still saved and returns the current filter.
        /// </summary>
        internal async Task<FilterVisit> SetFilter(string type, bool isEnable)
        {
            UserModal user = await db.GetItemAsync<UserModal>(t => true);
            if (user == null)
            {
                return new FilterVisit();
            }

            if (type == "me")
            {
                user.IsFilterMe = isEnable;
            }
            if (type == "words")
            {
                user.IsFilterWords = isEnable;
            }
            if (type == "friends")
            {
                user.IsFilterFriends = isEnable;
            }
            await db.UpdateAsync(user);
            return await GetFilter();
        }

        /// <summary>
        /// IsFilterTagID holds TagEnum flags as an int bitmask. Enabling ORs the tag in: 5 with tag
        /// 2 gives 7. Disabling clears it: 5 without tag 4 gives 1.
        /// </summary>
        internal async Task<FilterVisit> SetFilter(TagEnum tag, bool isEnable)
        {
            UserModal user = await db.GetItemAsync<UserModal>(t => true);
            if (user == null)
            {
                return new FilterVisit();
            }

            TagEnum current = (TagEnum)user.IsFilterTagID;
            if (isEnable)
            {
                user.IsFilterTagID = (int)(current | tag);
            }
            else
            {
                current &= ~tag;
                user.IsFilterTagID = (int)current;
            }
            await db.UpdateAsync(user);
            return await GetFilter();
        }
    }
}
