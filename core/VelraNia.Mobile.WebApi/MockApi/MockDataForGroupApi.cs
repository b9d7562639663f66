/*
 * Builds the group sync result for MockGroupApi: a success ResponsePackage around a sync package
 * with one insert and empty, non-null Updates and Deletes.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.WebApi.MockApi
{
	public static class MockDataForGroupApi
	{
        internal static ResponsePackage<SyncPackage<GroupModel>> GetSyncGroupModel()
        {
            var syncPackage = new SyncPackage<GroupModel>
            {
                Inserts = new List<GroupModel>
                {
                    new GroupModel
                    {
                        // One Default-type group with no members and no update or delete date;
                        // GroupType stores the enum as a byte. DateCreated and SyncDate each read
                        // the clock separately, so they can differ slightly.
                        GroupId = 1,
                        Name = "Group 1",
                        GroupType = (byte)GroupType.Default,
                        DateCreated = DateTime.UtcNow,
                        DateUpdated = null,
                        DateDeleted = null,
                        EmployeeIds = new List<int>()
                    }
                },
                Updates = new List<GroupModel>(),
                Deletes = new List<GroupModel>(),
                SyncDate = DateTime.UtcNow
            };

            return ResponsePackage<SyncPackage<GroupModel>>.Success(syncPackage);
        }
	}
}
