/*
 * Implements IGroupApi by ignoring lastSyncDate and returning a completed task that holds
 * MockDataForGroupApi's one-group success package.
 */
using VelraNia.Mobile.Models;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockGroupApi : IGroupApi
    {
        public Task<ResponsePackage<SyncPackage<GroupModel>>> GetSyncPackageAsync(DateTime lastSyncDate)
        {
            return Task.FromResult(MockDataForGroupApi.GetSyncGroupModel());
        }
    }
}
