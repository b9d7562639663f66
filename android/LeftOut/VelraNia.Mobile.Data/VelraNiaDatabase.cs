/*
 * Wraps one SQLite database file for the app through two connections to the same path: a
 * synchronous one used by most members and an async one used by the face-attachment delete and the
 * kiosk weather members. Building an instance opens both connections and runs CreateAllTables, so
 * the tables exist before any other call. Most synchronous members take a static lock shared by
 * every instance before touching the connection, while the transaction-control methods, the
 * Attachments property, DeleteClockEventBreaks and all async members do not. Besides generic
 * insert, replace, delete and query helpers, it holds entity-specific routines for geofences, face
 * attachments, crew history, crew sync, permissions, settings and kiosk weather data.
 */
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Kiosk;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace VelraNia.Mobile.Data
{
    public class VelraNiaDatabase : IVelraNiaDatabase, IKioskDataAccess
    {
        private const string DBFileName = "VelraNiaSQLite.db3";

        /// <summary>
        /// Static, so every VelraNiaDatabase instance in the process waits on the same lock, not
        /// just the one that owns the connection.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// SQLite busy timeout: if the file is locked by another connection, such as the async one
        /// below, the synchronous connection keeps retrying for up to one second before failing
        /// with a busy error.
        /// </summary>
        private static readonly TimeSpan _busyTimeout = TimeSpan.FromSeconds(1);

        private readonly ReportingService _reporting;


        private SQLiteConnection _database;
        private SQLiteAsyncConnection _databaseAsync;

        private readonly SemaphoreSlim _keyValueLock = new SemaphoreSlim(1);

        public VelraNiaDatabase(DatabaseConfiguration config, ReportingService reporting)
        {
            _reporting = reporting;
            var dbPath = System.IO.Path.Combine(config.DatabasePath, DBFileName);
            var flags = SQLiteOpenFlags.ReadWrite; // open the database in read/write mode
            flags |= SQLiteOpenFlags.Create; // create the database if it doesn't exist
            // FullMutex makes SQLite serialize use of this one connection across threads,
            // independently of the managed lock.
            flags |= SQLiteOpenFlags.FullMutex; // enable multi-threaded database access

            // The false argument makes sqlite-net store DateTime values as text rather than ticks;
            // the async connection below passes the same value so both connections read and write
            // date columns in one format.
            _database = new SQLiteConnection(dbPath, flags, false)
            {
                BusyTimeout = _busyTimeout
            };

            // A second, independent connection to the same file: its writes become visible to the
            // synchronous connection only once committed, and its calls never take _locker.
            _databaseAsync = new SQLiteAsyncConnection(dbPath, false);

            CreateAllTables();
        }

        /// <summary>
        /// Returns a deferred query with no lock; the SQL runs when the caller enumerates or
        /// filters it.
        /// </summary>
        public TableQuery<Attachment> Attachments
        {
            get { return _database.Table<Attachment>(); }
        }

        /// <summary>
        /// First migrates an old ClockEventBreak layout, then asks sqlite-net to create each mapped
        /// table; on an existing table CreateTable only adds missing columns and leaves existing
        /// ones unchanged.
        /// </summary>
        public void CreateAllTables()
        {
            // GetTableInfo yields no columns when the table does not exist yet, so a fresh install
            // skips the rebuild below.
            var clockEventBreakSchema = _database.GetTableInfo("ClockEventBreak");
            if (clockEventBreakSchema.IsNullOrEmpty() == false)
            {
                // Names are lower-cased so an "Id", "ID" or "id" column all trigger the rebuild.
                var columnNames = clockEventBreakSchema.Where(a => !string.IsNullOrEmpty(a.Name)).Select(a => a.Name.ToLower()).ToList();
                var containsId = columnNames.Contains("id");
                if (containsId)
                {
                    // The rows are read into memory before the drop because DropTable deletes
                    // them; InsertAll then writes them back through the current mapping, so only
                    // values of properties that still map to columns are kept.
                    var records = _database.Table<ClockEventBreak>().ToList();
                    _database.DropTable<ClockEventBreak>();
                    _database.CreateTable<ClockEventBreak>();
                    _database.InsertAll(records);
                }
            }

            _database.CreateTable<ClockEvent>();
            _database.CreateTable<ClockEventBreak>();
            _database.CreateTable<ClockEventLocation>();
            _database.CreateTable<ClockEventAttachment>();
            _database.CreateTable<ClockEventFaceAttachment>();
            _database.CreateTable<ClockEventRecord>();
            _database.CreateTable<ClockException>();
            _database.CreateTable<ClockEventTimeChange>();
            
            _database.CreateTable<Employee>();
            _database.CreateTable<EmployeePermission>();
            _database.CreateTable<EmployeePermissionRestrictionEmployee>();
            _database.CreateTable<EmployeePermissionRestrictionGroup>();
            _database.CreateTable<EmployeeGroup>();
            _database.CreateTable<LastUsedEmployeeItem>();
            _database.CreateTable<CrewMember>();
            _database.CreateTable<CrewMemberHistory>();
            _database.CreateTable<CrewHistory>();

            _database.CreateTable<Settings>();
            _database.CreateTable<CompanySettings>();


            _database.CreateTable<Job>();
            _database.CreateTable<JobAddress>();
            _database.CreateTable<JobRestrictionGroup>();
            _database.CreateTable<JobRestrictionEmployee>();
            _database.CreateTable<JobStage>();
            _database.CreateTable<JobAttachment>();

            _database.CreateTable<TaskCode>();
            _database.CreateTable<TaskRestrictionGroup>();
            _database.CreateTable<TaskRestrictionJob>();
            _database.CreateTable<TaskRestrictionEmployee>();

            _database.CreateTable<Geofence>();
            _database.CreateTable<Attachment>();
            _database.CreateTable<Group>();

            _database.CreateTable<DeviceTimeChange>();

            _database.CreateTable<HourlyForecastData>();
            _database.CreateTable<DailyForecastData>();


            _database.CreateTable<Reminder>();
            _database.CreateTable<CalendarTrigger>();
            _database.CreateTable<BehaviorTrigger>();
            _database.CreateTable<ReminderAction>();
            _database.CreateTable<TriggerTableReference>();

            _database.CreateTable<Survey>();
            _database.CreateTable<SurveyGroupLink>();
            _database.CreateTable<SurveyJobLink>();
            _database.CreateTable<SurveyQuestion>();

            _database.CreateTable<Question>();
            _database.CreateTable<Choice>();
            _database.CreateTable<Response>();

            _database.CreateTable<Comment>();
            _database.CreateTable<CommentRecipient>();
            _database.CreateTable<CommentAttachment>();
            _database.CreateTable<CommentFollower>();

            _database.CreateTable<Customer>();
            _database.CreateTable<Contact>();
            _database.CreateTable<ContactPhone>();
            _database.CreateTable<JobContact>();
        }

        /// <summary>
        /// Drops the tables again without recreating them, so CreateAllTables must run before the
        /// connection is used for those entities. The forecast and reminder tables created in
        /// CreateAllTables are not dropped here and keep their rows.
        /// </summary>
        public void DropAllTables()
        {
            _database.DropTable<ClockEvent>();
            _database.DropTable<ClockEventBreak>();
            _database.DropTable<ClockEventLocation>();
            _database.DropTable<ClockEventAttachment>();
            _database.DropTable<ClockEventFaceAttachment>();
            _database.DropTable<ClockEventRecord>();
            _database.DropTable<ClockException>();
            _database.DropTable<ClockEventTimeChange>();
            
            _database.DropTable<Employee>();
            _database.DropTable<EmployeePermission>();
            _database.DropTable<EmployeePermissionRestrictionEmployee>();
            _database.DropTable<EmployeePermissionRestrictionGroup>();
            _database.DropTable<EmployeeGroup>();
            _database.DropTable<LastUsedEmployeeItem>();
            _database.DropTable<CrewMember>();
            _database.DropTable<CrewHistory>();
            _database.DropTable<CrewMemberHistory>();

            _database.DropTable<Settings>();
            _database.DropTable<CompanySettings>();


            _database.DropTable<Job>();
            _database.DropTable<JobAddress>();
            _database.DropTable<JobRestrictionGroup>();
            _database.DropTable<JobRestrictionEmployee>();
            _database.DropTable<JobStage>();
            _database.DropTable<JobAttachment>();

            _database.DropTable<TaskCode>();
            _database.DropTable<TaskRestrictionGroup>();
            _database.DropTable<TaskRestrictionJob>();
            _database.DropTable<TaskRestrictionEmployee>();

            _database.DropTable<Geofence>();
            _database.DropTable<Attachment>();
            _database.DropTable<Group>();

            _database.DropTable<DeviceTimeChange>();

            _database.DropTable<Survey>();
            _database.DropTable<SurveyGroupLink>();
            _database.DropTable<SurveyJobLink>();
            _database.DropTable<SurveyQuestion>();
            
            _database.DropTable<Question>();
            _database.DropTable<Choice>();
            _database.DropTable<Response>();

            _database.DropTable<Comment>();
            _database.DropTable<CommentRecipient>();
            _database.DropTable<CommentAttachment>();
            _database.DropTable<CommentFollower>();

            _database.DropTable<Customer>();
            _database.DropTable<Contact>();
            _database.DropTable<ContactPhone>();
            _database.DropTable<JobContact>();
        }

        #region Transaction Control

        /// <summary>
        /// These pass straight to the connection without _locker, so a Begin must be paired with
        /// Commit or Rollback by the same caller.
        /// </summary>
        public void BeginTransaction()
        {
            _database.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _database.Commit();
        }

        public void RollbackTransaction()
        {
            _database.Rollback();
        }

        /// <summary>
        /// sqlite-net runs the action inside a savepoint, committing when it returns and rolling
        /// back and rethrowing when it throws, which lets calls nest inside another transaction.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            _database.RunInTransaction(action);
        }

        #endregion

        #region Generic table commands

        /// <summary>
        /// The lock only guards building the TableQuery; the SELECT runs later, when the caller
        /// enumerates the result, outside the lock.
        /// </summary>
        public IEnumerable<T> GetTable<T>() where T : new()
        {
            lock (_locker)
            {
                return _database.Table<T>();
            }
        }

        /// <summary>
        /// sqlite-net turns the predicate into a SQL WHERE clause when the result is enumerated; an
        /// expression it cannot translate throws at that point, not here.
        /// </summary>
        public IEnumerable<T> GetTable<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (_locker)
            {
                return _database.Table<T>().Where(predicate);
            }
        }

        public int Insert<T>(T entity)
        {
            lock (_locker)
            {
                return _database.Insert(entity);
            }
        }

        public void InsertAll<T>(IEnumerable<T> entities)
        {
            lock (_locker)
            {
                _database.InsertAll(entities);
            }
        }

        /// <summary>
        /// Uses InsertOrReplace, so "updating" an entity whose key is not yet stored inserts it
        /// instead of changing nothing.
        /// </summary>
        public int Update<T>(T entity)
        {
            lock (_locker)
            {
                return _database.InsertOrReplace(entity);
            }
        }

        public int InsertOrReplace<T>(T entity)
        {
            lock (_locker)
            {
                return _database.InsertOrReplace(entity);
            }
        }

        /// <summary>
        /// Returns the sum of the per-row counts; for example, three entities that each report one
        /// row give 3. Input for which IsNullOrEmpty is true returns 0 without opening a
        /// transaction.
        /// </summary>
        public int InsertOrReplaceAll<T>(IEnumerable<T> entities)
        {
            lock (_locker)
            {
                if (entities.IsNullOrEmpty())
                    return 0;

                var recordsAffected = 0;

                // One transaction for the whole batch: if any row throws, none of the batch is
                // kept.
                _database.RunInTransaction(() =>
                {
                    foreach (T entity in entities)
                    {
                        recordsAffected += _database.InsertOrReplace(entity);
                    }
                });

                return recordsAffected;
            }
        }

        public int Delete<T>(T entity)
        {
            lock (_locker)
            {
                return _database.Delete(entity);
            }
        }

        /// <summary>
        /// Builds a mapping for the runtime type so the raw SQL rows come back as instances of
        /// tableType, typed only as object.
        /// </summary>
        public IEnumerable<object> Query(string sql, Type tableType)
        {
            lock (_locker)
            {
                return _database.Query(new TableMapping(tableType), sql);
            }
        }

        #endregion

        #region Geofence

        /// <summary>
        /// First geofence whose Identifier matches, or null when none does.
        /// </summary>
        public Geofence GetGeofence(string identifier)
        {
            lock (_locker)
            {
                return _database.Table<Geofence>()
                    .Where(x => x.Identifier == identifier)
                    .FirstOrDefault();
            }
        }

        public List<Geofence> GetGeofences()
        {
            lock (_locker)
            {
                return _database.Table<Geofence>().ToList();
            }
        }

        public int InsertOrReplaceGeofence(Geofence fence)
        {
            lock (_locker)
            {
                return _database.InsertOrReplace(fence);
            }
        }

        /// <summary>
        /// Each row is written on its own, with no enclosing transaction, and the method returns 0
        /// whatever was written, so the result is not a count.
        /// </summary>
        public int InsertOrReplaceGeofences(IEnumerable<Geofence> fences)
        {
            lock (_locker)
            {
                foreach (var fence in fences)
                    _database.InsertOrReplace(fence);

                return 0;
            }
        }

        /// <summary>
        /// Delete&lt;Geofence&gt;(id) deletes by primary key value, so each string is matched
        /// against Geofence's primary key column.
        /// </summary>
        public void RemoveGeofences(IEnumerable<string> identifiers)
        {
            lock (_locker)
            {
                foreach (var id in identifiers)
                    _database.Delete<Geofence>(id);
            }
        }

        public void ClearGeofences()
        {
            lock (_locker)
            {
                _database.DeleteAll<Geofence>();
            }
        }

        #endregion

        #region Clock Event Face Attachments

        /// <summary>
        /// Deferred query: the lock covers building it, not running it.
        /// </summary>
        public IEnumerable<ClockEventFaceAttachment> GetFaceAttachments(int localClockEventId)
        {
            lock (_locker)
            {
                return _database.Table<ClockEventFaceAttachment>().Where(x => x.LocalClockEventId == localClockEventId).AsEnumerable();
            }
        }

        /// <summary>
        /// Picks face attachments whose clock event already has a server id greater than zero.
        /// </summary>
        public IEnumerable<ClockEventFaceAttachment> GetFaceAttachmentsForSync()
        {
            lock (_locker)
            {
                return _database.Table<ClockEventFaceAttachment>().Where(x => x.ServerClockEventId > 0).AsEnumerable();
            }
        }

        /// <summary>
        /// Looks for a stored row with both the same Id and the same capture path. A new attachment
        /// with Id 0 normally has no match and is inserted; a match is updated in place, its Id
        /// taken from the stored row.
        /// </summary>
        public void SaveFaceAttachment(ClockEventFaceAttachment fatt)
        {
            lock (_locker)
            {
                // need to see if we already have this attachment
                var existing = _database.Table<ClockEventFaceAttachment>().Where(x => x.Id == fatt.Id && x.LocalCapturePath == fatt.LocalCapturePath).FirstOrDefault();
                if (existing == null)
                {
                    _database.Insert(fatt);
                }
                else
                {
                    fatt.Id = existing.Id;
                    _database.Update(fatt);
                }
            }
        }

        /// <summary>
        /// Deletes the linked Attachment row first, then the face row, as two separate async calls
        /// with no transaction and no _locker, so a failure in the second leaves the first deleted.
        /// </summary>
        public async Task DeleteFaceAttachment(ClockEventFaceAttachment faceAttachment)
        {
            await _databaseAsync.DeleteAsync(faceAttachment.Attachment);

            await _databaseAsync.DeleteAsync(faceAttachment);
        }

        /// <summary>
        /// Parameterized raw delete that runs without taking _locker.
        /// </summary>
        public void DeleteClockEventBreaks(int localClockEventId)
        {
            _database.Execute("DELETE FROM [ClockEventBreak] WHERE LocalClockEventId = ?", localClockEventId);
        }

        #endregion

        #region Crew History

        /// <summary>
        /// Returns the newest max histories by DateCreated and fills each one's CrewMemberIds with
        /// a separate query, so max 5 can cost up to six queries.
        /// </summary>
        public List<CrewHistory> GetCrewHistories(int max)
        {
            lock (_locker)
            {

                var sql = "SELECT * FROM [CrewHistory] ORDER BY DateCreated DESC LIMIT ?";
                var models = _database.Query<CrewHistory>(sql, max);
                foreach (var model in models)
                {
                    model.CrewMemberIds = new List<int>();
                    var result = _database.Query<CrewMemberHistory>("SELECT * FROM [CrewMemberHistory] WHERE CrewHistoryId = ?", model.CrewHistoryId);
                    foreach (var item in result)
                    {
                        model.CrewMemberIds.Add(item.CrewMemberId);
                    }
                }
                return models;
            }
        }

        /// <summary>
        /// A CrewHistoryId of 0 marks a new record. The method returns the history's id, not a row
        /// count, and only the insert path writes CrewMemberHistory rows: updating an existing
        /// history leaves its stored member list unchanged.
        /// </summary>
        public int SaveCrewHistory(CrewHistory item)
        {
            lock (_locker)
            {
                // if it's new, create the record and get the id back
                if (item.CrewHistoryId == 0)
                {
                    var recordsAffected = _database.Insert(item);
                    // get the id of the newly inserted item
                    recordsAffected = item.CrewHistoryId;

                    foreach (var crewMemberId in item.CrewMemberIds)
                    {
                        var history = new CrewMemberHistory();
                        history.CrewHistoryId = recordsAffected;
                        history.CrewMemberId = crewMemberId;
                        _database.Insert(history);
                    }

                    return recordsAffected;
                }

                _database.Update(item);
                return item.CrewHistoryId;
            }
        }

        #endregion

        #region Synchronisation

        // used for syncing crews
        public void SyncronizeCrew(SyncPackage<EmployeeModel> package)
        {
            // A null package is ignored without error.
            if (package == null)
                return;

            lock (_locker)
            {
                // Inserts and updates are applied the same way, through InsertOrReplace, inside
                // one transaction, so a failing row undoes the whole package. Deletes skip the
                // entry whose EmployeeId equals App.User.EmployeeId, so the current user's own
                // crew row is never removed by a sync.
                RunInTransaction(() =>
                {
                    if (!package.Inserts.IsNullOrEmpty())
                        foreach (CrewMember m in package.Inserts.Select(a => a.ToCrewMemeber()))
                            _database.InsertOrReplace(m);

                    if (!package.Updates.IsNullOrEmpty())
                        foreach (CrewMember m in package.Updates.Select(a => a.ToCrewMemeber()))
                            _database.InsertOrReplace(m);

                    if (!package.Deletes.IsNullOrEmpty())
                        foreach (CrewMember m in package.Deletes.Where(a => a.EmployeeId != App.User.EmployeeId).Select(a => a.ToCrewMemeber()))
                            _database.Delete(m);
                });
            }
        }

        #endregion

        /// <summary>
        /// Replaces all restriction rows for the employee, deleting the old ones and inserting one
        /// row per id in each list (a null list leaves none), then deletes and reinserts the
        /// permission itself. The steps run without a transaction, and the method returns the
        /// insert's row count.
        /// </summary>
        public int SaveEmployeePermission(EmployeePermission item)
        {
            lock (_locker)
            {
                // clean up our data first
                _database.Execute("DELETE FROM [EmployeePermissionRestrictionEmployee] WHERE EmployeeId = ?", item.EmployeeId);

                if (item.RestrictEmployeeIds != null)
                {
                    var restrictedEmployees = item.RestrictEmployeeIds.Select(x => new EmployeePermissionRestrictionEmployee() { EmployeeId = item.EmployeeId, RestrictEmployeeId = x });
                    _database.InsertAll(restrictedEmployees);
                }

                _database.Execute("DELETE FROM [EmployeePermissionRestrictionGroup] WHERE EmployeeId = ?", item.EmployeeId);

                if (item.RestrictGroupIds != null)
                {
                    var restrictedGroups = item.RestrictGroupIds.Select(x => new EmployeePermissionRestrictionGroup() { EmployeeId = item.EmployeeId, GroupId = x });
                    _database.InsertAll(restrictedGroups);
                }

                _database.Delete(item);

                return _database.Insert(item);
            }
        }

        /// <summary>
        /// Treats Settings as a single-row table: returns its first row, or null when empty.
        /// </summary>
        public Settings GetSettings()
        {
            lock (_locker)
            {
                return _database.Table<Settings>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Runs the write on a thread-pool thread so the caller is not blocked while waiting for
        /// _locker.
        /// </summary>
        public Task SaveSettingsAsync(Settings item)
        {
            return Task.Run(() =>
            {
                lock (_locker)
                    _database.InsertOrReplace(item);
            });
        }

        /// <summary>
        /// Explicit interface members, reachable only through IKioskDataAccess, and served by the
        /// async connection.
        /// </summary>
        Task<List<DailyForecastData>> IKioskDataAccess.GetDailyForcastData()
        {
            return _databaseAsync.Table<DailyForecastData>().ToListAsync();
        }

        Task<List<HourlyForecastData>> IKioskDataAccess.GetHourlyForcastData()
        {
            return _databaseAsync.Table<HourlyForecastData>().ToListAsync();
        }

        /// <summary>
        /// Clears both forecast tables, then inserts the new hourly rows before the daily ones. The
        /// steps are separate statements with no transaction, so a reader in between can see empty
        /// tables.
        /// </summary>
        async Task IKioskDataAccess.ResetWeatherData(IEnumerable<DailyForecastData> daily, IEnumerable<HourlyForecastData> hourly)
        {
            await _databaseAsync.ExecuteAsync("DELETE FROM [HourlyForecastData]");

            await _databaseAsync.ExecuteAsync("DELETE FROM [DailyForecastData]");

            await _databaseAsync.InsertAllAsync(hourly);

            await _databaseAsync.InsertAllAsync(daily);
        }
    }
}
