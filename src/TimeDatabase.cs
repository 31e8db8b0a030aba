/*
 * Gives the app typed async reads and writes on its local tables of identity, tasks,
 * configuration, cost centers, orders, reasons and bookings. Each method first awaits a connection
 * from the base class's GetDatabaseConnection<T> for its model, then runs one query or write on
 * it. Reads and a few deletes go through AttemptAndRetry, while most saves call the connection
 * directly. The bulk Save methods replace a table's whole contents, whereas SaveIdentify, SaveTask
 * and SaveTimeBooking choose update or insert by whether ID is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using zendavio.time.Models;

namespace zendavio.time.Data
{
    public class TimeDatabase : BaseDatabase
    {
        /// <summary>
        /// Makes sure at least one identity exists. On an empty table it stores a fresh Guid-based
        /// IdentifyModel through SaveIdentify and reads the table again, so the first call returns
        /// that one row and later calls return what is stored.
        /// </summary>
        public async Task<List<IdentifyModel>> GetIdentifyData()
        {
            // ConfigureAwait(false) lets the rest of the method continue off the caller's context,
            // so no UI thread is needed here.
            var database = await GetDatabaseConnection<IdentifyModel>().ConfigureAwait(false);
            List<IdentifyModel> data =
                await AttemptAndRetry(() => database.Table<IdentifyModel>().ToListAsync()).ConfigureAwait(false);
            if (data.Count.Equals(0))
            {
                IdentifyModel newIdentifyData = new IdentifyModel(Guid.NewGuid());
                await SaveIdentify(newIdentifyData);
                data = await AttemptAndRetry(() => database.Table<IdentifyModel>().ToListAsync()).ConfigureAwait(false);
            }

            return data;
        }

        public async Task<List<TaskModel>> GetTasks()
        {
            var database = await GetDatabaseConnection<TaskModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<TaskModel>().ToListAsync()).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the first stored row. With no rows it returns a new default with HasBDE and
        /// GPSAcquisition false; that default is never written, so each call on an empty table
        /// builds a new one.
        /// </summary>
        public async Task<ConfigModel> GetConfiguration()
        {
            var database = await GetDatabaseConnection<ConfigModel>().ConfigureAwait(false);
            List<ConfigModel> configuration =
                await AttemptAndRetry(() => database.Table<ConfigModel>().ToListAsync()).ConfigureAwait(false);
            if (configuration.Count == 0)
            {
                configuration.Add(new ConfigModel()
                {
                    HasBDE = false,
                    GPSAcquisition = false
                });
            }

            return configuration[0];
        }

        public async Task<List<CostCenterModel>> GetCostCenters()
        {
            var database = await GetDatabaseConnection<CostCenterModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<CostCenterModel>().ToListAsync()).ConfigureAwait(false);
        }

        public async Task<List<OrderModel>> GetOrders()
        {
            var database = await GetDatabaseConnection<OrderModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<OrderModel>().ToListAsync()).ConfigureAwait(false);
        }

        public async Task<List<ReasonModel>> GetReasons()
        {
            var database = await GetDatabaseConnection<ReasonModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<ReasonModel>().ToListAsync()).ConfigureAwait(false);
        }

        /// <summary>
        /// Only rows with IsAbsentReason true; GetAttendanceReasons below takes those with false.
        /// </summary>
        public async Task<List<ReasonModel>> GetAbsentReasons()
        {
            var database = await GetDatabaseConnection<ReasonModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<ReasonModel>()
                .Where((i => i.IsAbsentReason == true)).ToListAsync()).ConfigureAwait(false);
        }

        public async Task<List<ReasonModel>> GetAttendanceReasons()
        {
            var database = await GetDatabaseConnection<ReasonModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<ReasonModel>()
                .Where((i => i.IsAbsentReason == false)).ToListAsync()).ConfigureAwait(false);
        }

        /// <summary>
        /// An ID of 0 marks a model not yet stored, so it is inserted; any other ID updates the
        /// matching row. The result is the row count the connection reports, not the new ID.
        /// </summary>
        public async Task<int> SaveIdentify(IdentifyModel ident)
        {
            var database = await GetDatabaseConnection<IdentifyModel>().ConfigureAwait(false);
            if (ident.ID != 0)
                return await database.UpdateAsync(ident);
            return await database.InsertAsync(ident);
        }

        /// <summary>
        /// Deletes only Favorite tasks, one call per key, and keeps Custom and other types. It then
        /// inserts the given list in one transaction. Example: with 3 favorites and 1 custom
        /// stored, saving 2 favorites leaves 3 rows. Returns the number inserted.
        /// </summary>
        public async Task<int> SaveFavoriteTasks(List<TaskModel> tasks)
        {
            var database = await GetDatabaseConnection<TaskModel>().ConfigureAwait(false);
            List<TaskModel> readTasks =
                await AttemptAndRetry(() => database.Table<TaskModel>().ToListAsync()).ConfigureAwait(false);
            foreach (var task in readTasks)
            {
                if (task.Type.Equals(TaskModelType.Favorite))
                {
                    await database.DeleteAsync<TaskModel>(task.ID);
                }
            }

            return await database.InsertAllAsync(tasks, true);
        }

        /// <summary>
        /// Replaces the whole table: every row is deleted, then the list is inserted in one
        /// transaction. An empty list leaves the table empty. Delete and insert are separate calls,
        /// so an insert that fails leaves the table empty.
        /// </summary>
        public async Task<int> SaveCostCenters(List<CostCenterModel> costCenters)
        {
            var database = await GetDatabaseConnection<CostCenterModel>().ConfigureAwait(false);
            await database.DeleteAllAsync<CostCenterModel>();
            return await database.InsertAllAsync(costCenters, true);
        }

        /// <summary>
        /// Same delete-all-then-insert replacement as SaveCostCenters, for orders.
        /// </summary>
        public async Task<int> SaveOrders(List<OrderModel> orders)
        {
            var database = await GetDatabaseConnection<OrderModel>().ConfigureAwait(false);
            await database.DeleteAllAsync<OrderModel>();
            return await database.InsertAllAsync(orders, true);
        }

        /// <summary>
        /// Keeps the table at one row, which matches GetConfiguration reading only index 0. The
        /// model is wrapped in a one-element list so the transactional InsertAllAsync can be used.
        /// </summary>
        public async Task<int> SaveConfiguration(ConfigModel configModel)
        {
            var database = await GetDatabaseConnection<ConfigModel>().ConfigureAwait(false);
            await database.DeleteAllAsync<ConfigModel>();
            List<ConfigModel> AddConfig = new List<ConfigModel>();
            AddConfig.Add(configModel);
            return await database.InsertAllAsync(AddConfig, true);
        }

        /// <summary>
        /// Replaces every reason, both absent and attendance kinds, with the given list.
        /// </summary>
        public async Task<int> SaveReasons(List<ReasonModel> absentReasons)
        {
            var database = await GetDatabaseConnection<ReasonModel>().ConfigureAwait(false);
            await database.DeleteAllAsync<ReasonModel>();
            return await database.InsertAllAsync(absentReasons, true);
        }

        /// <summary>
        /// Update-or-insert by ID, as in SaveIdentify.
        /// </summary>
        public async Task<int> SaveTask(TaskModel task)
        {
            var database = await GetDatabaseConnection<TaskModel>().ConfigureAwait(false);
            if (task.ID != 0)
                return await database.UpdateAsync(task);
            return await database.InsertAsync(task);
        }

        /// <summary>
        /// Keeps at most one Custom task. The first stored Custom row, if there is one, is deleted
        /// before the new task is inserted. If several exist, only the first one found is removed.
        /// </summary>
        public async Task<int> SaveCustomTask(TaskModel newCustomTask)
        {
            var database = await GetDatabaseConnection<TaskModel>().ConfigureAwait(false);
            var oldCustomTask = await AttemptAndRetry(() =>
                    database.Table<TaskModel>().Where(i => i.Type == TaskModelType.Custom).FirstOrDefaultAsync())
                .ConfigureAwait(false);
            if (oldCustomTask != null)
            {
                await AttemptAndRetry(() => database.DeleteAsync(oldCustomTask)).ConfigureAwait(false);
            }

            return (await AttemptAndRetry(() => database.InsertAsync(newCustomTask)).ConfigureAwait(false));
        }

        /// <summary>
        /// Sorted newest TimeStamp first inside the query, not in memory.
        /// </summary>
        public async Task<List<BookingModel>> GetTimeBookingsOrdered()
        {
            var database = await GetDatabaseConnection<BookingModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<BookingModel>().OrderByDescending(i => i.TimeStamp)
                .ToListAsync()).ConfigureAwait(false);
        }

        public async Task<List<BookingModel>> GetTimeBookings()
        {
            var database = await GetDatabaseConnection<BookingModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<BookingModel>().ToListAsync()).ConfigureAwait(false);
        }

        /// <summary>
        /// Null when no booking has that ID.
        /// </summary>
        public async Task<BookingModel> GetTimeBooking(int id)
        {
            var database = await GetDatabaseConnection<BookingModel>().ConfigureAwait(false);
            return await AttemptAndRetry(() => database.Table<BookingModel>().Where(i => i.ID == id).FirstOrDefaultAsync()).ConfigureAwait(false);
        }

        /// <summary>
        /// Update-or-insert by ID, as in SaveIdentify.
        /// </summary>
        public async Task<int> SaveTimeBooking(BookingModel booking)
        {
            var database = await GetDatabaseConnection<BookingModel>().ConfigureAwait(false);
            if (booking.ID != 0)
                return await database.UpdateAsync(booking);
            return await database.InsertAsync(booking);
        }

        /// <summary>
        /// Deletes the bookings one call at a time, each wrapped in AttemptAndRetry. The list is
        /// reversed in place first, so the caller's list changes too: [A,B,C] is deleted C, B, A
        /// and is left as [C,B,A].
        /// </summary>
        public async Task DeleteOldBookings(List<BookingModel> bookings)
        {
            var database = await GetDatabaseConnection<BookingModel>().ConfigureAwait(false);
            bookings.Reverse();
            foreach (var booking in bookings)
            {
                await AttemptAndRetry(() => database.DeleteAsync(booking));
            }
        }

        /// <summary>
        /// Returns the deleted row count, which is 0 when the booking is no longer stored.
        /// </summary>
        public async Task<int> DeleteTimeBooking(BookingModel booking)
        {
            var database = await GetDatabaseConnection<BookingModel>().ConfigureAwait(false);
            return await database.DeleteAsync(booking);
        }

        /// <summary>
        /// Empties six tables in turn and returns only the reason table's deleted count. The
        /// identity table is not cleared, so the Guid made by GetIdentifyData survives. If a step
        /// fails, the tables cleared before it stay empty.
        /// </summary>
        public async Task<int> ClearDBTables()
        {
            await ClearBookingTable();
            await ClearTaskTable();
            await ClearCostCenterTable();
            await ClearOrderTable();
            await ClearConfigTable();
            return await ClearReasonTable();
        }

        /// <summary>
        /// Removes every identity row, so the next GetIdentifyData creates a new one with a new
        /// Guid.
        /// </summary>
        async Task<int> ClearIdentifyTable()
        {
            var database = await GetDatabaseConnection<IdentifyModel>().ConfigureAwait(false);
            return await database.DeleteAllAsync<IdentifyModel>();
        }

        /// <summary>
        /// Each Clear method opens the connection for its own model and deletes all of that table's
        /// rows, returning how many were removed.
        /// </summary>
        async Task<int> ClearTaskTable()
        {
            var database = await GetDatabaseConnection<TaskModel>().ConfigureAwait(false);
            return await database.DeleteAllAsync<TaskModel>();
        }

        async Task<int> ClearCostCenterTable()
        {
            var database = await GetDatabaseConnection<CostCenterModel>().ConfigureAwait(false);
            return await database.DeleteAllAsync<CostCenterModel>();
        }

        async Task<int> ClearOrderTable()
        {
            var database = await GetDatabaseConnection<OrderModel>().ConfigureAwait(false);
            return await database.DeleteAllAsync<OrderModel>();
        }

        async Task<int> ClearConfigTable()
        {
            var database = await GetDatabaseConnection<ConfigModel>().ConfigureAwait(false);
            return await database.DeleteAllAsync<ConfigModel>();
        }

        async Task<int> ClearReasonTable()
        {
            var database = await GetDatabaseConnection<ReasonModel>().ConfigureAwait(false);
            return await database.DeleteAllAsync<ReasonModel>();
        }

        async Task<int> ClearBookingTable()
        {
            var database = await GetDatabaseConnection<BookingModel>().ConfigureAwait(false);
            return await database.DeleteAllAsync<BookingModel>();
        }
    }
}
