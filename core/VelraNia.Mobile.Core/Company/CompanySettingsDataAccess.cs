/*
 * Reads, saves and deletes company settings together with their job stages, which are stored
 * through a separate job stage data access and joined by CompanyId. Reads attach each company's
 * stages after the base query. Insert and update both go through one save routine that splits
 * companies into inserts and updates, then brings the stored stages in line with the incoming
 * lists. Deletes remove the stages before the company rows. The counts returned cover company
 * settings rows only.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services.DataPersistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VelraNia.Mobile.Core.Company
{
	public class CompanySettingsDataAccess : SharedSQLiteDataAccess<CompanySettings>
	{
		/// <summary>
		/// Job stage store used to load, reconcile and delete the child rows, matched to companies
		/// by CompanyId.
		/// </summary>
		private readonly IDataAccess<JobStage> _jobStageDataAccess;

		public CompanySettingsDataAccess(IVelraNiaDatabase db, IDataAccess<JobStage> jobStageDataAccess) : base(db)
		{
			_jobStageDataAccess = jobStageDataAccess;
		}

		public override IEnumerable<CompanySettings> Get()
		{
			var companySettingsList = base.Get();

			// The result is lazy: stages are queried only when the caller starts enumerating, and
			// again on each new enumeration.
			return GetAllChildData(companySettingsList);
		}

		public override IEnumerable<CompanySettings> Get(Expression<Func<CompanySettings, bool>> predicate)
		{
			var companySettingsList = base.Get(predicate);
			
			return GetAllChildData(companySettingsList);
		}

		public override CompanySettings Find(Expression<Func<CompanySettings, bool>> predicate)
		{
			var results = base.Find(predicate);

			// Find can return null; GetChildData hands null back unchanged.
			return GetChildData(results);
		}

		/// <summary>
		/// Insert and Update share the same save path, so inserting a company that already exists
		/// updates it, and updating an unknown one inserts it.
		/// </summary>
		public override int Insert(CompanySettings companySettings)
		{
			if (companySettings == null)
			{
				return 0;
			}

			var companySettingsList = new List<CompanySettings> {companySettings};

			return SaveAllChildData(companySettingsList);
		}

		public override int InsertAll(IEnumerable<CompanySettings> companySettingsList)
		{
			if (companySettingsList.IsNullOrEmpty())
			{
				return 0;
			}
			
			return SaveAllChildData(companySettingsList);
		}

		public override int Update(CompanySettings companySettings)
		{
			if (companySettings == null)
			{
				return 0;
			}

			var companySettingsList = new List<CompanySettings> {companySettings};

			return SaveAllChildData(companySettingsList);
		}

		public override int UpdateAll(IEnumerable<CompanySettings> companySettingsList)
		{
			if (companySettingsList.IsNullOrEmpty())
			{
				return 0;
			}
			
			return SaveAllChildData(companySettingsList);
		}

		public override int Delete(CompanySettings companySettings)
		{
			if (companySettings == null)
			{
				return 0;
			}

			var companySettingsList = new List<CompanySettings> {companySettings};

			return DeleteAllChildData(companySettingsList);
		}

		public override int DeleteAll(IEnumerable<CompanySettings> companySettingsList)
		{
			if (companySettingsList.IsNullOrEmpty())
			{
				return 0;
			}
			
			return DeleteAllChildData(companySettingsList);
		}
		
		#region Private Methods

		private CompanySettings GetChildData(CompanySettings companySettings)
		{
			if (companySettings != null)
			{
				// Runs a query filtered to this one company's stages.
				companySettings.JobStages = _jobStageDataAccess.Get(_ => _.CompanyId == companySettings.CompanyId).ToNullSafeList();
			}

			return companySettings;
		}

		private IEnumerable<CompanySettings> GetAllChildData(IEnumerable<CompanySettings> companySettingsList)
		{
			// All stages are read once and grouped by CompanyId, so a list of N companies costs
			// one stage query instead of N.
			var jobStageTable = _jobStageDataAccess.Get().ToSafeDictionaryOfLists(a => a.CompanyId);

			foreach (var companySettings in companySettingsList)
			{
				// Companies with no stored stages get a new empty list rather than keeping
				// whatever JobStages they held before.
				companySettings.JobStages = jobStageTable.TryGetValue(companySettings.CompanyId, out var jobStages) ? jobStages : new List<JobStage>();
				
				yield return companySettings;
			}
		}

		private int SaveAllChildData(IEnumerable<CompanySettings> companySettingsList)
		{
			var insertUpdateCount = 0;

			var jobStageChildInsertAllTable = new Dictionary<int, List<JobStage>>();

			if (!companySettingsList.IsNullOrEmpty())
			{
				// Stored rows keyed by CompanyId decide the split: an unseen id is inserted, a
				// known id is updated only when AreDifferent reports a change, and an unchanged
				// one is skipped and not counted.
				var companySettingsTable = GetBase().ToNullSafeDictionary(_ => _.CompanyId);

				var companySettingsListInsertAll = new List<CompanySettings>();
				var companySettingsListUpdateAll = new List<CompanySettings>();
				
				foreach (var companySettings in companySettingsList)
				{
					var id = companySettings.CompanyId;

					if (!companySettingsTable.TryGetValue(id, out var item))
					{
						companySettingsListInsertAll.Add(companySettings);
					}
					else if (item.AreDifferent(companySettings))
					{
						companySettingsListUpdateAll.Add(companySettings);
					}
				}

				if (!companySettingsListInsertAll.IsNullOrEmpty())
				{
					insertUpdateCount += base.InsertAll(companySettingsListInsertAll);
				}

				if (!companySettingsListUpdateAll.IsNullOrEmpty())
				{
					insertUpdateCount += base.UpdateAll(companySettingsListUpdateAll);
				}

				foreach (var companySettings in companySettingsList)
				{
					var id = companySettings.CompanyId;

					// Every company gets an entry even when it has no stages, so a null or empty
					// JobStages list deletes all stored stages for that company; Add throws if two
					// inputs share a CompanyId.
					jobStageChildInsertAllTable.Add(id, !companySettings.JobStages.IsNullOrEmpty() ? companySettings.JobStages : new List<JobStage>());
				}
			}

			if (!jobStageChildInsertAllTable.IsNullOrEmpty())
			{
				// Per company, for example stored stage ids {1,2} and incoming {2,3}: stage 1 is
				// deleted, 3 is inserted, and 2 is updated only if AreDifferent finds a change.
				var jobStageTable = _jobStageDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.CompanyId);

				var jobStageListInsertAll = new List<JobStage>();
				var jobStageListUpdateAll = new List<JobStage>();
				var jobStageListDeleteAll = new List<JobStage>();

				foreach (var jobStageChildInsertAllPair in jobStageChildInsertAllTable)
				{
					var companyId = jobStageChildInsertAllPair.Key;

					var childInsertAllList = jobStageChildInsertAllPair.Value;

					// No stored stages exist for this company, so every incoming stage is new.
					if (!jobStageTable.TryGetValue(companyId, out var jobStageList))
					{
						foreach (var childInsertAllItem in childInsertAllList)
						{
							jobStageListInsertAll.Add(childInsertAllItem);
						}
					}
					else
					{
						var jobStageInsertAllIds = childInsertAllList.Select(a => a.JobStageId).ToHashSet();

						foreach (var jobStageItem in jobStageList)
						{
							if (!jobStageInsertAllIds.Contains(jobStageItem.JobStageId))
							{
								jobStageListDeleteAll.Add(jobStageItem);
							}
						}

						// Keyed by JobStageId; ToDictionary throws if one company's stored stages
						// repeat an id.
						var jobStageTable2 = jobStageList.ToDictionary(a => a.JobStageId);

						foreach (var childInsertAllItem in childInsertAllList)
						{
							if (!jobStageTable2.TryGetValue(childInsertAllItem.JobStageId, out var item2))
							{
								jobStageListInsertAll.Add(childInsertAllItem);
							}
							else if (item2.AreDifferent(childInsertAllItem))
							{
								jobStageListUpdateAll.Add(childInsertAllItem);
							}
						}
					}
				}

				if (!jobStageListInsertAll.IsNullOrEmpty())
				{
					// Stage writes are not added to insertUpdateCount.
					_jobStageDataAccess.InsertAll(jobStageListInsertAll);
				}

				if (!jobStageListUpdateAll.IsNullOrEmpty())
				{
					_jobStageDataAccess.UpdateAll(jobStageListUpdateAll);
				}

				if (!jobStageListDeleteAll.IsNullOrEmpty())
				{
					_jobStageDataAccess.DeleteAll(jobStageListDeleteAll);
				}
			}

			return insertUpdateCount;
		}
		
		private int DeleteAllChildData(IEnumerable<CompanySettings> companySettingsList)
		{
			var deleteCount = 0;

			if (!companySettingsList.IsNullOrEmpty())
			{
				var companyIdHashSet = companySettingsList.Select(a => a.CompanyId).ToHashSet();

				if (!companyIdHashSet.IsNullOrEmpty())
				{
					// Below the store's InClauseLimit the ids go into the query predicate; at or
					// above it, every row is read and filtered in memory so the query stays within
					// that limit.
					var inClauseFlag = companyIdHashSet.Count < _jobStageDataAccess.InClauseLimit();

					var jobStageDeleteAllList = (inClauseFlag
						                            ? _jobStageDataAccess.GetBase(_ => companyIdHashSet.Contains(_.CompanyId))
						                            : _jobStageDataAccess.GetBase().EmptyIfNull().Where(a => companyIdHashSet.Contains(a.CompanyId)))
					                            .ToNullSafeList();

					// Stages are removed before the company rows they belong to.
					if (!jobStageDeleteAllList.IsNullOrEmpty())
					{
						_jobStageDataAccess.DeleteAll(jobStageDeleteAllList);
					}

					var companySettingsDeleteAllList = (inClauseFlag
						                                   ? GetBase(_ => companyIdHashSet.Contains(_.CompanyId))
						                                   : GetBase().EmptyIfNull().Where(a => companyIdHashSet.Contains(a.CompanyId)))
					                                   .ToNullSafeList();

					if (!companySettingsDeleteAllList.IsNullOrEmpty())
					{
						// Only company settings rows count toward the returned total.
						deleteCount += base.DeleteAll(companySettingsDeleteAllList);
					}
				}
			}

			return deleteCount;
		}
		#endregion
	}
}
