/*
 * Stores employee permission rows in SQLite and keeps two child tables, restricted employee ids
 * and restricted group ids, in step with the RestrictEmployeeIds and RestrictGroupIds lists on
 * each permission. Reads call the base query and then fill both lists from the child tables,
 * matched by EmployeeId. Every insert, replace and update path goes through one save routine. It
 * inserts new parents, updates changed ones and then diffs each employee's child rows against the
 * lists. Deletes remove child rows before the parent rows, and EmployeeId is the only key used to
 * match parents to stored rows and children.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace VelraNia.Mobile.Core.Permissions
{
	public class EmployeePermissionDataAccess : SharedSQLiteDataAccess<EmployeePermission>
	{
		/// <summary>
		/// Child rows pairing an EmployeeId with a RestrictEmployeeId; this data access's
		/// InClauseLimit also decides the query strategy for the group table and the parent table.
		/// </summary>
		private readonly IDataAccess<EmployeePermissionRestrictionEmployee>	_employeePermissionRestrictionEmployeeDataAccess;
		/// <summary>
		/// Child rows pairing an EmployeeId with a GroupId.
		/// </summary>
		private readonly IDataAccess<EmployeePermissionRestrictionGroup>	_employeePermissionRestrictionGroupDataAccess;

		public EmployeePermissionDataAccess(IVelraNiaDatabase db, IDataAccess<EmployeePermissionRestrictionEmployee> employeePermissionRestrictionEmployeeDa,
				IDataAccess<EmployeePermissionRestrictionGroup> employeePermissionRestrictionGroupDa)
				: base(db)
		{
			this._employeePermissionRestrictionEmployeeDataAccess	= employeePermissionRestrictionEmployeeDa;
			this._employeePermissionRestrictionGroupDataAccess		= employeePermissionRestrictionGroupDa;
		}

		/// <summary>
		/// An unfiltered read loads both child tables whole instead of filtering them by employee
		/// id.
		/// </summary>
		public override IEnumerable<EmployeePermission> Get()
		{
			IEnumerable<EmployeePermission> results = base.Get();
			// GetAllChildData is an iterator, so the child queries run only when the result is
			// enumerated, and they run again on each new enumeration.
			return this.GetAllChildData(results, getAll: true);
		}

		/// <summary>
		/// Child rows are fetched only for the employee ids in the filtered result.
		/// </summary>
		public override IEnumerable<EmployeePermission> Get(Expression<Func<EmployeePermission, bool>> predicate)
		{
			IEnumerable<EmployeePermission> results = base.Get(predicate);
			return this.GetAllChildData(results);
		}

		public override EmployeePermission Find(Expression<Func<EmployeePermission, bool>> predicate)
		{
			EmployeePermission result = base.Find(predicate);
			// When nothing matches, the null result passes through GetChildData unchanged.
			return this.GetChildData(result);
		}

		/// <summary>
		/// Insert, InsertOrReplace and Update share one behaviour: SaveAllChildData picks insert or
		/// update by EmployeeId. A null argument returns 0, and the count covers parent rows only,
		/// never child rows.
		/// </summary>
		public override int Insert(EmployeePermission employeePermission)
		{
			if (employeePermission == null)
				return 0;
			return this.SaveAllChildData(new List<EmployeePermission>() { employeePermission });
		}

		public override int InsertAll(IEnumerable<EmployeePermission> employeePermissionList)
		{
			if (employeePermissionList.IsNullOrEmpty())
				return 0;
			return this.SaveAllChildData(employeePermissionList);
		}

		public override int InsertOrReplace(EmployeePermission employeePermission)
		{
			if (employeePermission == null)
				return 0;
			return this.SaveAllChildData(new List<EmployeePermission>() { employeePermission });
		}

		public override int InsertOrReplaceAll(IEnumerable<EmployeePermission> employeePermissionList)
		{
			if (employeePermissionList.IsNullOrEmpty())
				return 0;
			return this.SaveAllChildData(employeePermissionList);
		}

		public override int Update(EmployeePermission employeePermission)
		{
			if (employeePermission == null)
				return 0;
			return this.SaveAllChildData(new List<EmployeePermission>() { employeePermission });
		}

		public override int UpdateAll(IEnumerable<EmployeePermission> employeePermissionList)
		{
			if (employeePermissionList.IsNullOrEmpty())
				return 0;
			return this.SaveAllChildData(employeePermissionList);
		}

		/// <summary>
		/// Stored rows are re-read by EmployeeId before deletion, so any stored permission with
		/// that id is removed, whatever the passed object's other fields hold.
		/// </summary>
		public override int Delete(EmployeePermission employeePermission)
		{
			if (employeePermission == null)
				return 0;
			return this.DeleteAllChildData(new List<EmployeePermission>(){ employeePermission });
		}

		public override int DeleteAll(IEnumerable<EmployeePermission> employeePermissionList)
		{
			if (employeePermissionList.IsNullOrEmpty())
				return 0;
			return this.DeleteAllChildData(employeePermissionList);
		}

		/// <summary>
		/// Each list is filled by its own query on EmployeeId. EmptyIfNull means a null query
		/// result still yields an empty list, never null.
		/// </summary>
		private EmployeePermission GetChildData(EmployeePermission employeePermission)
		{
			if (employeePermission != null)
			{
				employeePermission.RestrictEmployeeIds	=	this._employeePermissionRestrictionEmployeeDataAccess
																.Get(_ => _.EmployeeId == employeePermission.EmployeeId)
																.EmptyIfNull()
																.Select(a => a.RestrictEmployeeId)
																.ToList();
				employeePermission.RestrictGroupIds		=	this._employeePermissionRestrictionGroupDataAccess
																.Get(_ => _.EmployeeId == employeePermission.EmployeeId)
																.EmptyIfNull()
																.Select(a => a.GroupId)
																.ToList();
			}
			return employeePermission;
		}

		/// <summary>
		/// getAll is true only for the unfiltered Get. Otherwise child rows are limited to the
		/// employee ids present in employeePermissionList, which is enumerated twice.
		/// </summary>
		private IEnumerable<EmployeePermission> GetAllChildData(IEnumerable<EmployeePermission> employeePermissionList, bool getAll = false)
		{
			Dictionary<int, List<int>>	employeePermissionRestrictionEmployee	=	new Dictionary<int, List<int>>();
			Dictionary<int, List<int>>	employeePermissionRestrictionGroup		=	new Dictionary<int, List<int>>();

			if (getAll)
			{
				employeePermissionRestrictionEmployee	=	this._employeePermissionRestrictionEmployeeDataAccess
																.Get()
																.ToSafeDictionaryOfLists(
																	keySelector: a => a.EmployeeId,
																	valueSelector: a => a.RestrictEmployeeId);
				employeePermissionRestrictionGroup		=	this._employeePermissionRestrictionGroupDataAccess
																.Get()
																.ToSafeDictionaryOfLists(
																	keySelector: a => a.EmployeeId,
																	valueSelector: a => a.GroupId);
			}
			else
			{
				// The set removes duplicate ids, so each id is looked up once even if several
				// permissions share it.
				HashSet<int> employeeIdHashSet	=	employeePermissionList.Select(a => a.EmployeeId).ToHashSet();
				if (employeeIdHashSet.IsNullOrEmpty() == false)
				{
					// If the id count is below the limit, the Contains filter goes into the query.
					// Otherwise the whole table is read and filtered in memory. For example, 3 ids
					// with a limit above 3 use the query filter, while a count equal to the limit
					// does not.
					bool canUseWhere	= employeeIdHashSet.Count < this._employeePermissionRestrictionEmployeeDataAccess.InClauseLimit();
					employeePermissionRestrictionEmployee	=	canUseWhere
																? this._employeePermissionRestrictionEmployeeDataAccess.Get(_ => employeeIdHashSet.Contains(_.EmployeeId))
																				.ToSafeDictionaryOfLists(
																					keySelector: a => a.EmployeeId,
																					valueSelector: a => a.RestrictEmployeeId)
																: this._employeePermissionRestrictionEmployeeDataAccess.Get()
																	.EmptyIfNull()
																	.Where(a => employeeIdHashSet.Contains(a.EmployeeId))
																	.ToSafeDictionaryOfLists(
																		keySelector: a => a.EmployeeId,
																		valueSelector: a => a.RestrictEmployeeId);
					employeePermissionRestrictionGroup		=	canUseWhere
																? this._employeePermissionRestrictionGroupDataAccess.Get(_ => employeeIdHashSet.Contains(_.EmployeeId))
																				.ToSafeDictionaryOfLists(
																					keySelector: a => a.EmployeeId,
																					valueSelector: a => a.GroupId)
																: this._employeePermissionRestrictionGroupDataAccess.Get()
																	.EmptyIfNull()
																	.Where(a => employeeIdHashSet.Contains(a.EmployeeId))
																	.ToSafeDictionaryOfLists(
																		keySelector: a => a.EmployeeId,
																		valueSelector: a => a.GroupId);
				}
			}

			foreach (EmployeePermission employeePermission in employeePermissionList)
			{
				// Employees with no child rows get a new empty list, so both properties are never
				// null after a read.
				employeePermission.RestrictEmployeeIds	= employeePermissionRestrictionEmployee.TryGetValue(employeePermission.EmployeeId, out List<int> restrictEmpList) ? restrictEmpList : new List<int>();
				employeePermission.RestrictGroupIds		= employeePermissionRestrictionGroup.TryGetValue(employeePermission.EmployeeId, out List<int> restrictGrpList) ? restrictGrpList : new List<int>();

				yield return employeePermission;
			}
		}

		/// <summary>
		/// Returns the number of parent rows that base.InsertAll and base.UpdateAll report. Inserts
		/// and deletes of child rows are not counted.
		/// </summary>
		private int SaveAllChildData(IEnumerable<EmployeePermission> employeePermissionList)
		{
			int	saveCount	= 0;

			Dictionary<int, List<int>>	employeePermissionRestrictionEmployee	=	new Dictionary<int, List<int>>();
			Dictionary<int, List<int>>	employeePermissionRestrictionGroup		=	new Dictionary<int, List<int>>();

			if (employeePermissionList.IsNullOrEmpty() == false)
			{
				// The whole parent table is read on every save and keyed by EmployeeId to classify
				// the incoming permissions.
				Dictionary<int, EmployeePermission>	excDic					=	this.GetBase().ToNullSafeDictionary(a => a.EmployeeId);

				List<EmployeePermission>	insertList	= new List<EmployeePermission>();
				List<EmployeePermission>	updateList	= new List<EmployeePermission>();

				foreach (EmployeePermission employeePermission in employeePermissionList)
				{
					int employeePermissionId	= employeePermission.EmployeeId;

					// A new EmployeeId is inserted, an existing one is updated only when
					// AreDifferent reports a change, and an identical one is skipped. For example,
					// with ids 1 (new), 2 (changed) and 3 (unchanged), one row is inserted, one is
					// updated, and 3 adds nothing to saveCount.
					if (excDic.TryGetValue(employeePermissionId, out EmployeePermission existEmployeePermission) == false)
						insertList.Add(employeePermission);
					else if (existEmployeePermission.AreDifferent(employeePermission))
						updateList.Add(employeePermission);
				}

				if (insertList.IsNullOrEmpty() == false)
					saveCount	+= base.InsertAll(insertList);
				if (updateList.IsNullOrEmpty() == false)
					saveCount	+= base.UpdateAll(updateList);

				// Each EmployeeId may appear only once in the input, because Dictionary.Add throws
				// on a repeat. When that happens, the parent rows have already been written.
				foreach (EmployeePermission employeePermission in employeePermissionList)
				{
					int employeePermissionId	= employeePermission.EmployeeId;

					// A null or empty list maps to an empty list. The diff below then deletes
					// every stored restriction for that employee, so saving with no ids clears
					// them.
					employeePermissionRestrictionEmployee.Add(employeePermissionId,
						!employeePermission.RestrictEmployeeIds.IsNullOrEmpty()
						? employeePermission.RestrictEmployeeIds
						: new List<int>());

					employeePermissionRestrictionGroup.Add(employeePermissionId,
						!employeePermission.RestrictGroupIds.IsNullOrEmpty()
						? employeePermission.RestrictGroupIds
						: new List<int>());
				}
			}

			// This block runs on every non-empty save, since each input permission adds an entry
			// above, even an empty one.
			if (employeePermissionRestrictionEmployee.IsNullOrEmpty() == false)
			{
				// All existing restriction rows are loaded and grouped by EmployeeId, including
				// rows for employees not in this save. Only keys from the input are visited below.
				Dictionary<int, List<EmployeePermissionRestrictionEmployee>> existEdict	=	this._employeePermissionRestrictionEmployeeDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.EmployeeId);

				List<EmployeePermissionRestrictionEmployee>	insertList	= new List<EmployeePermissionRestrictionEmployee>();
				List<EmployeePermissionRestrictionEmployee>	deleteList	= new List<EmployeePermissionRestrictionEmployee>();

				foreach (KeyValuePair<int, List<int>> rstEdict in employeePermissionRestrictionEmployee)
				{
					int			employeeId		= rstEdict.Key;
					List<int>	restrictEmpIds	= rstEdict.Value;

					// If the employee has no stored rows, every wanted id becomes a new row.
					if (existEdict.TryGetValue(employeeId, out List<EmployeePermissionRestrictionEmployee> restrictEmployeeList) == false)
					{
						foreach (int restrictEmpId in restrictEmpIds)
						{
							insertList.Add(new EmployeePermissionRestrictionEmployee()
							{
								EmployeeId			= employeeId,
								RestrictEmployeeId	= restrictEmpId,
							});
						}
					}
					else
					{
						// This diffs stored rows against wanted ids. For example, stored {5, 7}
						// and wanted {7, 9} delete the row for 5, insert 9 and leave 7 untouched.
						HashSet<int> restrictEmpIdSet = restrictEmpIds.ToHashSet();

						foreach (EmployeePermissionRestrictionEmployee restrictEmployee in restrictEmployeeList)
						{
							if (restrictEmpIdSet.Contains(restrictEmployee.RestrictEmployeeId) == false)
								deleteList.Add(restrictEmployee);
						}

						HashSet<int> restrictEmployeeIdSet = restrictEmployeeList.Select(a => a.RestrictEmployeeId).ToHashSet();

						foreach (int restrictEmpId in restrictEmpIds)
						{
							if (restrictEmployeeIdSet.Contains(restrictEmpId) == false)
							{
								insertList.Add(new EmployeePermissionRestrictionEmployee()
								{
									EmployeeId			= employeeId,
									RestrictEmployeeId	= restrictEmpId,
								});
							}
						}
					}
				}

				// Child inserts are written before child deletes. The two lists never touch the
				// same RestrictEmployeeId for an employee, so the order does not change the
				// outcome.
				if (insertList.IsNullOrEmpty() == false)
					this._employeePermissionRestrictionEmployeeDataAccess.InsertAll(insertList);
				if (deleteList.IsNullOrEmpty() == false)
					this._employeePermissionRestrictionEmployeeDataAccess.DeleteAll(deleteList);
			}

			if (employeePermissionRestrictionGroup.IsNullOrEmpty() == false)
			{
				// The group table follows the same load-all, group-by-EmployeeId and diff steps as
				// the employee restrictions above, using GroupId as the compared value.
				Dictionary<int, List<EmployeePermissionRestrictionGroup>> existGdict	= this._employeePermissionRestrictionGroupDataAccess.GetBase().ToSafeDictionaryOfLists(a => a.EmployeeId);

				List<EmployeePermissionRestrictionGroup>	insertList	= new List<EmployeePermissionRestrictionGroup>();
				List<EmployeePermissionRestrictionGroup>	deleteList	= new List<EmployeePermissionRestrictionGroup>();

				foreach (KeyValuePair<int, List<int>> rstGdict in employeePermissionRestrictionGroup)
				{
					int			employeeId	= rstGdict.Key;
					List<int>	groupIds	= rstGdict.Value;

					if (existGdict.TryGetValue(employeeId, out List<EmployeePermissionRestrictionGroup> restrictGroupList) == false)
					{
						foreach (int groupId in groupIds)
						{
							insertList.Add(new EmployeePermissionRestrictionGroup()
							{
								EmployeeId	= employeeId,
								GroupId		= groupId,
							});
						}
					}
					else
					{
						// For example, stored groups {2, 4} and wanted {4} delete the row for
						// group 2 and insert nothing.
						HashSet<int> groupIdSet	= groupIds.ToHashSet();

						foreach (EmployeePermissionRestrictionGroup restrictGroup in restrictGroupList)
						{
							if (groupIdSet.Contains(restrictGroup.GroupId) == false)
								deleteList.Add(restrictGroup);
						}

						HashSet<int> restrictGroupIdSet = restrictGroupList.Select(a => a.GroupId).ToHashSet();

						foreach (int groupId in groupIds)
						{
							if (restrictGroupIdSet.Contains(groupId) == false)
							{
								insertList.Add(new EmployeePermissionRestrictionGroup()
								{
									EmployeeId	= employeeId,
									GroupId		= groupId,
								});
							}
						}
					}
				}

				if (insertList.IsNullOrEmpty() == false)
					this._employeePermissionRestrictionGroupDataAccess.InsertAll(insertList);
				if (deleteList.IsNullOrEmpty() == false)
					this._employeePermissionRestrictionGroupDataAccess.DeleteAll(deleteList);
			}

			return saveCount;
		}

		/// <summary>
		/// Child rows are removed before parent rows. The returned count covers only the parent
		/// rows deleted by base.DeleteAll.
		/// </summary>
		private int DeleteAllChildData(IEnumerable<EmployeePermission> employeePermissionList)
		{
			int	deleteCount	= 0;

			if (employeePermissionList.IsNullOrEmpty() == false)
			{
				// Deletion works on distinct EmployeeIds, so passing two permissions with the same
				// id deletes that employee's rows once.
				HashSet<int> employeeIdHashSet	= employeePermissionList.Select(p => p.EmployeeId).ToHashSet();
				if (employeeIdHashSet.IsNullOrEmpty() == false)
				{
					// One flag, taken from the restriction-employee limit, chooses between a query
					// filter and an in-memory filter for all three tables below.
					bool canUseWhere	= employeeIdHashSet.Count < this._employeePermissionRestrictionEmployeeDataAccess.InClauseLimit();

					List<EmployeePermissionRestrictionEmployee> epreList	= canUseWhere
																		? this._employeePermissionRestrictionEmployeeDataAccess.GetBase(_ => employeeIdHashSet.Contains(_.EmployeeId)).ToNullSafeList()
																		: this._employeePermissionRestrictionEmployeeDataAccess.GetBase()
																			.EmptyIfNull()
																			.Where(a => employeeIdHashSet.Contains(a.EmployeeId))
																			.ToList();
					if (epreList.IsNullOrEmpty() == false)
						this._employeePermissionRestrictionEmployeeDataAccess.DeleteAll(epreList);

					List<EmployeePermissionRestrictionGroup> epreGroupList = canUseWhere
																		? this._employeePermissionRestrictionGroupDataAccess.GetBase(_ => employeeIdHashSet.Contains(_.EmployeeId)).ToNullSafeList()
																		: this._employeePermissionRestrictionGroupDataAccess.GetBase()
																			.EmptyIfNull()
																			.Where(a => employeeIdHashSet.Contains(a.EmployeeId))
																			.ToList();
					if (epreGroupList.IsNullOrEmpty() == false)
						this._employeePermissionRestrictionGroupDataAccess.DeleteAll(epreGroupList);

					// Parents are re-read from storage rather than deleted from the passed
					// objects, so ids with no stored row add nothing to deleteCount.
					List<EmployeePermission> epList			= canUseWhere
															? this.GetBase(_ => employeeIdHashSet.Contains(_.EmployeeId)).ToNullSafeList()
															: this.GetBase()
																.EmptyIfNull()
																.Where(a => employeeIdHashSet.Contains(a.EmployeeId))
																.ToList();
					if (epList.IsNullOrEmpty() == false)
						deleteCount	+= base.DeleteAll(epList);
				}
			}
			return deleteCount;
		}
	}
}
