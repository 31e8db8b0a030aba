using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SQLite;

namespace zendavio.time.Data
{
    public class BaseDatabase
    {
        // One connection for the whole app. Without FullMutex sqlite-net locks each call itself,
        // which keeps its transactions intact when the MQTT thread and the UI use the database at once.
        private static readonly Lazy<SQLiteAsyncConnection> connection = new Lazy<SQLiteAsyncConnection>(() =>
            new SQLiteAsyncConnection(Path.Combine(FileSystem.AppDataDirectory, "zendavio.time.db3"),
                SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache));
        private static readonly HashSet<Type> createdTables = new HashSet<Type>();
        private static readonly SemaphoreSlim tableLock = new SemaphoreSlim(1, 1);

        protected async Task<SQLiteAsyncConnection> GetDatabaseConnection<T>()
        {
            var database = connection.Value;
            await tableLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (!createdTables.Contains(typeof(T)))
                {
                    await database.CreateTableAsync(typeof(T)).ConfigureAwait(false);
                    createdTables.Add(typeof(T));
                }
            }
            finally
            {
                tableLock.Release();
            }

            return database;
        }

        protected async Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 3)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return await action().ConfigureAwait(false);
                }
                catch (SQLiteException) when (attempt <= numRetries)
                {
                    await Task.Delay(100 * attempt).ConfigureAwait(false);
                }
            }
        }
    }
}
