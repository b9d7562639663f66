using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Services.Groups
{
    public interface IGroupService
    {
        IEnumerable<Group> GetGroups(IEnumerable<int> groupIdList);
        IEnumerable<Group> GetGroups();
        IEnumerable<int> GetEmployeeIdsFromGroups(IEnumerable<int> groupIdList);
        void Syncronize(SyncPackage<GroupModel> package);
    }
}
