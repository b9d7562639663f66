using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Core.Customers;
using VelraNia.Mobile.Core.Employees;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.UI.Helpers;
using Xunit;

namespace VelraNia.Mobile.Tests
{
    // The services over the project's data access on a temporary database: from the app's container, or built
    // directly with the device offline
    [Collection("App container")]
    public class ServicesTests : IClassFixture<LocalDatabase>, IClassFixture<AppContainer>
    {
        /// <summary>
        /// Reports no internet reachability, so the services built with it take their offline path.
        /// </summary>
        private class Offline : INetworkStatus
        {
            public event EventHandler<NetworkChangedEventArgs> NetworkStatusChanged;

            public bool GetInternetReachability() => false;
        }

        private readonly LocalDatabase _db;
        private readonly AppContainer _app;

        public ServicesTests(LocalDatabase db, AppContainer app)
        {
            _db = db;
            _app = app;
        }

        [Fact]
        public async Task AJobRestrictedToListedEmployeesIsOnlyOfferedToThem()
        {
            // The container and its database are shared by every test in this class, so these jobs
            // use ids from 501. The reads below keep only ids under 510, which leaves out jobs
            // added by other tests.
            _app.Resolve<IDataAccess<Job>>().InsertAll(new[]
            {
                new Job { JobId = 501, Name = "Open", IsActive = true },
                new Job { JobId = 502, Name = "Listed", IsActive = true, RestrictionTypeEmployee = CSRestrictionType.Restricted, RestrictedEmployeeIds = { 7 } },
                new Job { JobId = 503, Name = "Excluded", IsActive = true, RestrictionTypeEmployee = CSRestrictionType.Excluded, RestrictedEmployeeIds = { 7 } }
            });
            var service = _app.Resolve<IJobService>();

            // Restricted offers a job only to the listed employees, and Excluded withholds it from
            // them. Employee 7 gets 501 and 502; employee 8 gets 501 and 503.
            var forListed = (await service.GetJobsForEmployee(7)).Select(j => j.JobId).Where(id => id < 510).OrderBy(id => id);
            var forOther = (await service.GetJobsForEmployee(8)).Select(j => j.JobId).Where(id => id < 510).OrderBy(id => id);

            Assert.Equal(new[] { 501, 502 }, forListed);
            Assert.Equal(new[] { 501, 503 }, forOther);
        }

        [Fact]
        public async Task TheJobAnEmployeeLastClockedIntoIsOfferedAsRecent()
        {
            _app.Resolve<IDataAccess<Job>>().InsertAll(new[] { new Job { JobId = 511, Name = "Alpha", IsActive = true }, new Job { JobId = 512, Name = "Beta", IsActive = true } });
            var service = _app.Resolve<IJobService>();

            // The job is recorded as last used with no task. That makes 512 the single recent job,
            // while 511 still appears among the sorted ones.
            service.UpdateJobAndTaskLastUsedForEmployee(9, service.GetJob(512), null);
            var (sorted, recent) = await service.GetSortedJobsForEmployee(9);

            Assert.Equal(new[] { 512 }, recent.Select(j => j.JobId));
            Assert.Contains(sorted, j => j.JobId == 511);
        }

        [Fact]
        public async Task AManagerRestrictedToListedEmployeesManagesAndSeesOnlyThem()
        {
            // Built straight over the temporary database instead of the container, so this service
            // sees the offline network double.
            var employees = new EmployeeDataAccess(_db.Database, _db.Plain<EmployeePermission>());
            employees.InsertAll(new[] { 601, 602, 603 }.Select(id => new Employee { EmployeeId = id, FirstName = "E" + id, IsActive = true }));
            var service = new EmployeeService(employees, _db.Plain<EmployeePermission>(), _db.Plain<Group>(), null, null,
                _db.Plain<CompanySettings>(), _db.Plain<CrewHistory>(), new Offline(), null);
            // Employee 601 may view only the ids listed under Restricted. So 602 is the whole
            // managed list, and 603 is refused even though it is active.
            service.LogInUser(employees.Find(e => e.EmployeeId == 601), new EmployeePermission
            {
                EmployeeId = 601, ViewTimeSheets = true, RestrictionTypeEmployee = CSRestrictionType.Restricted, RestrictEmployeeIds = new List<int> { 602 }
            });

            var managed = (await service.GetManagedEmployeesAsync()).Select(e => e.EmployeeId);

            Assert.Equal(new[] { 602 }, managed);
            Assert.True(await service.IsPermitted(CSPermittedActionType.View, 602));
            Assert.False(await service.IsPermitted(CSPermittedActionType.View, 603));
        }

        [Fact]
        public async Task ACustomerAddedOfflineIsStoredLocallyAsNotSynced()
        {
            var contacts = new ContactDataAccess(_db.Database, _db.Plain<ContactPhone>(), _db.Plain<JobContact>());
            // With no network, the save goes to the local store only. The customer is kept
            // unsynced and can be read back by its local id.
            var service = new CustomerService(null, null, null, new Offline(), new CustomerDataAccess(_db.Database, contacts),
                () => new UnauthenticatedUser(), contacts, _db.Plain<JobContact>(), null, null, null);

            var saved = await service.SaveCustomer(new Customer { BusinessName = "Acme Roofing", Type = CustomerType.Business, IsActive = true });

            var stored = service.GetAllCustomers().Single(c => c.BusinessName == "Acme Roofing");
            Assert.True(saved);
            Assert.False(stored.IsSynced);
            Assert.Equal(stored.Id, service.GetCustomerByLocalId(stored.Id).Id);
        }

        [Fact]
        public void TheDeviceLanguageIsChosenUntilAnotherIsAndThenSpeaksTheDeviceCulture()
        {
            // Setting a culture changes these process-wide values, so all four are captured here
            // and restored in finally for the other tests.
            var culture = (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
            // The device culture is fixed so the result doesn't depend on the machine running the
            // test.
            var settings = new SettingsService(new MemoryKeyValueStore()) { DeviceCultureInfo = "de-DE" };
            var languages = new CultureHelper(settings);
            try
            {
                // Passing false records no user choice, so the device's own entry stays the active
                // language.
                settings.SetCultureInfo("de-DE", false);
                Assert.Equal(string.Empty, languages.GetLanguages().Single(l => l.IsActive).Name);

                settings.SetCultureInfo("en", true);
                Assert.Equal("en", languages.GetLanguages().Single(l => l.IsActive).Name);

                // Clearing the choice makes the device entry active again and sets the current
                // culture back to the device's.
                settings.SetCultureInfo(string.Empty, true);
                Assert.Equal(string.Empty, languages.GetLanguages().Single(l => l.IsActive).Name);
                Assert.Equal("de-DE", CultureInfo.CurrentCulture.Name);
            }
            finally
            {
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = culture;
            }
        }
    }
}
