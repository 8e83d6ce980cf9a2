/*
 * Wraps one asynchronous SQLite connection with generic read, insert, update and delete helpers
 * for the model row types. The constructor blocks until every table exists, and only then can the
 * helpers be called. Each helper takes a lock shared by all instances and returns the library's
 * task for the caller to await. Batch inserts, updates and deletes run inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ScratchMap.Data.Model;
using SQLite;

namespace ScratchMap.Data
{
    public class SQLDatabase
    {
        /// <summary>
        /// Only connection for this instance, opened on the path given to the constructor.
        /// </summary>
        readonly SQLiteAsyncConnection database;
        /// <summary>
        /// Static, so calls are serialized across every SQLDatabase instance, not just within one.
        /// </summary>
        static readonly object locker = new object();

        /// <summary>
        /// Creating a table that already exists leaves its rows in place, so the constructor can
        /// run on every start.
        /// </summary>
        public SQLDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Each table is created before the constructor returns, so a query issued right after
            // construction finds it.
            database.CreateTableAsync<ErrorMessage>().Wait();
            database.CreateTableAsync<UserModal>().Wait();
            database.CreateTableAsync<Visit>().Wait();
            database.CreateTableAsync<MapShared>().Wait();
            database.CreateTableAsync<SharedVisit>().Wait();
            database.CreateTableAsync<WorldVisit>().Wait();
            database.CreateTableAsync<Recommendation>().Wait();
        }

        /// <summary>
        /// The expression is translated to SQL by the library, so it may only use members and
        /// operations it can map to columns.
        /// </summary>
        public Task<List<T>> GetItemsAsync<T>(Expression<Func<T, bool>> filterData) where T : new()
        {
            lock (locker)
            {
                return database.Table<T>().Where(filterData).ToListAsync();
            }
        }

        /// <summary>
        /// Yields default of T, which is null for these model classes, when no row matches.
        /// </summary>
        public Task<T> GetItemAsync<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (locker)
            {
                return database.Table<T>().Where(predicate).FirstOrDefaultAsync();
            }
        }

        public Task<int> InsertAllAsync<T>(IEnumerable<T> items) where T : new()
        {
            lock (locker)
            {
                // The final true wraps every insert in one transaction, so a failure part way
                // commits none of them.
                return database.InsertAllAsync(items, typeof(T), true);
            }
        }

        public Task<int> UpdateAllAsync<T>(IEnumerable<T> items)where T : new()
        {
            lock (locker)
            {
                // Rows are matched by primary key, and the true runs all updates in one
                // transaction.
                return database.UpdateAllAsync(items, true);
            }
        }

        public Task<int> InsertAsync<T>(T item) where T : new()
        {
            lock (locker)
            {
                return database.InsertAsync(item);
            }
        }

        public Task UpdateAsync<T>(T item) where T : new()
        {
            lock (locker)
            {
                return database.UpdateAsync(item);
            }
        }

        public Task DeleteAsync<T>(T item) where T : new()
        {
            lock (locker)
            {
                return database.DeleteAsync(item);
            }
        }

        public Task DeleteAllAsync<T>(IEnumerable<T> items) where T : new()
        {
            lock (locker)
            {
                if (items != null && items.Any())
                {
                    // A failure on any item rolls back the deletes already made in this batch.
                    return database.RunInTransactionAsync(db =>
                    {
                        foreach (T item in items)
                        {
                            // Each item is matched by its primary key.
                            db.Delete(item);
                        }
                    });
                }
                // Null or empty input returns an already completed task without opening a
                // transaction.
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Deletes by key value without loading rows; T's primary key must be a Guid, as in the
        /// model classes.
        /// </summary>
        public Task DeleteItemByPKAsync<T>(IEnumerable<Guid> primaryKeys) where T : new()
        {
            lock (locker)
            {
                if (primaryKeys != null && primaryKeys.Any())
                {
                    return database.RunInTransactionAsync(db =>
                    {
                            foreach (Guid primaryKey in primaryKeys)
                        {
                            db.Delete<T>(primaryKey);
                        }
                    });
                }
                // Same early completed task as DeleteAllAsync when no keys are given.
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Removes every row of T's table while keeping the table itself.
        /// </summary>
        public Task ClearTableAsync<T>() where T : new()
        {
            lock (locker)
            {
                return database.DeleteAllAsync<T>();
            }
        }
    }
}
