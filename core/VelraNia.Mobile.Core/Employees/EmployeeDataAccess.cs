/*
 * Stores employees in the shared SQLite store and keeps each employee's single EmployeePermission
 * record in step with it through a second data access object. Reads run the base query and then
 * attach permissions by EmployeeId. Writes upsert the employees and then their non-null
 * permissions. Deletes remove matching permission rows before the employee rows. Both reads and
 * deletes choose between an IN-style query and a full table scan filtered in memory, depending on
 * how the id count compares with the permission store's InClauseLimit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core.Employees
{
    public class EmployeeDataAccess : SharedSQLiteDataAccess<Employee>
    {
        readonly IDataAccess<EmployeePermission> _employeePermissionDataAccess;
        public EmployeeDataAccess(IVelraNiaDatabase db, IDataAccess<EmployeePermission> employeePermissionDataAccess) : base(db)
        {
            _employeePermissionDataAccess = employeePermissionDataAccess;
        }

        /// <summary>
        /// With no filter every employee is returned, so all permission rows are loaded at once
        /// instead of building an id set.
        /// </summary>
        public override IEnumerable<Employee> Get()
        {
            var employeeList = base.Get();

            return GetAllChildData(employeeList, true);
        }

        /// <summary>
        /// Permissions are fetched only for the ids of the employees the predicate returned.
        /// </summary>
        public override IEnumerable<Employee> Get(Expression<Func<Employee, bool>> predicate)
        {
            var employeeList = base.Get(predicate);

            return GetAllChildData(employeeList);
        }

        /// <summary>
        /// A null result from the base lookup is passed through unchanged.
        /// </summary>
        public override Employee Find(Expression<Func<Employee, bool>> predicate)
        {
            var employee = base.Find(predicate);

            return GetChildData(employee);
        }

        /// <summary>
        /// Insert, Update and their list forms all end in SaveAllChildData, which upserts.
        /// Inserting an existing id replaces it, and updating a missing id adds it. A null employee
        /// returns 0 without touching the store.
        /// </summary>
        public override int Insert(Employee employee)
        {
            if (employee == null)
            {
                return 0;
            }

            List<Employee> employeeList = new List<Employee> { employee };

            return SaveAllChildData(employeeList);
        }

        public override int InsertAll(IEnumerable<Employee> employeeList)
        {
            if (employeeList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(employeeList);
        }

        public override int InsertOrReplaceAll(IEnumerable<Employee> employeeList)
        {
            if (employeeList.IsNullOrEmpty())
            {
                return 0;
            }

            // The sequence is copied to a list first because SaveAllChildData walks its input more
            // than once.
            return SaveAllChildData(employeeList.ToList());
        }

        public override int Update(Employee employee)
        {
            if (employee == null)
            {
                return 0;
            }

            List<Employee> employeeList = new List<Employee> { employee };

            return SaveAllChildData(employeeList);
        }

        public override int UpdateAll(IEnumerable<Employee> employeeList)
        {
            if (employeeList.IsNullOrEmpty())
            {
                return 0;
            }

            return SaveAllChildData(employeeList);
        }

        /// <summary>
        /// Deletion works by EmployeeId: the passed object is used only for its id, and the rows
        /// actually deleted are read again from the store.
        /// </summary>
        public override int Delete(Employee employee)
        {
            if (employee == null)
            {
                return 0;
            }

            List<Employee> employeeList = new List<Employee> { employee };

            return DeleteAllChildData(employeeList);
        }

        public override int DeleteAll(IEnumerable<Employee> employeeList)
        {
            if (employeeList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChildData(employeeList);
        }

        /// <summary>
        /// Permissions is replaced with the single record Find returns for this EmployeeId, which
        /// may be null when none matches.
        /// </summary>
        Employee GetChildData(Employee employee)
        {
            if (employee != null)
            {
                employee.Permissions = _employeePermissionDataAccess.Find(_ => _.EmployeeId == employee.EmployeeId);
            }

            return employee;
        }

        /// <summary>
        /// This is a lazy iterator: the permission query runs only when the result is first
        /// enumerated, and again on every new enumeration. Employees with no matching record get
        /// Permissions set to null, which overwrites any value they already held.
        /// </summary>
        IEnumerable<Employee> GetAllChildData(IEnumerable<Employee> employeeList, bool getAll = false)
        {
            Dictionary<int, EmployeePermission> employeePermissionTable = new Dictionary<int, EmployeePermission>();

            if (getAll)
            {
                employeePermissionTable = _employeePermissionDataAccess.Get().ToNullSafeDictionary(a => { return a.EmployeeId; });
            }
            else
            {
                var employeeIdHashSet = employeeList.Select(a => a.EmployeeId).ToHashSet();

                if (!employeeIdHashSet.IsNullOrEmpty())
                {
                    // The IN query is used only while the id count is strictly below the limit.
                    // For example, with a limit of 500, 499 ids are queried directly, while 500
                    // load the whole permission table and filter it here.
                    employeePermissionTable = employeeIdHashSet.Count < _employeePermissionDataAccess.InClauseLimit() ?
                        _employeePermissionDataAccess.Get(_ => employeeIdHashSet.Contains(_.EmployeeId)).ToNullSafeDictionary(a => { return a.EmployeeId; }) :
                        _employeePermissionDataAccess.Get().EmptyIfNull().Where(a => employeeIdHashSet.Contains(a.EmployeeId)).ToDictionary(a => { return a.EmployeeId; });
                }
            }

            foreach (Employee employee in employeeList)
            {
                employee.Permissions = employeePermissionTable.TryGetValue(employee.EmployeeId, out var permission) ? permission : null;

                yield return employee;
            }
        }

        /// <summary>
        /// Returns only the employee row count from the base upsert; permission rows are written
        /// afterwards and their count is ignored. An employee whose Permissions is null leaves any
        /// stored permission row as it is.
        /// </summary>
        int SaveAllChildData(IEnumerable<Employee> employeeList)
        {
            int returnValue = 0;

            if (!employeeList.IsNullOrEmpty())
            {
                returnValue += base.InsertOrReplaceAll(employeeList);

                List<EmployeePermission> employeePermissionList = employeeList.Where(a => a.Permissions != null).Select(a => a.Permissions).ToList();

                if (!employeePermissionList.IsNullOrEmpty())
                {
                    _employeePermissionDataAccess.InsertOrReplaceAll(employeePermissionList);
                }
            }

            return returnValue;
        }

        int DeleteAllChildData(IEnumerable<Employee> employeeList)
        {
            int returnVaue = 0;

            if (!employeeList.IsNullOrEmpty())
            {
                var employeeIdHashset = employeeList.Select(a => a.EmployeeId).ToHashSet();

                if (!employeeIdHashset.IsNullOrEmpty())
                {
                    bool belowInClauseLimit = employeeIdHashset.Count < _employeePermissionDataAccess.InClauseLimit();

                    // Permission rows are removed first and the employee rows second. Each set is
                    // looked up again by id, so only rows present in the store are passed to
                    // DeleteAll.
                    var employeePermissionList = belowInClauseLimit ? _employeePermissionDataAccess.GetBase(_ => employeeIdHashset.Contains(_.EmployeeId)).ToNullSafeList() :
                        _employeePermissionDataAccess.GetBase().EmptyIfNull().Where(a => employeeIdHashset.Contains(a.EmployeeId)).ToList();

                    if (!employeePermissionList.IsNullOrEmpty())
                    {
                        _employeePermissionDataAccess.DeleteAll(employeePermissionList);
                    }

                    var employessToDelete = belowInClauseLimit ? GetBase(_ => employeeIdHashset.Contains(_.EmployeeId)).ToNullSafeList()
                        : GetBase().EmptyIfNull().Where(a => employeeIdHashset.Contains(a.EmployeeId)).ToList();

                    if (!employessToDelete.IsNullOrEmpty())
                    {
                        // Only employee deletions count toward the returned total.
                        returnVaue += base.DeleteAll(employessToDelete);
                    }
                }
            }

            return returnVaue;
        }
    }
}
