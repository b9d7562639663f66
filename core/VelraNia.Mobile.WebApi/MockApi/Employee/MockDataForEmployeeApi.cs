/*
 * Holds four fixed employee records, all with CompanyId 1, and builds the sync packages that
 * MockEmployeeApi returns. Both package builders index directly into the shared array, so it must
 * keep at least four entries. Every caller receives the same EmployeeModel instances, so a change
 * made to one record is seen by all later callers.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi.Employee
{
    class MockDataForEmployeeApi
    {
        /// <summary>
        /// readonly fixes only the array reference. Its elements can still be replaced, and the
        /// objects they hold can still be modified, through this field or through Employees.
        /// </summary>
        public readonly static EmployeeModel[] _employees = new EmployeeModel[]
        {
                new EmployeeModel
                {
                    // EmployeeId runs 1 to 4, one more than each record's array index.
                    // MockEmployeeApi.GetEmployeeAsync looks records up by this value. Only this
                    // record sets Password.
                    EmployeeId = 1,
                    CompanyId = 1,
                    Color = "#000000",
                    CompanyName = "Test Company",
                    Email = "test1@email.com",
                    FirstName = "Test1",
                    LastName = "Dude1",
                    KioskPin = "1111",
                    Password = "dassaddfsadwawd",
                    Permissions = new EmployeePermissionModel()
                },
                new EmployeeModel
                {
                    EmployeeId = 2,
                    CompanyId = 1,
                    Color = "#000000",
                    CompanyName = "Test Company",
                    Email = "test2@email.com",
                    FirstName = "Test2",
                    LastName = "Dude2",
                    KioskPin = "2222",
                    Permissions = new EmployeePermissionModel()
                },
                new EmployeeModel
                {
                    EmployeeId = 3,
                    CompanyId = 1,
                    Color = "#000000",
                    CompanyName = "Test Company",
                    Email = "test3@email.com",
                    FirstName = "Test3",
                    LastName = "Dude3",
                    KioskPin = "3333",
                    Permissions = new EmployeePermissionModel()
                },
                new EmployeeModel
                {
                    EmployeeId = 4,
                    CompanyId = 1,
                    Color = "#000000",
                    CompanyName = "Test Company",
                    Email = "test4@email.com",
                    FirstName = "Test4",
                    LastName = "Dude4",
                    KioskPin = "4444",
                    Permissions = new EmployeePermissionModel()
                }
        };
        
        /// <summary>
        /// Refers to the same array as _employees, typed as a sequence, so readers enumerate the
        /// live records rather than a copy.
        /// </summary>
        internal readonly static IEnumerable<EmployeeModel> Employees = _employees;

        /// <summary>
        /// lastSync is not used. The package lists the employee with id 3 (index 2) as deleted and
        /// the one with id 4 (index 3) as updated. SyncDate is local time at the moment of the
        /// call, and Inserts is not set here.
        /// </summary>
        internal static SyncPackage<EmployeeModel> GetSyncPackageForEmployee(DateTime lastSync)
        {
            return new SyncPackage<EmployeeModel>
            {
                Deletes = new List<EmployeeModel>
                {
                    _employees[2]
                },
                SyncDate = DateTime.Now,
                Updates = new List<EmployeeModel>
                {
                    _employees[3]
                }
            };
        }

        /// <summary>
        /// The parameter is not used. All four employees are returned as updates with no deletes,
        /// so employee 3 appears here even though the employee package reports it deleted.
        /// </summary>
        internal static SyncPackage<EmployeeModel> GetSyncPackageForCrew(DateTime lasySync)
        {
            return new SyncPackage<EmployeeModel>
            {
                SyncDate = DateTime.Now,
                Updates = new List<EmployeeModel>
                {
                    _employees[0],
                    _employees[1],
                    _employees[2],
                    _employees[3]
                }
            };
        }
    }
}
