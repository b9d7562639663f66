/*
 * Keeps each Job row and its related rows (geofence, address, restricted employee, group and task
 * ids, stage and attachments) consistent across separate data accesses. Reads attach related rows
 * to each job: lists of jobs load every related table once into lookups keyed by JobId or by a
 * geofence identifier, while Find runs one query per table. Insert, update and their batch forms
 * all go through SaveAllChildData, which itself decides per job between insert and update and then
 * reconciles each related table by comparing stored rows with the incoming values. Deletes remove
 * related rows first and the job rows last. Stages are only read, and last-used employee items are
 * only deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Domain.Jobs;



namespace VelraNia.Mobile.Core.Jobs
{
    /// <summary>
    /// Wraps the base Job table access so that each public read attaches related rows and each
    /// public write or delete also reconciles or removes them.
    /// </summary>
    public class JobDataAccess : SharedSQLiteDataAccess<Job>
    {
        /// <summary>
        /// Each injected access reaches one related table: geofences are matched by an identifier
        /// derived from JobId, stages by JobStageId, last-used items by EntityType and EntityId,
        /// and the rest by a JobId column.
        /// </summary>
        private readonly IDataAccess<Geofence> _geofenceDataAccess;
        private readonly IDataAccess<JobAddress> _jobAddressDataAccess;
        private readonly IDataAccess<JobRestrictionEmployee> _jobRestrictionEmployeeDataAccess;
        private readonly IDataAccess<JobRestrictionGroup> _jobRestrictionGroupDataAccess;
        private readonly IDataAccess<TaskRestrictionJob> _taskRestrictionJobDataAccess;
        /// <summary>
        /// Only read in DeleteAllChildData, where a job's last-used entries are removed along with
        /// it.
        /// </summary>
        private readonly IDataAccess<LastUsedEmployeeItem> _lastUsedEmployeeItemDataAccess;
        /// <summary>
        /// Stages are only looked up on read; saving a job never writes JobStage rows.
        /// </summary>
        private readonly IDataAccess<JobStage> _jobStageDataAccess;
        private readonly IDataAccess<JobAttachment> _jobAttachmentDataAccess;

        public JobDataAccess(
            IVelraNiaDatabase db,
            IDataAccess<Geofence> geofenceDataAccess,
            IDataAccess<JobAddress> jobAddressDataAccess,
            IDataAccess<JobRestrictionEmployee> jobRestrictionEmployeeDataAccess,
            IDataAccess<JobRestrictionGroup> jobRestrictionGroupDataAccess,
            IDataAccess<TaskRestrictionJob> taskRestrictionJobDataAccess,
            IDataAccess<LastUsedEmployeeItem> lastUsedEmployeeItemDataAccess,
            IDataAccess<JobStage> jobStageDataAccess,
            IDataAccess<JobAttachment> jobAttachmentDataAccess) : base(db)
        {
            _geofenceDataAccess = geofenceDataAccess;
            _jobAddressDataAccess = jobAddressDataAccess;
            _jobRestrictionEmployeeDataAccess = jobRestrictionEmployeeDataAccess;
            _jobRestrictionGroupDataAccess = jobRestrictionGroupDataAccess;
            _taskRestrictionJobDataAccess = taskRestrictionJobDataAccess;
            _lastUsedEmployeeItemDataAccess = lastUsedEmployeeItemDataAccess;
            _jobStageDataAccess = jobStageDataAccess;
            _jobAttachmentDataAccess = jobAttachmentDataAccess;
        }

        /// <summary>
        /// The returned sequence is lazy. GetAllChildData is an iterator, so the related tables are
        /// read when enumeration starts and read again on every further enumeration.
        /// </summary>
        public override IEnumerable<Job> Get()
        {
            var jobList = base.Get();
            return GetAllChildData(jobList);
        }

        public override IEnumerable<Job> Get(System.Linq.Expressions.Expression<Func<Job, bool>> predicate)
        {
            var jobList = base.Get(predicate);
            return GetAllChildData(jobList);
        }

        /// <summary>
        /// A single job fetches its related rows with one query per table instead of loading whole
        /// tables; a null result passes through unchanged.
        /// </summary>
        public override Job Find(System.Linq.Expressions.Expression<Func<Job, bool>> predicate)
        {
            var baseResult = base.Find(predicate);

            return GetChildData(baseResult);
        }

        /// <summary>
        /// Insert and Update share one path. SaveAllChildData looks up the stored row for each job,
        /// so inserting an existing job updates it, and saving an unchanged job writes no job row.
        /// The result counts only job rows written by the base class, not related rows.
        /// </summary>
        public override int Insert(Job job)
        {
            if (job == null)
            {
                return 0;
            }

            var jobList = new List<Job> { job };

            return this.SaveAllChildData(jobList);
        }

        /// <summary>
        /// A null or empty sequence returns 0. Otherwise the sequence is materialized once so that
        /// SaveAllChildData can walk it several times.
        /// </summary>
        public override int InsertAll(IEnumerable<Job> jobList)
        {
            if (jobList.IsNullOrEmpty())
            {
                return 0;
            }

            return this.SaveAllChildData(jobList.ToList());
        }

        /// <summary>
        /// Follows the same path as Insert; a null job returns 0 without touching the database.
        /// </summary>
        public override int Update(Job job)
        {
            if (job == null)
            {
                return 0;
            }

            var jobList = new List<Job> { job };

            return this.SaveAllChildData(jobList);
        }

        public override int UpdateAll(IEnumerable<Job> jobList)
        {
            if (jobList.IsNullOrEmpty())
            {
                return 0;
            }

            return this.SaveAllChildData(jobList.ToList());
        }

        /// <summary>
        /// Only the JobId of the given job is used. The rows to delete are read back from the
        /// store, so a job that is not stored returns 0.
        /// </summary>
        public override int Delete(Job job)
        {
            if (job == null)
            {
                return 0;
            }

            var jobList = new List<Job> { job };

            return DeleteAllChildData(jobList);
        }

        public override int DeleteAll(IEnumerable<Job> jobList)
        {
            if (jobList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChildData(jobList.ToList());
        }

        /// <summary>
        /// Missing single related rows stay null, while missing restriction lists become empty
        /// lists, matching the defaults that GetAllChildData uses.
        /// </summary>
        private Job GetChildData(Job job)
        {
            if (job != null)
            {
                string identifier = Geofence.GeoFenceJobIdentifier(job.JobId);
                job.Geofence = _geofenceDataAccess.Find(_ => _.Identifier == identifier);
                job.JobAddress = _jobAddressDataAccess.Find(_ => _.JobId == job.JobId);
                // EmptyIfNull lets a null result from Get become an empty id list instead of
                // throwing in Select.
                job.RestrictedEmployeeIds = _jobRestrictionEmployeeDataAccess.Get(_ => _.JobId == job.JobId).EmptyIfNull().Select(a => a.EmployeeId).ToList();
                job.RestrictedGroupIds = _jobRestrictionGroupDataAccess.Get(_ => _.JobId == job.JobId).EmptyIfNull().Select(a => a.GroupId).ToList();
                job.RestrictedTaskIds = _taskRestrictionJobDataAccess.Get(_ => _.JobId == job.JobId).EmptyIfNull().Select(a => a.TaskId).ToList();
                job.JobStage = _jobStageDataAccess.Find(_ => _.JobStageId == job.JobStageId);
            }

            return job;
        }

        /// <summary>
        /// Each related table is read in full once and indexed, so n jobs cost a fixed number of
        /// table reads instead of n queries per table.
        /// </summary>
        private IEnumerable<Job> GetAllChildData(IEnumerable<Job> jobList)
        {
            var geofence = _geofenceDataAccess.Get().ToNullSafeDictionary(a => a.Identifier);
            var addresses = new Dictionary<int, JobAddress>();
            // If indexing addresses by JobId throws, CleanUpJobAddress keeps one address per job
            // and the read is retried once; a second failure propagates to the caller.
            try
            {
                addresses = _jobAddressDataAccess.Get().ToNullSafeDictionary(a => a.JobId);
            }
            catch (Exception)
            {
                this.CleanUpJobAddress();
                addresses = _jobAddressDataAccess.Get().ToNullSafeDictionary(a => a.JobId);
            }
            // The two-argument overload groups rows by JobId and keeps only the projected id. For
            // example, rows (JobId 5, Emp 2) and (5, 9) give 5 -> [2, 9].
            var restrictedEmployeeIds = _jobRestrictionEmployeeDataAccess.Get().ToSafeDictionaryOfLists(a => a.JobId, a => a.EmployeeId);
            var restrictedGroupIds = _jobRestrictionGroupDataAccess.Get().ToSafeDictionaryOfLists(a => a.JobId, a => a.GroupId);
            var restrictedTaskIds = _taskRestrictionJobDataAccess.Get().ToSafeDictionaryOfLists(a => a.JobId, a => a.TaskId);
            var jobStages = _jobStageDataAccess.Get().ToNullSafeDictionary(a => a.JobStageId);


            // Jobs are changed in place and yielded one by one. A job with no related rows gets
            // null for geofence, address and stage, and a new empty list for each restriction set.
            foreach (var job in jobList)
            {
                string geoFenceJobIdentifier = Geofence.GeoFenceJobIdentifier(job.JobId);
                job.Geofence = geofence.TryGetValue(geoFenceJobIdentifier, out var geofenceFromMap) ? geofenceFromMap : null;
                job.JobAddress = addresses.TryGetValue(job.JobId, out var address) ? address : null;
                job.RestrictedEmployeeIds = restrictedEmployeeIds.TryGetValue(job.JobId, out var restEmployees) ? restEmployees : new List<int>();
                job.RestrictedGroupIds = restrictedGroupIds.TryGetValue(job.JobId, out var groups) ? groups : new List<int>();
                job.RestrictedTaskIds = restrictedTaskIds.TryGetValue(job.JobId, out var tasks) ? tasks : new List<int>();
                job.JobStage = jobStages.TryGetValue(job.JobStageId, out var stage) ? stage : null;
                yield return job;
            }
        }

        /// <summary>
        /// Writes the jobs first, then brings each related table into line with the incoming jobs.
        /// A job's related rows are reconciled even when the job row itself was unchanged, and only
        /// job writes are counted.
        /// </summary>
        private int SaveAllChildData(IEnumerable<Job> jobList)
        {
            var count = 0;
            // Null entries are dropped here, so the later loops can dereference every job.
            jobList = jobList.Where(a => a != null).ToList();
            if (jobList.IsNullOrEmpty())
            {
                return count;
            }

            var jobGeofenceMap = new Dictionary<string, Geofence>();

            var jobAddressMap = new Dictionary<int, JobAddress>();
            var restrictedEmployeeIds = new Dictionary<int, List<int>>();
            var restrictedGroupIds = new Dictionary<int, List<int>>();
            var restrictedTaskIds = new Dictionary<int, List<int>>();
            var jobAttachments = new Dictionary<int, List<Attachment>>();

            if (!jobList.IsNullOrEmpty())
            {
                // Stored jobs are read through GetBase, which this class does not override, and
                // compared with AreDifferent. A job that is stored and equal goes into neither
                // list.
                var jobLookup = base.GetBase().ToNullSafeDictionary(a => a.JobId);
                var insertJobList = new List<Job>();
                var updateJobList = new List<Job>();

                foreach (var job in jobList)
                {
                    var jobId = job.JobId;

                    if (!jobLookup.TryGetValue(jobId, out var savedVal))
                    {
                        insertJobList.Add(job);
                    }
                    else if (job.AreDifferent(savedVal))
                    {
                        updateJobList.Add(job);
                    }
                }

                if (!insertJobList.IsNullOrEmpty())
                {
                    count += base.InsertAll(insertJobList);
                }

                if (!updateJobList.IsNullOrEmpty())
                {
                    count += base.UpdateAll(updateJobList);
                }

                // Each JobId must occur only once in the list, because Dictionary.Add throws on a
                // repeated key, and by then the job rows above are already written. Null or empty
                // related lists are stored as empty lists, which later means that every stored row
                // of that kind for the job is removed.
                foreach (var job in jobList)
                {
                    var jobId = job.JobId;

                    // A null geofence is still added; the geofence step below treats it as a
                    // request to delete the stored geofence.
                    jobGeofenceMap.Add(Geofence.GeoFenceJobIdentifier(jobId), job.Geofence);
                    jobAddressMap.Add(jobId, job.JobAddress);
                    restrictedEmployeeIds.Add(jobId, !job.RestrictedEmployeeIds.IsNullOrEmpty() ? job.RestrictedEmployeeIds : new List<int>());
                    restrictedGroupIds.Add(jobId, !job.RestrictedGroupIds.IsNullOrEmpty() ? job.RestrictedGroupIds : new List<int>());
                    restrictedTaskIds.Add(jobId, !job.RestrictedTaskIds.IsNullOrEmpty() ? job.RestrictedTaskIds : new List<int>());
                    jobAttachments.Add(jobId, !job.Attachments.IsNullOrEmpty() ? job.Attachments : new List<Attachment>());
                }
            }

            #region Geofence Saving
            // Each identifier falls into one of four cases. Not stored and non-null inserts;
            // stored and null deletes; stored and different updates; not stored and null does
            // nothing.
            if (!jobGeofenceMap.IsNullOrEmpty())
            {
                var newJobGeofences = jobGeofenceMap;
                var dataAccess = _geofenceDataAccess;
                var savedJobGeofences = dataAccess.GetBase().ToNullSafeDictionary(a => a.Identifier);

                var insertGeofenceList = new List<Geofence>();
                var updateGeofenceList = new List<Geofence>();
                var deleteGeofenceList = new List<Geofence>();

                foreach (var kvp in newJobGeofences)
                {
                    var geofenceIdentifier = kvp.Key;
                    var geofence = kvp.Value;

                    if (!savedJobGeofences.TryGetValue(geofenceIdentifier, out var savedVal))
                    {
                        if (geofence != null)
                        {
                            insertGeofenceList.Add(geofence);
                        }
                    }
                    else if (geofence == null)
                    {
                        deleteGeofenceList.Add(savedVal);
                    }
                    else if (savedVal.AreDifferent(geofence))
                    {
                        updateGeofenceList.Add(geofence);
                    }
                }

                // The delete, insert and update lists hold distinct identifiers, so the order of
                // these three calls does not change the result.
                if (!deleteGeofenceList.IsNullOrEmpty())
                {
                    dataAccess.DeleteAll(deleteGeofenceList);
                }

                if (!insertGeofenceList.IsNullOrEmpty())
                {
                    dataAccess.InsertAll(insertGeofenceList);
                }

                if (!updateGeofenceList.IsNullOrEmpty())
                {
                    dataAccess.UpdateAll(updateGeofenceList);
                }
            }
            #endregion

            #region Job Address Saving
            // A changed address is not updated in place. It goes to insertList and its JobId to
            // jobIdHashset, so every stored address of that job is removed before the new one is
            // inserted, including any extra rows for the same job.
            if (!jobAddressMap.IsNullOrEmpty())
            {
                var newData = jobAddressMap;
                var dataAccess = _jobAddressDataAccess;
                var saved = dataAccess.GetBase().ToNullSafeDictionary(a => a.JobId);

                var insertList = new List<JobAddress>();
                var deleteList = new List<JobAddress>();

                var jobIdHashset = new HashSet<int>();


                foreach (var kvp in newData)
                {
                    int jobId = kvp.Key;
                    var element = kvp.Value;

                    if (!saved.TryGetValue(jobId, out var savedVal))
                    {
                        if (element != null)
                        {
                            insertList.Add(element);
                        }
                    }
                    else if (element == null)
                    {
                        deleteList.Add(savedVal);
                    }
                    else if (savedVal.AreDifferent(element))
                    {
                        insertList.Add(element);
                        jobIdHashset.Add(jobId);
                    }
                }

                if (!jobIdHashset.IsNullOrEmpty())
                {
                    // SQLite limits the number of parameters in an in clause, so above that limit the addresses are filtered in memory
                    var deleteOldAddress = jobIdHashset.Count < _jobAddressDataAccess.InClauseLimit() ? _jobAddressDataAccess.Get(_ => jobIdHashset.Contains(_.JobId)).ToNullSafeList() : _jobAddressDataAccess.Get().EmptyIfNull().Where(a => jobIdHashset.Contains(a.JobId)).ToList();
                    if (!deleteOldAddress.IsNullOrEmpty())
                    {
                        dataAccess.DeleteAll(deleteOldAddress);
                    }
                }

                // deleteList holds the stored addresses of jobs whose JobAddress is now null.
                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccess.DeleteAll(deleteList);
                }

                if (!insertList.IsNullOrEmpty()) // The updated objects should have been deleted above so we can insert them now
                {
                    dataAccess.InsertAll(insertList);
                }
            }
            #endregion

            #region Restricted Employee Id Saving
            // Ids are compared per job as sets. Stored rows whose EmployeeId is not in the new
            // list are deleted, new ids that are not stored are inserted, and ids in both are left
            // alone. For example, stored {1, 2, 3} and new [2, 4] give deletes for 1 and 3 and one
            // insert for 4.
            if (!restrictedEmployeeIds.IsNullOrEmpty())
            {
                var newData = restrictedEmployeeIds;
                var dataAccess = _jobRestrictionEmployeeDataAccess;
                // The one-argument overload groups whole rows by JobId, so deleteList can pass the
                // stored row objects straight to DeleteAll.
                var saved = dataAccess.GetBase().ToSafeDictionaryOfLists(a => a.JobId);

                var insertList = new List<JobRestrictionEmployee>();
                var deleteList = new List<JobRestrictionEmployee>();

                foreach (var kvp in newData)
                {
                    int jobId = kvp.Key;
                    var ids = kvp.Value;

                    // A job with no stored rows inserts every id. An id repeated in the new list
                    // gets one row per repetition, both here and in the loop below.
                    if (!saved.TryGetValue(jobId, out var savedIds))
                    {
                        foreach (var id in ids)
                        {
                            insertList.Add(new JobRestrictionEmployee { JobId = jobId, EmployeeId = id });
                        }

                        continue;
                    }

                    var existingSet = ids.ToHashSet();
                    foreach (var id in savedIds)
                    {
                        if (!existingSet.Contains(id.EmployeeId))
                        {
                            deleteList.Add(id);
                        }
                    }


                    // deleteHashSet holds the stored ids, and only ids missing from it are
                    // inserted.
                    var deleteHashSet = savedIds.Select(a => a.EmployeeId).ToHashSet();
                    foreach (int currentId in ids)
                    {
                        if (!deleteHashSet.Contains(currentId))
                        {
                            insertList.Add(new JobRestrictionEmployee { JobId = jobId, EmployeeId = currentId });
                        }
                    }
                }

                // Inserts and deletes touch different ids, so their order does not matter here.
                if (!insertList.IsNullOrEmpty())
                {
                    dataAccess.InsertAll(insertList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccess.DeleteAll(deleteList);
                }
            }
            #endregion

            #region Restricted Group Id Saving
            // Uses the same set comparison as the employee block, keyed on GroupId.
            if (!restrictedGroupIds.IsNullOrEmpty())
            {
                var newData = restrictedGroupIds;
                var dataAccess = _jobRestrictionGroupDataAccess;
                var saved = dataAccess.GetBase().ToSafeDictionaryOfLists(a => a.JobId);

                var insertList = new List<JobRestrictionGroup>();
                var deleteList = new List<JobRestrictionGroup>();

                foreach (var kvp in newData)
                {
                    int jobId = kvp.Key;
                    var ids = kvp.Value;

                    if (!saved.TryGetValue(jobId, out var savedIds))
                    {
                        foreach (var id in ids)
                        {
                            insertList.Add(new JobRestrictionGroup { JobId = jobId, GroupId = id });
                        }

                        continue;
                    }

                    var existingSet = ids.ToHashSet();
                    foreach (var id in savedIds)
                    {
                        if (!existingSet.Contains(id.GroupId))
                        {
                            deleteList.Add(id);
                        }
                    }


                    var deleteHashSet = savedIds.Select(a => a.GroupId).ToHashSet();
                    foreach (int currentId in ids)
                    {
                        if (!deleteHashSet.Contains(currentId))
                        {
                            insertList.Add(new JobRestrictionGroup { JobId = jobId, GroupId = currentId });
                        }
                    }
                }

                if (!insertList.IsNullOrEmpty())
                {
                    dataAccess.InsertAll(insertList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccess.DeleteAll(deleteList);
                }
            }
            #endregion

            #region Restricted Task Id Saving
            // Uses the same set comparison again, keyed on TaskId; because saved rows are grouped
            // per JobId, rows of jobs outside the list are never touched.
            if (!restrictedTaskIds.IsNullOrEmpty())
            {
                var newData = restrictedTaskIds;
                var dataAccess = _taskRestrictionJobDataAccess;
                var saved = dataAccess.GetBase().ToSafeDictionaryOfLists(a => a.JobId);

                var insertList = new List<TaskRestrictionJob>();
                var deleteList = new List<TaskRestrictionJob>();

                foreach (var kvp in newData)
                {
                    int jobId = kvp.Key;
                    var ids = kvp.Value;

                    if (!saved.TryGetValue(jobId, out var savedIds))
                    {
                        foreach (var id in ids)
                        {
                            insertList.Add(new TaskRestrictionJob { JobId = jobId, TaskId = id });
                        }

                        continue;
                    }

                    var existingSet = ids.ToHashSet();
                    foreach (var id in savedIds)
                    {
                        if (!existingSet.Contains(id.TaskId))
                        {
                            deleteList.Add(id);
                        }
                    }

                    var deleteHashSet = savedIds.Select(a => a.TaskId).ToHashSet();
                    foreach (int currentId in ids)
                    {
                        if (!deleteHashSet.Contains(currentId))
                        {
                            insertList.Add(new TaskRestrictionJob { JobId = jobId, TaskId = currentId });
                        }
                    }
                }

                if (!insertList.IsNullOrEmpty())
                {
                    dataAccess.InsertAll(insertList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccess.DeleteAll(deleteList);
                }
            }
            #endregion

            #region Job Attachments
            // Attachments are compared only by AttachmentId. A stored attachment whose id is still
            // present is kept as it is, even if other fields of the Attachment changed. New ones
            // are wrapped in JobAttachment rows that carry the job, the id and the Attachment
            // object.
            if (!jobAttachments.IsNullOrEmpty())
            {
                var newData = jobAttachments;
                var dataAccess = _jobAttachmentDataAccess;
                var saved = dataAccess.GetBase().ToSafeDictionaryOfLists(a => a.JobId);

                var insertList = new List<JobAttachment>();
                var deleteList = new List<JobAttachment>();

                foreach (var kvp in newData)
                {
                    int jobId = kvp.Key;
                    var attachment = kvp.Value;

                    if (!saved.TryGetValue(jobId, out var savedIds))
                    {
                        foreach (var id in attachment)
                        {
                            insertList.Add(new JobAttachment { AttachmentId = id.AttachmentId, JobId = jobId, Attachment = id });
                        }

                        continue;
                    }

                    var existingSet = attachment.Select(a => a.AttachmentId).ToHashSet();
                    foreach (var id in savedIds)
                    {
                        if (!existingSet.Contains(id.AttachmentId))
                        {
                            deleteList.Add(id);
                        }
                    }


                    var deleteHashSet = savedIds.Select(a => a.AttachmentId).ToHashSet();
                    foreach (var currentId in attachment)
                    {
                        if (!deleteHashSet.Contains(currentId.AttachmentId))
                        {
                            insertList.Add(new JobAttachment { AttachmentId = currentId.AttachmentId, JobId = jobId, Attachment = currentId });
                        }
                    }
                }

                if (!insertList.IsNullOrEmpty())
                {
                    dataAccess.InsertAll(insertList);
                }

                if (!deleteList.IsNullOrEmpty())
                {
                    dataAccess.DeleteAll(deleteList);
                }
            }
            #endregion

            // count reflects only job rows; the return values of the related-table writes above
            // are not used.
            return count;
        }

        /// <summary>
        /// Removes related rows first and the job rows last, each found by reading the store for
        /// the given JobIds. Returns the number of job rows deleted, or 0 when none of the ids are
        /// stored.
        /// </summary>
        private int DeleteAllChildData(IEnumerable<Job> jobList)
        {
            var count = 0;
            if (!jobList.IsNullOrEmpty())
            {
                // Geofences are keyed by the derived identifier, so a separate set of identifiers
                // is built and checked against the geofence access's own InClauseLimit.
                var identifierHashSet = jobList.Select(a => Geofence.GeoFenceJobIdentifier(a.JobId)).ToHashSet();
                if (!identifierHashSet.IsNullOrEmpty())
                {
                    var geofenceList = identifierHashSet.Count < _geofenceDataAccess.InClauseLimit() ? _geofenceDataAccess.GetBase(_ => identifierHashSet.Contains(_.Identifier)).ToNullSafeList() : _geofenceDataAccess.GetBase().EmptyIfNull().Where(a => identifierHashSet.Contains(a.Identifier)).ToList();
                    if (!geofenceList.IsNullOrEmpty())
                    {
                        _geofenceDataAccess.DeleteAll(geofenceList);
                    }
                }

                var jobIdHashSet = jobList.Select(a => a.JobId).ToHashSet();
                if (!jobIdHashSet.IsNullOrEmpty())
                {
                    // This one test against the address access's limit chooses, for every table
                    // below, between a query with an in clause and a full read filtered in memory.
                    // For example, with a limit of 500, 20 ids are queried directly while 600 ids
                    // cause every row to be read.
                    bool requiresCompositeInClause = jobIdHashSet.Count < _jobAddressDataAccess.InClauseLimit();
                    var jobAddressList = requiresCompositeInClause ? _jobAddressDataAccess.GetBase(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeList() : _jobAddressDataAccess.GetBase().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToList();
                    if (!jobAddressList.IsNullOrEmpty())
                    {
                        _jobAddressDataAccess.DeleteAll(jobAddressList);
                    }

                    var jobRestrictionEmployeeList = requiresCompositeInClause ? _jobRestrictionEmployeeDataAccess.GetBase(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeList() : _jobRestrictionEmployeeDataAccess.GetBase().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToList();
                    if (!jobRestrictionEmployeeList.IsNullOrEmpty())
                    {
                        _jobRestrictionEmployeeDataAccess.DeleteAll(jobRestrictionEmployeeList);
                    }

                    var jobRestrictionGroupList = requiresCompositeInClause ? _jobRestrictionGroupDataAccess.GetBase(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeList() : _jobRestrictionGroupDataAccess.GetBase().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToList();
                    if (!jobRestrictionGroupList.IsNullOrEmpty())
                    {
                        _jobRestrictionGroupDataAccess.DeleteAll(jobRestrictionGroupList);
                    }

                    var taskRestrictionJobList = requiresCompositeInClause ? _taskRestrictionJobDataAccess.GetBase(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeList() : _taskRestrictionJobDataAccess.GetBase().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToList();
                    if (!taskRestrictionJobList.IsNullOrEmpty())
                    {
                        _taskRestrictionJobDataAccess.DeleteAll(taskRestrictionJobList);
                    }

                    var jobAttachment = requiresCompositeInClause ? _jobAttachmentDataAccess.GetBase(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeList() : _jobAttachmentDataAccess.GetBase().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToList();
                    if (!jobAttachment.IsNullOrEmpty())
                    {
                        _jobAttachmentDataAccess.DeleteAll(jobAttachment);
                    }

                    // Last-used items also hold other entity types, so only rows with EntityType
                    // "job" and a matching EntityId are removed. The in-memory branch still
                    // narrows by type in its query.
                    var lastUsedEmployeeItemList = requiresCompositeInClause ? _lastUsedEmployeeItemDataAccess.GetBase(_ => _.EntityType == "job" && jobIdHashSet.Contains(_.EntityId)).ToNullSafeList() : _lastUsedEmployeeItemDataAccess.GetBase(_ => _.EntityType == "job").EmptyIfNull().Where(a => jobIdHashSet.Contains(a.EntityId)).ToList();
                    if (!lastUsedEmployeeItemList.IsNullOrEmpty())
                    {
                        _lastUsedEmployeeItemDataAccess.DeleteAll(lastUsedEmployeeItemList);
                    }

                    // Jobs go last, after every row that refers to them has been removed.
                    var jobListToDelete = requiresCompositeInClause ? this.GetBase(_ => jobIdHashSet.Contains(_.JobId)).ToNullSafeList() : this.GetBase().EmptyIfNull().Where(a => jobIdHashSet.Contains(a.JobId)).ToList();
                    if (!jobListToDelete.IsNullOrEmpty())
                    {
                        count = base.DeleteAll(jobListToDelete);
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Keeps one address per JobId, the one with the highest JobAddressId, and deletes the
        /// rest. For example, JobId 7 with addresses 10, 12 and 15 keeps 15 and deletes 10 and 12.
        /// Jobs with a single address are left untouched.
        /// </summary>
        public void CleanUpJobAddress()
        {
            // Sorting in descending order makes the first row seen for each JobId the one with the
            // highest id.
            var currentAddressList = _jobAddressDataAccess.Get().EmptyIfNull().OrderByDescending(a => a.JobAddressId);
            var uniqueIds = new HashSet<int>();
            List<JobAddress> invalidAddressList = new List<JobAddress>();
            foreach (var item in currentAddressList)
            {
                if (!uniqueIds.Contains(item.JobId))
                {
                    uniqueIds.Add(item.JobId);
                    continue;
                }
                invalidAddressList.Add(item);
            }
            if (!invalidAddressList.IsNullOrEmpty())
            {
                _jobAddressDataAccess.DeleteAll(invalidAddressList);
            }
        }
    }
}
