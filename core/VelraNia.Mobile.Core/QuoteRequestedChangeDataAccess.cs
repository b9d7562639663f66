/*
 * Loads quote requested change records through the shared SQLite base class and attaches to each
 * one its Employee, fetched through the injected employee data access. A single record from Find
 * gets its own employee lookup. A list gathers its distinct employee ids and fetches those
 * employees in one batch, then assigns them from a dictionary while the results are enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core
{
	public class QuoteRequestedChangeDataAccess : SharedSQLiteDataAccess<QuoteRequestedChange>
	{
		private readonly IDataAccess<Employee> _employeeDataAccess;

		public QuoteRequestedChangeDataAccess(IVelraNiaDatabase db, IDataAccess<Employee> employeeDataAccess) : base(db)
		{
			_employeeDataAccess = employeeDataAccess;
		}

		public override IEnumerable<QuoteRequestedChange> Get()
		{
			var items = base.Get();
			return GetAllChildData(items);
		}

		public override IEnumerable<QuoteRequestedChange> Get(Expression<System.Func<QuoteRequestedChange, bool>> predicate)
		{
			var items = base.Get(predicate);
			return GetAllChildData(items);
		}

		public override QuoteRequestedChange Find(Expression<System.Func<QuoteRequestedChange, bool>> predicate)
		{
			var item = base.Find(predicate);
			return GetChildData(item);
		}

		private QuoteRequestedChange GetChildData(QuoteRequestedChange quoteRequestedChange)
		{
			// A null result from the base Find is passed back as is, and records without an
			// EmployeeId keep whatever Employee they already had.
			if (quoteRequestedChange != null)
			{
				if (quoteRequestedChange.EmployeeId.HasValue)
					quoteRequestedChange.Employee = _employeeDataAccess.Find(_ => _.EmployeeId == quoteRequestedChange.EmployeeId.Value);
			}
			return quoteRequestedChange;
		}

		/// <summary>
		/// As an iterator, nothing here runs, including the employee query, until the returned
		/// sequence is first enumerated.
		/// </summary>
		private IEnumerable<QuoteRequestedChange> GetAllChildData(IEnumerable<QuoteRequestedChange> quoteRequestedChangeList)
		{
			var employeeIdHashSet = quoteRequestedChangeList.Where(a => a.EmployeeId.HasValue).Select(a => a.EmployeeId).ToHashSet();
			// With ids below the limit, one filtered query is used. Otherwise every employee is
			// loaded and filtered in memory. For example, with a limit of 500, 3 ids take the
			// first path and 600 ids take the second.
			var singleQueryMaxCount = employeeIdHashSet.Count < _employeeDataAccess.InClauseLimit();
			var employeeDictionary = singleQueryMaxCount
										? _employeeDataAccess.Get(_ => employeeIdHashSet.Contains(_.EmployeeId)).ToNullSafeDictionary(a => a.EmployeeId)
										: _employeeDataAccess.Get().EmptyIfNull().Where(a => employeeIdHashSet.Contains(a.EmployeeId)).ToDictionary(a => a.EmployeeId);

			foreach (var quoteRequestedChange in quoteRequestedChangeList)
			{
				// Records with no EmployeeId, or whose employee was not found, get Employee set to
				// null.
				quoteRequestedChange.Employee = quoteRequestedChange.EmployeeId.HasValue && employeeDictionary.TryGetValue(quoteRequestedChange.EmployeeId.Value, out var childEntity2) ? childEntity2 : null;
				yield return quoteRequestedChange;
			}
		}
	}
}
