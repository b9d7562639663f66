/*
 * Supplies the items for the picker tabs, with PickerItem as the displayed row. Each adapter
 * fetches its source list once, caches it and turns it into rows: either all of them, or those
 * whose name contains the search text. The employee adapter lists managed employees sorted by full
 * name and flags the signed-in user's row. The job adapter lists the user's jobs in the order the
 * job service returns them. Each adapter's fixed Ordinal and Title are what PickerViewDriver uses
 * for tab order and lookup.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.ViewModels
{
    public class PickerItem
    {
        public int Id { get; }
        public string Type { get; }
        public string Color { get; }
        public string Title { get; }
        public string SubTitle { get; }
        /// <summary>
        /// Each item gets its own dictionary for per-type flags, such as EmployeeIsUserKey on
        /// employee rows.
        /// </summary>
        public IDictionary<string, object> Extras { get; }

        public PickerItem(int id, string type, string color, string title, string subTitle)
        {
            Id = id;
            Type = type;
            Color = color;
            Title = title;
            SubTitle = subTitle;
            Extras = new Dictionary<string, object>();
        }
    }

    public abstract class PickerItemAdapter
    {
        public int Ordinal { get; }
        public string Title { get; }

        protected PickerItemAdapter(int ordinal, string title)
        {
            Ordinal = ordinal;
            Title = title;
        }

        public abstract Task<IEnumerable<PickerItem>> GetItems();
        public abstract Task<IEnumerable<PickerItem>> GetItemsWithSearch(string searchText);
    }

    public class EmployeePickerItemAdapter : PickerItemAdapter
    {
        private readonly IEmployeeService _employeeService;
        private readonly Func<User> _getUser;
        private List<Employee> _baseEmployees = new List<Employee>();

        /// <summary>
        /// Ordinal 0 puts Employees ahead of Jobs (ordinal 1) when both adapters are present.
        /// </summary>
        public const int AdapterOrdinal = 0;
        public const string AdapterTitle = "Employees";
        public const string ItemType = "employee";
        public const string EmployeeIsUserKey = "isUser";

        public EmployeePickerItemAdapter(IEmployeeService employeeService, Func<User> getUser)
            : base(AdapterOrdinal, AdapterTitle)
        {
            _employeeService = employeeService;
            _getUser = getUser;
        }

        public override async Task<IEnumerable<PickerItem>> GetItems()
        {
            // The cache is refilled whenever it is empty, so a service that returns no employees
            // is asked again on every call.
            if (_baseEmployees.IsNullOrEmpty())
            {
                _baseEmployees = await Task.Run(async () =>
                    (await _employeeService.GetManagedEmployeesAsync())
                        .OrderBy(a => a.FullName).ToList());
            }

            // The Task.Run body only builds a deferred query. The projection, and so the
            // PickerItem creation, runs when the caller enumerates it, such as the ToList in
            // PickerViewDriver.GetItems. The user is read once per call, before that enumeration.
            return await Task.Run(() =>
            {
                var user = _getUser();

                return _baseEmployees
                    .Select(a => GetPickerItemForEmployee(a, user));
            });
        }

        public override async Task<IEnumerable<PickerItem>> GetItemsWithSearch(string searchText)
        {
            if (_baseEmployees.IsNullOrEmpty())
            {
                _baseEmployees = await Task.Run(async () =>
                    (await _employeeService.GetManagedEmployeesAsync())
                    .OrderBy(a => a.FullName).ToList());
            }

            return await Task.Run(() =>
            {
                var user = _getUser();
                // The search is trimmed and case-insensitive, so " ann " matches any full name
                // containing "Ann". A null search becomes empty and matches everyone.
                var searchString = searchText?.Trim() ?? string.Empty;

                return _baseEmployees
                    .Where(a => a.FullName.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    .Select(a => GetPickerItemForEmployee(a, user));
            });
        }

        private PickerItem GetPickerItemForEmployee(Employee emp, User user)
        {
            var pickerItem = new PickerItem(emp.EmployeeId, ItemType, emp.Color, emp.FullName, null);

            // The flag is true only on the row for the signed-in user's own employee record; when
            // no user is authenticated, every row gets false.
            if (user.IsAuthenticated)
            {
                pickerItem.Extras.Add(EmployeeIsUserKey, emp.EmployeeId == user.EmployeeId);
            }
            else
            {
                pickerItem.Extras.Add(EmployeeIsUserKey, false);
            }

            return pickerItem;
        }
    }

    public class JobPickerItemAdapter : PickerItemAdapter
    {
        private readonly IJobService _jobService;
        private readonly Func<User> _getUser;
        /// <summary>
        /// This starts as null rather than empty; the IsNullOrEmpty checks treat both as not yet
        /// loaded.
        /// </summary>
        private List<Job> _baseJobs;

        public const int AdapterOrdinal = 1;
        public const string AdapterTitle = "Jobs";
        public const string ItemType = "job";
        public JobPickerItemAdapter(IJobService jobService, Func<User> getUser)
            : base(AdapterOrdinal, AdapterTitle)
        {
            _jobService = jobService;
            _getUser = getUser;
        }

        public override async Task<IEnumerable<PickerItem>> GetItems()
        {
            if (_baseJobs.IsNullOrEmpty())
            {
                _baseJobs = await Task.Run(async () =>
                {
                    var user = _getUser();
                    // Only the first element of the service's result is kept as the job list, in
                    // the service's order.
                    return (await _jobService.GetSortedJobsForEmployee(user.EmployeeId)).Item1.ToList();
                });
            }

            return await Task.Run(() => _baseJobs.Select(GetPickerItemForJob));
        }

        public override async Task<IEnumerable<PickerItem>> GetItemsWithSearch(string searchText)
        {
            if (_baseJobs.IsNullOrEmpty())
            {
                _baseJobs = await Task.Run(async () =>
                {
                    var user = _getUser();
                    return (await _jobService.GetSortedJobsForEmployee(user.EmployeeId)).Item1.ToList();
                });
            }

            return await Task.Run(() =>
            {
                var searchString = searchText?.Trim() ?? string.Empty;

                // Filtering uses NameAndNumber, while the row shows Name as its title and
                // JobNumber as its subtitle.
                return _baseJobs.Where(a => a.NameAndNumber.Contains(searchString, StringComparison.OrdinalIgnoreCase))
                    .Select(GetPickerItemForJob);
            });
        }

        /// <summary>
        /// Job rows carry the job number as the subtitle; employee rows pass null for it.
        /// </summary>
        private static PickerItem GetPickerItemForJob(Job job)
            => new PickerItem(job.JobId, ItemType, job.Color, job.Name, job.JobNumber);
    }
}
