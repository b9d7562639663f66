/*
 * Keeps four fixed employees of company 1 in a shared list that MockEmployeeApi reads, and builds
 * a sync package from them.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using System;

namespace VelraNia.Mobile.WebApi.MockApi
{
	public static class MockDataForEmployeeApi
	{
		/// <summary>
		/// readonly fixes only the reference, and the List itself can still be changed. Employee
		/// ids run from 1 to 4 in list order, so index n holds id n+1.
		/// </summary>
		internal static readonly List<EmployeeModel> EmployeeList = new List<EmployeeModel>
		{
			new EmployeeModel
			{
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
		/// lastSync is ignored. Reports employee 3 (index 2) as deleted and employee 4 (index 3) as
		/// updated, and leaves Inserts unset; the indexing throws ArgumentOutOfRangeException if
		/// the list ever holds fewer than four entries.
		/// </summary>
		internal static SyncPackage<EmployeeModel> GetSyncPackageForEmployee(DateTime lastSync)
		{
			return new SyncPackage<EmployeeModel>
			{
				Deletes = new List<EmployeeModel> { EmployeeList[2] },
				SyncDate = DateTime.UtcNow,
				Updates = new List<EmployeeModel> { EmployeeList[3] },
			};
		}
	}
}
