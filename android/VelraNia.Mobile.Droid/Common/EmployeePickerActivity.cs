/*
 * Shows a searchable list of employees, optionally with groups, and reports the pick both through
 * static events and through the activity result. Callers build the launch intent with
 * CreateIntent, and OnCreate reads those extras back. OnCreate builds the adapter asynchronously
 * and finishes when the adapter raises ItemsSelected. In multi-selection mode the toolbar attach
 * item can finish the pick instead. For the events, picked groups are expanded into their members'
 * employee ids through the group service, but the result intent keeps employee and group ids
 * apart. Back and up navigation raise the cancel event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Animation;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Domain;
using Color = Android.Graphics.Color;
using Uri = System.Uri;
using Intent = Android.Content.Intent;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;
using Android.Views;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.View;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Models;

namespace VelraNia.Mobile.Droid.Common
{
	[Activity(
		Label = "EmployeePickerActivity",
		Theme = "@style/VelraNiaTheme",
		ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class EmployeePickerActivity : AndroidX.AppCompat.App.AppCompatActivity, AndroidX.AppCompat.Widget.SearchView.IOnQueryTextListener
	{
		public const string IncludeGroupsExtra = "IncludeGroups";
		public const string EnableMultiSelection = "IncludeMultiSelection";
		public const string MustIncludeUserKey = "MustIncludeUser";
		public const string PreSelectEmployeeArrayKey = "PreSelectEmployeeArray";
		public const string PreSelectedGroupIdArrayKey = "PreSelectedGroupArray";
		public const string SelectedGroupsKey = "SelectedGroups";
		public const string SelectedEmployeesKey = "SelectedEmployees";

		public const int RequestCode = 5000;

		private AndroidX.CoordinatorLayout.Widget.CoordinatorLayout _coord;
		private AndroidX.AppCompat.Widget.Toolbar _toolbar;
		private AndroidX.RecyclerView.Widget.RecyclerView _recycler;
		private EmployeePickerRecyclerAdapter _recyclerAdapter;

		private bool _multiSelectionEnabled;

		[Inject]
		private IGroupService _groupService { get; set; }

		/// <summary>
		/// Static, so a caller can subscribe before the activity exists. Handlers stay attached
		/// across activity instances until the subscriber removes them.
		/// </summary>
		public static event EventHandler<EmployeePickedEventArgs> EmployeesSelected;
		public static event EventHandler EmployeeSelectionCancelled;

		/// <summary>
		/// Every extra written here is read back in OnCreate under the same key. The enum is stored
		/// as its name so OnCreate can turn it back with Enum.Parse.
		/// </summary>
		public static Intent CreateIntent(Context ctx, bool includeGroups, bool enableMultiSelection, MustUseEmployee includeUser, int[] preSelectedEmployees, int[] preSelectedGroupIds)
		{
			var intent = new Intent(ctx, typeof(EmployeePickerActivity));
			intent.PutExtra(IncludeGroupsExtra, includeGroups);
			intent.PutExtra(EnableMultiSelection, enableMultiSelection);
			intent.PutExtra(MustIncludeUserKey, includeUser.ToString());
			intent.PutExtra(PreSelectEmployeeArrayKey, preSelectedEmployees);
			intent.PutExtra(PreSelectedGroupIdArrayKey, preSelectedGroupIds);
			return intent;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Fills the Inject-marked properties such as _groupService, which both selection paths
			// below call.
			ServiceInjector.InjectProperties(this);

			var includeGroups = Intent.GetBooleanExtra(IncludeGroupsExtra, false);
			_multiSelectionEnabled = Intent.GetBooleanExtra(EnableMultiSelection, false);
			// A missing extra yields null here and Enum.Parse then throws, so this activity has to
			// be started from an intent built by CreateIntent.
			var mustIncludeUser = (MustUseEmployee)Enum.Parse(typeof(MustUseEmployee), Intent.GetStringExtra(MustIncludeUserKey));
			// Null arrays, including nulls passed to CreateIntent, become empty so the adapter
			// factories always get an array.
			var preSelectedEmployees = Intent.GetIntArrayExtra(PreSelectEmployeeArrayKey) ?? new int[0];
			var preSelectedGroupIds = Intent.GetIntArrayExtra(PreSelectedGroupIdArrayKey) ?? new int[0];

			SetContentView(Resource.Layout.EmployeePickerActivity);

			_toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
			_coord = FindViewById<AndroidX.CoordinatorLayout.Widget.CoordinatorLayout>(Resource.Id.coord);
			_recycler = FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.employee_picker_recycler);

			SetSupportActionBar(_toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);
			_toolbar.Title = _multiSelectionEnabled ? "Select Employees" : "Select Employee";
			_toolbar.NavigationClick += (s, e) =>
			{
				// Up navigation counts as a cancel: a Canceled result for callers waiting on the
				// activity result, plus the static event for subscribers.
				SetResult(Result.Canceled);
				EmployeeSelectionCancelled?.Invoke(this, EventArgs.Empty);
				this.Finish();
			};

			//get employees
			async void loadEmployees()
			{
				if (includeGroups)
				{
					// Group mode lists groups as well as employees and can pre-select both.
					_recyclerAdapter = await EmployeePickerRecyclerAdapter.CreateForGroupAndEmployeeList(_multiSelectionEnabled, mustIncludeUser, preSelectedEmployees, preSelectedGroupIds);
				}
				else
				{
					_recyclerAdapter = await EmployeePickerRecyclerAdapter.CreateForEmployeeList(_multiSelectionEnabled, mustIncludeUser, preSelectedEmployees);
				}

				_recycler.SetLayoutManager(new LinearLayoutManager(this));
				_recycler.SetAdapter(_recyclerAdapter);
				_recyclerAdapter.ItemsSelected += async (s, e) =>
				{
					// The group list is fetched off the UI thread on every pick. Each selected
					// group id is then matched to its group and expanded to that group's
					// EmployeeIds.
					var allGroups = await Task.Run(() => _groupService.GetGroups());
					var empIdsFromGroups = allGroups.Where(x => e.Selection.Where(sel => sel.Selection == EmployeePickerRecyclerAdapter.SelectionType.Group).Select(sel => sel.Id).Contains(x.GroupId)).SelectMany(x => x.EmployeeIds);
					// Example: selecting group 3 with members 1 and 2, plus employee 2, gives
					// event ids 1 and 2 after Distinct. The result intent below carries employees
					// [2] and groups [3].
					var empIds = empIdsFromGroups.Concat(e.Selection.Where(x => x.Selection == EmployeePickerRecyclerAdapter.SelectionType.Employee).Select(x => x.Id)).Distinct();
					EmployeesSelected?.Invoke(this, new EmployeePickedEventArgs(empIds));
					var employeeItems = e.Selection.Where(x => x.Selection == EmployeePickerRecyclerAdapter.SelectionType.Employee).Select(x => x.Id).ToArray();
					var groupItems = e.Selection.Where(x => x.Selection == EmployeePickerRecyclerAdapter.SelectionType.Group).Select(x => x.Id).ToArray();
					var intent = new Intent();
					intent.PutExtra(SelectedEmployeesKey, employeeItems ?? new int[0]);
					intent.PutExtra(SelectedGroupsKey, groupItems ?? new int[0]);
					SetResult(Result.Ok, intent);
					Finish();
				};
			}

			// Not awaited, so OnCreate returns while loading. _recyclerAdapter stays null until
			// then, which is why the menu and search handlers check for null.
			loadEmployees();
		}

		public override void OnBackPressed()
		{
			EmployeeSelectionCancelled?.Invoke(this, EventArgs.Empty);
			this.Finish();
			base.OnBackPressed();
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			// Cleared before inflating because this runs on every menu invalidation and would
			// otherwise add the items again.
			menu.Clear();
			this.MenuInflater.Inflate(Resource.Menu.EmployeePicker, menu);
			var searchView = (AndroidX.AppCompat.Widget.SearchView)MenuItemCompat.GetActionView(menu.FindItem(Resource.Id.menu_employee_picker_search));
			searchView.SetOnQueryTextListener(this);

			if (!this._multiSelectionEnabled)
			{
				// The attach item is only offered in multi-selection mode.
				menu.RemoveItem(Resource.Id.menu_employee_picker_attach);
			}

			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.menu_employee_picker_attach:
					// Tapping attach before the adapter has loaded does nothing but still consumes
					// the click.
					if (_recyclerAdapter == null)
					{
						return true;
					}

					// SelectedItems pairs each id with its SelectionType, and employees and groups
					// are split so only groups get expanded.
					var empIds = _recyclerAdapter.SelectedItems.Where(x => x.type == EmployeePickerRecyclerAdapter.SelectionType.Employee).Select(x => x.item) ?? Enumerable.Empty<int>();
					var groupIds = _recyclerAdapter.SelectedItems.Where(x => x.type == EmployeePickerRecyclerAdapter.SelectionType.Group).Select(x => x.item);

					async void selectGroups()
					{
						if (groupIds != null && groupIds.Any())
						{
							var empIdsFromGroups = (await Task.Run(() => _groupService.GetGroups())).Where(x => groupIds.Contains(x.GroupId)).SelectMany(x => x.EmployeeIds);
							var empIdsCombined = empIds.Concat(empIdsFromGroups);
							EmployeesSelected?.Invoke(this, new EmployeePickedEventArgs(empIdsCombined));
						}
						else
						{
							EmployeesSelected?.Invoke(this, new EmployeePickedEventArgs(empIds));
						}
					}

					// selectGroups is not awaited, so the result is set and the activity finished
					// at once. When groups are selected, the EmployeesSelected event fires only
					// after the group lookup completes. In that case direct and group-derived ids
					// are concatenated without removing duplicates.
					selectGroups();
					var intent = new Intent();
					intent.PutExtra(SelectedEmployeesKey, empIds.ToArray());
					intent.PutExtra(SelectedGroupsKey, groupIds.ToArray());
					SetResult(Result.Ok, intent);
					Finish();
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		//---------------------------------------------------------
		// search interface implementation
		//---------------------------------------------------------
		bool AndroidX.AppCompat.Widget.SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
		{
			// Typing before the adapter exists is ignored; after that, every text change refilters
			// the list.
			_recyclerAdapter?.SetFilterFromSearchText(newText);
			return true;
		}

		bool AndroidX.AppCompat.Widget.SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
		{
			// Returning false leaves submit to the SearchView's default handling, since filtering
			// already happens on each text change.
			return false;
		}
	}
}
