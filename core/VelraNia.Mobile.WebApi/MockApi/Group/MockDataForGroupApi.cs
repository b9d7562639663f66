/*
 * Supplies IGroupApi with one successful response whose sync package inserts a single group, id 1
 * named "Group 1". MockGroupApi ignores lastSyncDate.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Group
{
    class MockDataForGroupApi
    {
        internal static ResponsePackage<SyncPackage<GroupModel>> GetSyncGroupModel()
        {
            return ResponsePackage<SyncPackage<GroupModel>>.Success(new SyncPackage<GroupModel>
            {
                Inserts = new List<GroupModel>
                {
                    new GroupModel
                    {
                        GroupId = 1,
                        GroupType = 0,
                        Name = "Group 1"
                    }
                }
            });
        }
    }

    public class MockGroupApi : IGroupApi
    {
        /// <summary>
        /// A new package is built on every call, so a caller can modify the result without
        /// affecting later calls.
        /// </summary>
        public Task<ResponsePackage<SyncPackage<GroupModel>>> GetSyncPackageAsync(DateTime lastSyncDate)
        {
            return Task.FromResult(MockDataForGroupApi.GetSyncGroupModel());
        }
    }
}
