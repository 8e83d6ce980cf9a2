using System;
using System.Threading.Tasks;
using ScratchMap.Data;
using ScratchMap.Data.Model;

namespace ScratchMap.Services
{
    public class BaseService
    {
        protected readonly SQLDatabase db;
        protected readonly RestService restService;

        public BaseService(SQLDatabase database, RestService rest)
        {
            db = database;
            restService = rest;
        }

        /// <summary>
        /// The device key is the UserID of the single user row. The row is made on first use with
        /// the default filter (own and world visits) and no sync yet.
        /// </summary>
        protected async Task<Guid> GetDeviceKey()
        {
            UserModal user = await db.GetItemAsync<UserModal>(t => true);
            if (user == null)
            {
                user = new UserModal
                {
                    UserID = Guid.NewGuid(),
                    IsFilterMe = true,
                    IsFilterWords = true
                };
                await db.InsertAsync(user);
            }
            return user.UserID;
        }
    }
}
