/*
 * Android screen for picking employees, and optionally groups, in single or multi-selection mode;
 * it returns the choice both through static events and through an activity result. A caller builds
 * the launch intent with CreateIntent, and OnCreate reads those extras back, builds the recycler
 * adapter asynchronously, and builds a fresh adapter whenever an employee sync notification
 * arrives. Selection ends either when the adapter raises ItemsSelected or when the multi-selection
 * done item is tapped. Both paths expand selected groups into their member employee ids through
 * the group service before raising EmployeesSelected, then put the directly picked employee and
 * group ids into the result intent and finish. Toolbar up and back raise
 * EmployeeSelectionCancelled instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Models;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Common
{
    [Activity(Label = "EmployeePickerActivity", Theme = "@style/VelraNiaTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class EmployeePickerMultiActivity : AppCompatActivity, SearchView.IOnQueryTextListener
    {
        /// <summary>
        /// Extra keys shared by CreateIntent and OnCreate for the launch intent; SelectedGroupsKey
        /// and SelectedEmployeesKey name the int arrays placed in the result intent.
        /// </summary>
        public const string IncludeGroupsExtra = "IncludeGroups";
        public const string EnableMultiSelection = "IncludeMultiSelection";
        public const string MustIncludeUserKey = "MustIncludeUser";
        public const string PreSelectEmployeeArrayKey = "PreSelectEmployeeArray";
        public const string PreSelectedGroupIdArrayKey = "PreSelectedGroupArray";
        public const string SelectedGroupsKey = "SelectedGroups";
        public const string SelectedEmployeesKey = "SelectedEmployees";
        public const int RequestCode = 5000;

        private bool _multiSelectionEnabled;
        private RecyclerView _recycler;
        private EmployeePickerMultiRecyclerAdapter _recyclerAdapter;
        /// <summary>
        /// Push-queue subscription, disposed in OnDestroy so sync notifications stop replacing the
        /// adapter once the activity is gone.
        /// </summary>
        private IDisposable _pushObjectEventObs;

        /// <summary>
        /// Filled by ServiceInjector.InjectProperties at the start of OnCreate, so these are unset
        /// before that call.
        /// </summary>
        [Inject]
        IEmployeeService _employeeService { get; set; }

        [Inject]
        IGroupService _groupService { get; set; }

        [Inject]
        IPushObjectEventNotification _pushObjectEventNotification { get; set; }

        /// <summary>
        /// Static events, so handlers stay attached to the type rather than to one activity
        /// instance; every raise here passes null as the sender.
        /// </summary>
        public static event EventHandler<EmployeePickedMultiEventArgs> EmployeesSelected;
        public static event EventHandler EmployeeSelectionCancelled;

        /// <summary>
        /// includeUser is stored as its enum name, because OnCreate turns it back into a
        /// MustUseEmployee with Enum.Parse; null id arrays are allowed and become empty arrays in
        /// OnCreate.
        /// </summary>
        public static Intent CreateIntent(Context ctx, bool includeGroups, bool enableMultiSelection, MustUseEmployee includeUser, int[] preSelectedEmployees, int[] preSelectedGroupIds)
        {
            var intent = new Intent(ctx, typeof(EmployeePickerMultiActivity));
            intent.PutExtra(IncludeGroupsExtra, includeGroups);
            intent.PutExtra(EnableMultiSelection, enableMultiSelection);
            intent.PutExtra(MustIncludeUserKey, includeUser.ToString());
            intent.PutExtra(PreSelectEmployeeArrayKey, preSelectedEmployees);
            intent.PutExtra(PreSelectedGroupIdArrayKey, preSelectedGroupIds);

            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Runs first because the services are needed by the adapter factories and the push
            // subscription set up below.
            ServiceInjector.InjectProperties(this);

            base.OnCreate(savedInstanceState);

            var includeGroups = Intent.GetBooleanExtra(IncludeGroupsExtra, false);
            _multiSelectionEnabled = Intent.GetBooleanExtra(EnableMultiSelection, false);
            // Enum.Parse throws when this extra is absent or not a MustUseEmployee name, so the
            // activity must be started with an intent like the one CreateIntent builds.
            var mustIncludeUser = (MustUseEmployee)Enum.Parse(typeof(MustUseEmployee), Intent.GetStringExtra(MustIncludeUserKey));
            var preSelectedEmployees = Intent.GetIntArrayExtra(PreSelectEmployeeArrayKey) ?? new int[0];
            var preSelectedGroupIds = Intent.GetIntArrayExtra(PreSelectedGroupIdArrayKey) ?? new int[0];

            SetContentView(Resource.Layout.EmployeePickerMulti);


            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _recycler = FindViewById<RecyclerView>(Resource.Id.employees_recycler);

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            toolbar.Title = _multiSelectionEnabled ? LocalizedStrings.SelectEmployees : LocalizedStrings.SelectEmployee;
            // Toolbar up counts as cancelling: it sets Canceled explicitly and raises the cancel
            // event before finishing.
            toolbar.NavigationClick += delegate
            {
                SetResult(Result.Canceled);
                EmployeeSelectionCancelled?.Invoke(null, EventArgs.Empty);
                Finish();
            };

            // CreateAdapter is async void, so OnCreate returns before the adapter exists; the menu
            // and search handlers check _recyclerAdapter for null because of this.
            CreateAdapter();

            _pushObjectEventObs?.Dispose();
            // The callback runs on whichever thread the queue emits on, so only SetAdapter is sent
            // to the UI thread. Each new adapter is built from the original pre-selected ids, so
            // choices made in the previous adapter are not carried over. It also reuses the layout
            // manager and divider set in CreateAdapter.
            _pushObjectEventObs = _pushObjectEventNotification.Queue
                .Subscribe(async state =>
                                 {
                                   if(state.IsType(MobileAppObjectSyncType.Employee))
                                   {
                                       _recyclerAdapter =  includeGroups ? await EmployeePickerMultiRecyclerAdapter.CreateForGroupAndEmployeeList(_multiSelectionEnabled, mustIncludeUser, preSelectedEmployees, preSelectedGroupIds, _employeeService)
                                                       : await EmployeePickerMultiRecyclerAdapter.CreateForEmployeeList(_multiSelectionEnabled, mustIncludeUser, preSelectedEmployees, _employeeService);
                                        
                                       // The new adapter needs its own handler, since the one
                                       // attached in CreateAdapter belongs to the replaced
                                       // adapter.
                                       _recyclerAdapter.ItemsSelected += OnItemsSelected;
                                       RunOnUiThread(() => _recycler.SetAdapter(_recyclerAdapter));
                                    }
                                });

            // Unlike toolbar up, back calls no SetResult, so the caller gets whatever result was
            // last set, which Android defaults to Canceled.
            OnBackPressedDispatcher.AddCallback(this, new OnBackPressedCallBackAction(() =>
            {
                EmployeeSelectionCancelled?.Invoke(null, EventArgs.Empty);
                Finish();
            }));

            async void CreateAdapter()
            {
                _recyclerAdapter = includeGroups ? await EmployeePickerMultiRecyclerAdapter.CreateForGroupAndEmployeeList(_multiSelectionEnabled, mustIncludeUser, preSelectedEmployees, preSelectedGroupIds, _employeeService)
                                                 : await EmployeePickerMultiRecyclerAdapter.CreateForEmployeeList(_multiSelectionEnabled, mustIncludeUser, preSelectedEmployees, _employeeService);

                // Layout manager and divider are set only here, once, so later adapter swaps do
                // not stack extra dividers.
                _recycler.SetLayoutManager(new LinearLayoutManager(this));
                _recycler.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));
                _recycler.SetAdapter(_recyclerAdapter);
                _recyclerAdapter.ItemsSelected += OnItemsSelected;
            }

            // Handles the adapter's own completion path. Example: group 7 holds employees 1 and 2,
            // and employee 2 is also picked directly; the event gets ids 1 and 2, while the result
            // holds employees [2] and groups [7].
            async void OnItemsSelected(object s, EmployeePickerMultiRecyclerAdapter.SelectedEventArgs selectedEventArgs)
            {
                var (allEmps, emps, groups) = await Task.Run(() =>
                {
                    // GetGroups is called inside Task.Run, but Where and SelectMany are deferred,
                    // so the group matching runs when a subscriber enumerates the ids, not on the
                    // background thread.
                    var employeeIdsForGroups = _groupService.GetGroups()
                        .Where(a => selectedEventArgs.Selection
                                        .Where(sel => sel.Item1 == EmployeePickerMultiRecyclerAdapter.EmployeePickerMultiSelectionType.Group)
                                        .Select(sel => sel.Item2)
                                        .Contains(a.GroupId))
                        .SelectMany(a => a.EmployeeIds);

                    // Distinct drops employees reached both directly and through a group, or
                    // through two groups.
                    var allIds =
                        employeeIdsForGroups
                            .Concat(selectedEventArgs.Selection
                                        .Where(x => x.Item1 == EmployeePickerMultiRecyclerAdapter.EmployeePickerMultiSelectionType.Employee)
                                        .Select(x => x.Item2))
                            .Distinct();

                    var selectedEmps =
                        selectedEventArgs.Selection
                            .Where(a => a.Item1 == EmployeePickerMultiRecyclerAdapter.EmployeePickerMultiSelectionType.Employee)
                            .Select(a => a.Item2)
                            .ToArray();

                    var selectedGroups =
                        selectedEventArgs.Selection
                            .Where(a => a.Item1 == EmployeePickerMultiRecyclerAdapter.EmployeePickerMultiSelectionType.Group)
                            .Select(a => a.Item2)
                            .ToArray();

                    return (allIds, selectedEmps, selectedGroups);
                });

                EmployeesSelected?.Invoke(null, new EmployeePickedMultiEventArgs(allEmps));

                var intent = new Intent();
                intent.PutExtra(SelectedEmployeesKey, emps ?? new int[0]);
                intent.PutExtra(SelectedGroupsKey, groups ?? new int[0]);

                // The result intent carries only the directly picked ids; group members are
                // expanded only for the static event.
                SetResult(Result.Ok, intent);
                Finish();
            }
        }

        protected override void OnDestroy()
        {
            _pushObjectEventObs?.Dispose();
            _pushObjectEventObs = null;
            base.OnDestroy();
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // Clearing first keeps repeated menu preparation from adding the search and done items
            // twice.
            menu.Clear();
            MenuInflater.Inflate(Resource.Menu.SearchAndDone, menu);

            var searchItem = menu.FindItem(Resource.Id.mnuSearch);
            var searchView = searchItem.ActionView as SearchView;
            searchView.SetOnQueryTextListener(this);
            searchView.QueryHint = LocalizedStrings.SearchEmployees;

            // Without multi-selection the done item is removed, leaving the adapter's
            // ItemsSelected as the only completion path.
            if (!_multiSelectionEnabled)
            {
                menu.RemoveItem(Resource.Id.mnuMultiDone);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.mnuMultiDone:
                    // Tapping done before the async adapter is ready does nothing, and the
                    // activity stays open.
                    if (_recyclerAdapter == null)
                    {
                        return true;
                    }

                    // Deferred query that is enumerated both in NotifyEmployeesSelected and for
                    // ToArray below; unlike OnItemsSelected, no Distinct is applied.
                    var empIds =
                        _recyclerAdapter.SelectedItems
                            .Where(a => a.Item1 == EmployeePickerMultiRecyclerAdapter.EmployeePickerMultiSelectionType.Employee)
                            .Select(a => a.Item2)
                            .EmptyIfNull();

                    // The HashSet drops repeated group ids and gives NotifyEmployeesSelected a set
                    // to call Contains on.
                    var groupIds =
                        _recyclerAdapter.SelectedItems
                            .Where(a => a.Item1 == EmployeePickerMultiRecyclerAdapter.EmployeePickerMultiSelectionType.Group)
                            .Select(a => a.Item2)
                            .EmptyIfNull()
                            .ToHashSet();

                    // Not awaited: when groups are selected, EmployeesSelected may be raised after
                    // SetResult and Finish below have run.
                    NotifyEmployeesSelected(empIds, groupIds);

                    var intent = new Intent();
                    intent.PutExtra(SelectedEmployeesKey, empIds.ToArray());
                    intent.PutExtra(SelectedGroupsKey, groupIds.ToArray());

                    SetResult(Result.Ok, intent);
                    Finish();

                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private async void NotifyEmployeesSelected(IEnumerable<int> empIds, HashSet<int> groupIds)
        {
            // With no groups, nothing needs expanding, so the event is raised at once with the
            // direct ids.
            if (groupIds.IsNullOrEmpty())
            {
                EmployeesSelected?.Invoke(null, new EmployeePickedMultiEventArgs(empIds));
                return;
            }

            var allIds = await Task.Run(() =>
            {
                var employeeIdsForGroups = _groupService.GetGroups().Where(a => groupIds.Contains(a.GroupId))
                                       .SelectMany(a => a.EmployeeIds);

                // Concat keeps duplicates, so an employee picked directly and also in a selected
                // group 7 appears twice; it is also deferred and enumerated by the subscriber.
                return empIds.Concat(employeeIdsForGroups);
            });

            EmployeesSelected?.Invoke(null, new EmployeePickedMultiEventArgs(allIds));
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            // Text typed before the adapter exists is ignored and not applied later.
            _recyclerAdapter?.SetFilterFromSearchText(newText);
            return true;
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText)
        {
            // Returning false lets the SearchView handle submit in its default way; filtering
            // already happens on each text change.
            return false;
        }
    }
}
