/*
 * Owns one SQLite connection on a database file under the configured folder. It exposes generic
 * insert, update and delete helpers, schema creation and teardown, a read-only inspector for any
 * mapped table, and the weather tables served through the kiosk interface. The constructor opens
 * the connection and calls CreateAllTables, so every table exists and is registered in
 * TableMappings before any other method runs. GetTableList, GetColumnList and
 * GetDataFromTableByName only see tables registered that way. Most methods serialize their work on
 * one static lock shared by every instance, and the multi-row insert-or-replace and delete helpers
 * run inside a transaction that rolls back on failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Kiosk;
using SQLite;

namespace VelraNia.Mobile.Data
{
    /// <summary>
    /// The kiosk members are explicit interface implementations, so they are reachable only through
    /// an IKioskDataAccess reference.
    /// </summary>
    public class VelraNiaDatabase : IVelraNiaDatabase, IKioskDataAccess
    {
        // Database Filename
        private const string DBFileName = "VelraNiaSQLite.db3";
        // Lock object - used to prevent database lock exceptions
        private static readonly object Locker = new object();
        // SQLite Connection - paired with lock
        private readonly SQLiteConnection _database = null;
        // Busy timeout
        private static readonly TimeSpan BusyTimeout = TimeSpan.FromSeconds(1);

        // Constructor -> database folder comes from the configuration
        public VelraNiaDatabase(DatabaseConfiguration config)
        {
            // Create db connection object with database at the path
            string databasePath = System.IO.Path.Combine(config.DatabasePath, DBFileName);
            // ReadWrite with Create opens the file, or creates it on first run. FullMutex puts
            // SQLite in serialized mode, so the connection also guards itself against concurrent
            // use, in addition to the Locker lock.
            SQLiteOpenFlags flags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex;
            // The third argument stores DateTime values as ticks. BusyTimeout makes SQLite keep
            // retrying for up to one second on a locked database before the call fails.
            _database = new SQLiteConnection(databasePath, flags, true) { BusyTimeout = BusyTimeout };
            // Because this also runs the ClockEventBreak migration, every new instance checks and
            // repairs the schema before it can be used.
            CreateAllTables(); // <---------------IMPORTANT
        }

        /// <summary>
        /// Create all tables
        /// </summary>
        public void CreateAllTables()
        {
            // The whole schema pass holds the lock, so no locked read or write can see a table in
            // the middle of being rebuilt.
            lock (Locker)
            {
                // Ensure table structure

                // ClockEventBreak was missing PK, so recreate the table if needed
                var clockEventBreakTableInfo = _database.GetTableInfo("ClockEventBreak");
                // An empty column list means the table does not exist yet. There is then nothing
                // to migrate, and CreateTable below builds it fresh.
                if (!clockEventBreakTableInfo.IsNullOrEmpty())
                {
                    // Names are lowercased so the check for "id" matches however the column was
                    // cased.
                    var clockEventBreakColumns = clockEventBreakTableInfo.Where(a => !string.IsNullOrEmpty(a.Name)).Select(a => a.Name.ToLower()).ToList();
                    // Check whether the primary key column exists
                    if (!clockEventBreakColumns.Contains("id"))
                    {
                        // Resave ClockEventBreak Table
                        List<ClockEventBreak> clockEventBreaks = _database.Table<ClockEventBreak>().ToList();

                        // The rows were copied into memory first. Dropping and recreating the
                        // table gives it the current mapped layout including the id column, and
                        // InsertAll then writes the saved rows back.
                        _database.DropTable<ClockEventBreak>();
                        _database.CreateTable<ClockEventBreak>();

                        _database.InsertAll(clockEventBreaks);
                    }
                }

                // sqlite-net's CreateTable creates a missing table, adds columns missing from an
                // existing one, and registers the type in TableMappings. Calling it again for
                // ClockEventBreak after the rebuild above is harmless.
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
                _database.CreateTable<CrewMemberHistory>();
                _database.CreateTable<CrewHistory>();
                _database.CreateTable<Settings>();
                _database.CreateTable<CompanySettings>();
                _database.CreateTable<Job>();
                _database.CreateTable<JobAddress>();
                _database.CreateTable<JobRestrictionGroup>();
                _database.CreateTable<JobRestrictionEmployee>();
                _database.CreateTable<Domain.Jobs.JobStage>();
                _database.CreateTable<JobAttachment>();
                _database.CreateTable<TaskCode>();
                _database.CreateTable<TaskRestrictionGroup>();
                _database.CreateTable<TaskRestrictionJob>();
                _database.CreateTable<TaskRestrictionEmployee>();
                _database.CreateTable<Geofence>();
                _database.CreateTable<Attachment>();
                _database.CreateTable<Group>();
                _database.CreateTable<DeviceTimeChange>();
                _database.CreateTable<Domain.Reminders.Reminder>();
                _database.CreateTable<Domain.Reminders.CalendarTrigger>();
                _database.CreateTable<Domain.Reminders.BehaviorTrigger>();
                _database.CreateTable<Domain.Reminders.ReminderAction>();
                _database.CreateTable<Domain.Reminders.TriggerTableReference>();
                _database.CreateTable<Domain.Attestation.Survey>();
                _database.CreateTable<Domain.Attestation.SurveyGroupLink>();
                _database.CreateTable<Domain.Attestation.SurveyJobLink>();
                _database.CreateTable<Domain.Attestation.SurveyQuestion>();
                _database.CreateTable<Domain.Attestation.Question>();
                _database.CreateTable<Domain.Attestation.Choice>();
                _database.CreateTable<Domain.Attestation.Response>();
                _database.CreateTable<Comment>();
                _database.CreateTable<CommentRecipient>();
                _database.CreateTable<CommentAttachment>();
                _database.CreateTable<CommentFollower>();
                _database.CreateTable<Customer>();
                _database.CreateTable<Contact>();
                _database.CreateTable<ContactPhone>();
                _database.CreateTable<JobContact>();
                _database.CreateTable<RecentActivity>();
                _database.CreateTable<QuoteJob>();
                _database.CreateTable<Quote>();
                _database.CreateTable<QuoteRequestedChange>();
                _database.CreateTable<QuoteAttachment>();
                _database.CreateTable<QuoteEmail>();
                _database.CreateTable<QuoteSection>();
                _database.CreateTable<QuoteLineItem>();
                _database.CreateTable<QuoteLineItemTax>();
                _database.CreateTable<QuoteLineItemClockEvent>();
                _database.CreateTable<QuoteInvoice>();
                _database.CreateTable<InvoiceJob>();
                _database.CreateTable<Invoice>();
                _database.CreateTable<InvoiceAttachment>();
                _database.CreateTable<InvoiceEmail>();
                _database.CreateTable<InvoiceTransaction>();
                _database.CreateTable<QuoteStatusHistory>();
                _database.CreateTable<QuoteSettings>();
                _database.CreateTable<TaxRate>();
                // The two forecast tables are created here and are read and reset only by the
                // IKioskDataAccess members at the end of the class.
                _database.CreateTable<HourlyForecastData>();
                _database.CreateTable<DailyForecastData>();
            }
        }

        /// <summary>
        /// Drop all tables
        /// </summary>
        public void DropAllTables()
        {
            // HourlyForecastData and DailyForecastData are not dropped here, so they keep their
            // rows. Calling CreateAllTables afterwards rebuilds the dropped tables empty.
            lock (Locker)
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
                _database.DropTable<CrewMemberHistory>();
                _database.DropTable<CrewHistory>();
                _database.DropTable<Settings>();
                _database.DropTable<CompanySettings>();
                _database.DropTable<Job>();
                _database.DropTable<JobAddress>();
                _database.DropTable<JobRestrictionGroup>();
                _database.DropTable<JobRestrictionEmployee>();
                _database.DropTable<Domain.Jobs.JobStage>();
                _database.DropTable<JobAttachment>();
                _database.DropTable<TaskCode>();
                _database.DropTable<TaskRestrictionGroup>();
                _database.DropTable<TaskRestrictionJob>();
                _database.DropTable<TaskRestrictionEmployee>();
                _database.DropTable<Geofence>();
                _database.DropTable<Attachment>();
                _database.DropTable<Group>();
                _database.DropTable<DeviceTimeChange>();
                _database.DropTable<Domain.Reminders.Reminder>();
                _database.DropTable<Domain.Reminders.CalendarTrigger>();
                _database.DropTable<Domain.Reminders.BehaviorTrigger>();
                _database.DropTable<Domain.Reminders.ReminderAction>();
                _database.DropTable<Domain.Reminders.TriggerTableReference>();
                _database.DropTable<Domain.Attestation.Survey>();
                _database.DropTable<Domain.Attestation.SurveyGroupLink>();
                _database.DropTable<Domain.Attestation.SurveyJobLink>();
                _database.DropTable<Domain.Attestation.SurveyQuestion>();
                _database.DropTable<Domain.Attestation.Question>();
                _database.DropTable<Domain.Attestation.Choice>();
                _database.DropTable<Domain.Attestation.Response>();
                _database.DropTable<Comment>();
                _database.DropTable<CommentRecipient>();
                _database.DropTable<CommentAttachment>();
                _database.DropTable<CommentFollower>();
                _database.DropTable<Customer>();
                _database.DropTable<Contact>();
                _database.DropTable<ContactPhone>();
                _database.DropTable<JobContact>();
                _database.DropTable<RecentActivity>();
                _database.DropTable<QuoteJob>();
                _database.DropTable<Quote>();
                _database.DropTable<QuoteRequestedChange>();
                _database.DropTable<QuoteAttachment>();
                _database.DropTable<QuoteEmail>();
                _database.DropTable<QuoteSection>();
                _database.DropTable<QuoteLineItem>();
                _database.DropTable<QuoteLineItemTax>();
                _database.DropTable<QuoteLineItemClockEvent>();
                _database.DropTable<QuoteInvoice>();
                _database.DropTable<InvoiceJob>();
                _database.DropTable<Invoice>();
                _database.DropTable<InvoiceAttachment>();
                _database.DropTable<InvoiceEmail>();
                _database.DropTable<InvoiceTransaction>();
                _database.DropTable<QuoteStatusHistory>();
                _database.DropTable<QuoteSettings>();
                _database.DropTable<TaxRate>();
            }
        }

        public IEnumerable<string> GetTableList()
        {
            // Mappings with these two names are filtered out so that only application tables are
            // listed; ColumnInfo gets registered by the GetTableInfo call in CreateAllTables.
            HashSet<string> internalTableList = new HashSet<string>() { "ColumnInfo", "TableName" };
            // The result is sorted by table name and built without taking the lock.
            var tableMappings = _database.TableMappings.Where(a => !internalTableList.Contains(a.TableName)).OrderBy(a => a.TableName).ToList();
            return tableMappings.Select(a => a.TableName).ToList();
        }

        public IEnumerable<string> GetColumnList(string tableName)
        {
            // The match here is exact and case-sensitive, unlike in GetDataFromTableByName. An
            // unknown name yields an empty list rather than null.
            var tableMapping = _database.TableMappings.FirstOrDefault(a => a.TableName == tableName);
            if (tableMapping == null)
            {
                return new List<string>();
            }
            return tableMapping.Columns.Select(a => a.Name);
        }

        public int GetTableRowCount(string tableName)
        {
            // Quote the identifier so the name cannot break out of the brackets
            var query = "SELECT COUNT(1) from [" + tableName?.Replace("]", "]]") + "]";
            // For example, a]b becomes [a]]b], so the closing bracket still ends the identifier.
            lock (Locker)
            {
                // ExecuteScalar converts the single COUNT value to an int.
                return _database.ExecuteScalar<int>(query);
            }
        }

        public List<List<string>> GetDataFromTableByName(string tableName)
        {
            var results = new List<List<string>>();
            // Lowercasing both sides makes the lookup case-insensitive. A null tableName throws
            // here.
            var tableNameLower = tableName.ToLower();
            var tableMapping = _database.TableMappings.FirstOrDefault(a => a.TableName.ToLower() == tableNameLower);
            if (tableMapping != null)
            {
                // Get data
                var tableMethod = typeof(SQLiteConnection).GetMethod("Table");
                // Table<T> is generic, so it is found by reflection and closed over the mapped
                // type at run time. An unmapped name or a missing method leaves the result empty.
                if (tableMethod != null)
                {
                    // Invoke returns a deferred table query, and enumerating it below runs the
                    // SELECT. Unlike most reads in this class, this path takes no lock.
                    var queryResult = tableMethod.MakeGenericMethod(tableMapping.MappedType).Invoke(_database, null) as IEnumerable;
                    if (queryResult != null)
                    {
                        // Values whose property type is in this list are wrapped in double quotes
                        // in the output.
                        var stringProperties = new List<Type> { typeof(string), typeof(DateTime), typeof(TimeSpan), typeof(System.Guid) };
                        Dictionary<string, PropertyInfo> propertyInfoDictionary = null;
                        string stringForNull = "null";
                        // The first result row is a header of the mapped column names, in mapping
                        // order.
                        List<string> columns = new List<string>();
                        foreach (var column in tableMapping.Columns)
                        {
                            columns.Add(column.Name);
                        }
                        results.Add(columns);
                        foreach (var row in queryResult)
                        {
                            if (propertyInfoDictionary == null)
                            {
                                // The property lookup is built once from the first row's runtime
                                // type and reused for every row. Columns are matched to properties
                                // by name, and a column with no same-named property is skipped, so
                                // that row has fewer cells than the header.
                                propertyInfoDictionary = row.GetType().GetProperties().ToDictionary(a => a.Name);
                            }
                            List<string> rowValues = new List<string>();
                            foreach (var column in columns)
                            {
                                PropertyInfo propertyInfo;
                                if (propertyInfoDictionary.TryGetValue(column, out propertyInfo))
                                {
                                    var rowValue = propertyInfo.GetValue(row);
                                    var propertyType = propertyInfo.PropertyType;
                                    // For example, a string abc becomes "abc" with quotes and an
                                    // enum member whose value is 2 becomes 2. A null of any type
                                    // becomes the word null, and other values use ToString.
                                    if (stringProperties.Contains(propertyType))
                                    {
                                        // Surround with double-quotes
                                        rowValues.Add((rowValue == null) ? stringForNull : "\"" + rowValue + "\"");
                                    }
                                    else if (propertyType.IsEnum)
                                    {
                                        // For a null value Convert.ToInt32 gives 0, but the null
                                        // check on the next line still writes null.
                                        var enumIntValue = Convert.ToInt32(rowValue);
                                        rowValues.Add((rowValue == null) ? stringForNull : enumIntValue.ToString());
                                    }
                                    else if (propertyType == typeof(bool))
                                    {
                                        // In SQLite, boolean is inserted as an int (1 or 0)
                                        var boolValue = (rowValue == null) ? stringForNull : Convert.ToInt32(rowValue).ToString();
                                        // true becomes 1 and false becomes 0, matching how SQLite
                                        // stores the value.
                                        rowValues.Add((rowValue == null) ? stringForNull : boolValue);
                                    }
                                    else
                                    {
                                        rowValues.Add((rowValue == null) ? stringForNull : rowValue.ToString());
                                    }
                                }
                            }
                            results.Add(rowValues);
                        }
                    }
                }
            }
            // When no mapping matches, the result is an empty list with no header row.
            return results;
        }

        // All get methods operate on a single thread.
        public IEnumerable<T> GetTable<T>() where T : new()
        {
            // Table<T> returns a deferred query. Only its construction happens inside the lock;
            // the SQL runs whenever the caller enumerates it.
            lock (Locker)
            {
                return _database.Table<T>();
            }
        }

        public IEnumerable<T> GetTable<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (Locker)
            {
                // sqlite-net translates the predicate into the SQL WHERE clause rather than
                // filtering in memory, and the query is still deferred.
                return _database.Table<T>().Where(predicate);
            }
        }

        // Insert new item to the database stated
        public int Insert<T>(T entity)
        {
            lock (Locker)
            {
                // Returns the number of rows added, as reported by sqlite-net.
                return _database.Insert(entity);
            }
        }

        //Insert all items to the database
        public int InsertAll<T>(IEnumerable<T> entities)
        {
            lock (Locker)
            {
                // sqlite-net's InsertAll runs the inserts in its own transaction by default.
                return _database.InsertAll(entities);
            }
        }
        public int InsertOrReplace<T>(T entity)
        {
            lock (Locker)
            {
                // Inserts the entity, or replaces the row with the same primary key, and returns
                // the affected row count.
                return _database.InsertOrReplace(entity);
            }
        }

        public int InsertOrReplaceAll<T>(IEnumerable<T> entities)
        {
            var rowsAltered = 0;
            lock (Locker)
            {
                // All rows share one transaction. If any InsertOrReplace throws, RunInTransaction
                // rolls back every row written so far and rethrows, so no count is returned for a
                // partial batch; three entities written normally give 3.
                _database.RunInTransaction(() =>
                {
                    foreach (var entity in entities)
                    {
                        rowsAltered = rowsAltered + _database.InsertOrReplace(entity);
                    }
                });
                return rowsAltered;
            }
        }

        // Update existing item on the database by the same item
        public int Update<T>(T entity)
        {
            lock (Locker)
            {
                // This uses InsertOrReplace rather than a plain update, so an entity with no
                // stored row is inserted instead of ignored.
                return _database.InsertOrReplace(entity);
            }
        }

        // Update all items on the database types at once
        public int UpdateAll<T>(IEnumerable<T> entities)
        {
            lock (Locker)
            {
                // This is a real update, so entities missing from the table are not added, unlike
                // with Update above.
                return _database.UpdateAll(entities);
            }
        }

        // Delete an item with it in the database type
        public int Delete<T>(T entity)
        {
            lock (Locker)
            {
                // Deletion is by the entity's primary key, and the method returns 0 when no row
                // matches.
                return _database.Delete(entity);
            }
        }

        // Delete all items with items in the database type
        public int DeleteAll<T>(IEnumerable<T> entities)
        {
            var objectsDeleted = 0;
            lock (Locker)
            {
                // This is the same all-or-nothing batch as InsertOrReplaceAll. The sum counts rows
                // actually deleted, so an entity that is already gone adds 0.
                _database.RunInTransaction(() =>
                {
                    foreach (var entity in entities)
                    {
                        objectsDeleted = objectsDeleted + _database.Delete(entity);
                    }
                });
                return objectsDeleted;
            }
        }

        public IEnumerable<object> Query(string sql, Type tableType)
        {
            lock (Locker)
            {
                // A new TableMapping is built from tableType on each call. The rows come back as
                // instances of that type with columns matched by name, and the list is filled
                // before the lock is released.
                return _database.Query(new TableMapping(tableType), sql);
            }
        }

        Task<List<DailyForecastData>> IKioskDataAccess.GetDailyForcastData()
        {
            return Task.Run(() =>
            {
                // ToList reads the whole table while holding the lock, and Task.Run keeps that
                // read off the caller's thread.
                lock (Locker)
                    return _database.Table<DailyForecastData>().ToList();
            });
        }

        Task<List<HourlyForecastData>> IKioskDataAccess.GetHourlyForcastData()
        {
            return Task.Run(() =>
            {
                lock (Locker)
                    return _database.Table<HourlyForecastData>().ToList();
            });
        }

        /// <summary>
        /// Both tables are emptied and refilled during one lock hold, so no other lock holder sees
        /// one table reset and the other not. The parameterless DeleteAll calls remove every row,
        /// unlike this class's DeleteAll, which takes entities.
        /// </summary>
        Task IKioskDataAccess.ResetWeatherData(IEnumerable<DailyForecastData> daily, IEnumerable<HourlyForecastData> hourly)
        {
            return Task.Run(() =>
            {
                lock (Locker)
                {
                    _database.DeleteAll<HourlyForecastData>();
                    _database.DeleteAll<DailyForecastData>();
                    _database.InsertAll(hourly);
                    _database.InsertAll(daily);
                }
            });
        }
    }
}
