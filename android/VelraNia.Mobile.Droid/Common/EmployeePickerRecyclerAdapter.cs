using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Models;
using VelraNia.Mobile.UI;
using Group = VelraNia.Mobile.Domain.Group;

namespace VelraNia.Mobile.Droid.Common
{
	public class EmployeePickedEventArgs
	{
		public IEnumerable<int> EmployeeIds { get; }

		public EmployeePickedEventArgs(IEnumerable<int> employeeIds)
		{
			EmployeeIds = employeeIds;
		}
	}

	/// <summary>
	/// Builds one flat list of header, group and employee rows. Selection is kept apart from the
	/// rows, so checked items stay checked when a search rebuilds the list.
	/// </summary>
	public class EmployeePickerRecyclerAdapter : RecyclerView.Adapter
	{
		#region Private Vars

		private List<Employee> _baseEmployees = new List<Employee>();
		private List<Group> _baseGroups = new List<Group>();
		private bool _multiSelectionEnabled;

		/// <summary>
		/// Keys are row positions from 0 to Count-1 with no gaps. GetItemViewType and
		/// OnBindViewHolder index straight by position, so a missing key would throw.
		/// </summary>
		private Dictionary<int, ListItem> _items = new Dictionary<int, ListItem>();
		/// <summary>
		/// Keyed by type and id, so an employee and a group that share a numeric id are tracked
		/// separately.
		/// </summary>
		private readonly HashSet<(SelectionType, int)> _selected = new HashSet<(SelectionType, int)>();
		private string _currentSearchText = string.Empty;

		[Inject]
		private IEmployeeService _employeeService { get; set; }

		#endregion

		#region Events

		public event EventHandler<SelectedEventArgs> ItemsSelected;

		#endregion

		#region Internal Types

		public enum SelectionType
		{
			Employee,
			Group
		}

		public class SelectedEventArgs
		{
			public IEnumerable<(SelectionType Selection, int Id)> Selection { get; }

			public SelectedEventArgs(IEnumerable<(SelectionType Selection, int Id)> selection)
			{
				Selection = selection;
			}
		}

		private class ListItem
		{
			public const int TypeHeader = 0;
			public const int TypeEmployee = 1;
			public const int TypeGroup = 2;

			public int ViewType { get; set; }
			public string Text { get; set; }
			public string Initials { get; set; }
			public int Id { get; set; }
		}

		private class HeaderViewHolder : RecyclerView.ViewHolder
		{
			public TextView Text { get; }

			public HeaderViewHolder(View view) : base(view)
			{
				Text = view.FindViewById<TextView>(Resource.Id.headerText);
			}
		}

		private class EmployeeViewHolder : RecyclerView.ViewHolder
		{
			public TextView EmployeeName { get; }
			public TextView EmployeeInitial { get; }
			public CheckBox CheckBox { get; }

			public EmployeeViewHolder(View view) : base(view)
			{
				EmployeeName = view.FindViewById<TextView>(Resource.Id.basicEmployeeTextView);
				EmployeeInitial = view.FindViewById<TextView>(Resource.Id.initialsTextView);
				CheckBox = view.FindViewById<CheckBox>(Resource.Id.basicEmployeeItemCheck);
			}
		}

		private class GroupViewHolder : RecyclerView.ViewHolder
		{
			public TextView GroupName { get; }
			public CheckBox CheckBox { get; }

			public GroupViewHolder(View view) : base(view)
			{
				GroupName = view.FindViewById<TextView>(Resource.Id.departmentNameText);
				CheckBox = view.FindViewById<CheckBox>(Resource.Id.departmentItemCheck);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The tuple order is swapped from _selected: the id comes first here.
		/// </summary>
		public IEnumerable<(int item, SelectionType type)> SelectedItems => _selected.Select(x => (x.Item2, x.Item1));

		public override int ItemCount => _items.Count;

		#endregion

		#region Public Methods

		public static async Task<EmployeePickerRecyclerAdapter> CreateForEmployeeList(bool enableMultiSelection, MustUseEmployee mustIncludeUser, int[] preSelectedEmployees)
		{
			// No groups are fetched here, so the list has no headers at all.
			var adapter = Create(enableMultiSelection, preSelectedEmployees, new int[0]);
			adapter._baseEmployees = (await adapter.GetEmployeeList(mustIncludeUser)).ToList();
			await adapter.AssembleItems(adapter._baseEmployees, adapter._baseGroups);
			return adapter;
		}

		public static async Task<EmployeePickerRecyclerAdapter> CreateForGroupAndEmployeeList(bool enableMultiSelection, MustUseEmployee mustIncludeUser, int[] preSelectedEmployees, int[] preSelectedGroupIds)
		{
			var adapter = Create(enableMultiSelection, preSelectedEmployees, preSelectedGroupIds);
			adapter._baseEmployees = (await adapter.GetEmployeeList(mustIncludeUser)).ToList();
			adapter._baseGroups = (await adapter._employeeService.GetManagedGroupsAsync()).ToList();
			await adapter.AssembleItems(adapter._baseEmployees, adapter._baseGroups);
			return adapter;
		}

		public async Task SetFilterFromSearchText(string searchText)
		{
			// Normalized once so the filter and the SetText highlight compare against the same
			// string. Null becomes empty, which every name contains.
			_currentSearchText = searchText?.ToLower()?.Trim() ?? string.Empty;

			// Filters always start from the full base lists, so widening a search brings rows
			// back.
			await AssembleItems(
				_baseEmployees.Where(x => x.FullName.ToLower().Contains(_currentSearchText)),
				_baseGroups.Where(x => x.Name.ToLower().Contains(_currentSearchText)));
		}

		#endregion

		#region RecyclerView.Adapter Override Methods

		public override int GetItemViewType(int position)
		{
			return _items[position].ViewType;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var inflater = LayoutInflater.From(parent.Context);
			switch (viewType)
			{
				case ListItem.TypeHeader:
					return new HeaderViewHolder(inflater.Inflate(Resource.Layout.generic_selector_header_item, parent, false));
				case ListItem.TypeEmployee:
					return new EmployeeViewHolder(inflater.Inflate(Resource.Layout.basic_employee_item, parent, false));
				case ListItem.TypeGroup:
					return new GroupViewHolder(inflater.Inflate(Resource.Layout.department_grid_item, parent, false));
				default:
					throw new ArgumentException($"Unkown view type {viewType} for creating view holder in employee picker.");
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = _items[position];
			// Matches on the holder's type, which OnCreateViewHolder chose from the row's
			// ViewType.
			switch (holder)
			{
				case HeaderViewHolder headerViewHolder:
					headerViewHolder.Text.Text = item.Text;
					break;
				case EmployeeViewHolder employeeViewHolder:
					SetText(employeeViewHolder.EmployeeName, item.Text);
					employeeViewHolder.EmployeeInitial.Text = item.Initials;
					BindSelection(employeeViewHolder.ItemView, employeeViewHolder.CheckBox, SelectionType.Employee, item.Id);
					break;
				case GroupViewHolder groupViewHolder:
					SetText(groupViewHolder.GroupName, item.Text);
					BindSelection(groupViewHolder.ItemView, groupViewHolder.CheckBox, SelectionType.Group, item.Id);
					break;
			}
		}

		#endregion

		#region Private Methods

		private static EmployeePickerRecyclerAdapter Create(bool enableMultiSelection, int[] preSelectedEmployees, int[] preSelectedGroupIds)
		{
			// Injection must come before GetEmployeeList uses _employeeService.
			var adapter = new EmployeePickerRecyclerAdapter { _multiSelectionEnabled = enableMultiSelection };
			ServiceInjector.InjectProperties(adapter);

			// Ids are kept even if they never appear in the list. Duplicates collapse in the set.
			foreach (var id in preSelectedEmployees)
			{
				adapter._selected.Add((SelectionType.Employee, id));
			}

			foreach (var id in preSelectedGroupIds)
			{
				adapter._selected.Add((SelectionType.Group, id));
			}

			return adapter;
		}

		private async Task<IEnumerable<Employee>> GetEmployeeList(MustUseEmployee mustIncludeUser)
		{
			var employees = await _employeeService.GetManagedEmployeesAsync();
			var currentUser = _employeeService.User;

			// UseCurrentUserOnly ignores the fetched list entirely.
			if (MustUseEmployee.UseCurrentUserOnly.Equals(mustIncludeUser))
			{
				return new List<Employee> { currentUser };
			}

			if (MustUseEmployee.DoNotUseCurrentUser.Equals(mustIncludeUser))
			{
				return employees.Where(a => a.EmployeeId != currentUser.EmployeeId);
			}

			// Prepending only decides membership, because AssembleItems re-sorts by FullName.
			if (MustUseEmployee.IncludeCurrentUserIfAvailable.Equals(mustIncludeUser) && !employees.Any(a => a.EmployeeId == currentUser.EmployeeId))
			{
				return employees.Prepend(currentUser);
			}

			return employees;
		}

		private void BindSelection(View itemView, CheckBox checkBox, SelectionType type, int id)
		{
			checkBox.Visibility = _multiSelectionEnabled ? ViewStates.Visible : ViewStates.Gone;
			// The old listener is cleared before Checked is set. Otherwise a recycled holder's
			// previous listener would fire and add or remove the previous row's item.
			checkBox.SetOnCheckedChangeListener(null);
			checkBox.Checked = _selected.Contains((type, id));
			checkBox.SetOnCheckedChangeListener(new OnCheckChangedListener((b, isChecked) =>
			{
				if (isChecked)
				{
					_selected.Add((type, id));
				}
				else
				{
					_selected.Remove((type, id));
				}
			}));

			// With multi-selection the tap toggles the checkbox, and the listener above updates
			// _selected. Otherwise the checkbox is hidden, and the tap raises ItemsSelected with
			// only this item, leaving _selected unchanged.
			itemView.SetOnClickListener(new OnClickListener(v =>
			{
				if (_multiSelectionEnabled)
				{
					checkBox.Toggle();
				}
				else
				{
					ItemsSelected?.Invoke(this, new SelectedEventArgs(new[] { (type, id) }));
				}
			}));
		}

		private void SetText(TextView textView, string text)
		{
			// Example: search "an" in "Dana" gives index 1, and rows 1 to 3 are bolded. An empty
			// search never adds a span.
			var index = string.IsNullOrWhiteSpace(_currentSearchText) ? -1 : text.ToLower().IndexOf(_currentSearchText);
			if (index < 0)
			{
				textView.Text = text;
				return;
			}

			var spannableString = new SpannableString(text);
			spannableString.SetSpan(new Android.Text.Style.StyleSpan(Android.Graphics.TypefaceStyle.Bold), index, index + _currentSearchText.Length, SpanTypes.ExclusiveExclusive);
			textView.SetText(spannableString, TextView.BufferType.Spannable);
		}

		private async Task AssembleItems(IEnumerable<Employee> employees, IEnumerable<Group> groups)
		{
			// The dictionary is built off the calling thread. _items is replaced only after the
			// await, and then NotifyDataSetChanged runs, so binding never reads a half-built
			// dictionary.
			_items = await Task.Run(() =>
			{
				var index = 0;
				var data = new Dictionary<int, ListItem>();

				// Any GroupType other than Department goes under Locations. Sections are ordered
				// by the localized header text, so their order can differ by language.
				var groupSections = groups
					.GroupBy(x => x.GroupType == Group.Department ? LocalizedStrings.Departments : LocalizedStrings.Locations)
					.OrderBy(x => x.Key);

				foreach (var section in groupSections)
				{
					data.Add(index++, new ListItem { ViewType = ListItem.TypeHeader, Text = section.Key });
					foreach (var group in section.OrderBy(x => x.Name.Trim()))
					{
						data.Add(index++, new ListItem { ViewType = ListItem.TypeGroup, Text = group.Name.Trim(), Id = group.GroupId });
					}
				}

				// The Employees header is added only when group rows come before it. Example: one
				// section with two groups gives row 0 header, rows 1-2 groups, row 3 Employees
				// header, and employees from row 4.
				if (data.Any() && employees.Any())
				{
					data.Add(index++, new ListItem { ViewType = ListItem.TypeHeader, Text = LocalizedStrings.Employees });
				}

				// Sorted on the untrimmed FullName but displayed trimmed.
				foreach (var employee in employees.OrderBy(x => x.FullName))
				{
					data.Add(index++, new ListItem { ViewType = ListItem.TypeEmployee, Text = employee.FullName.Trim(), Initials = employee.AvatarText, Id = employee.EmployeeId });
				}

				return data;
			});

			NotifyDataSetChanged();
		}

		#endregion
	}
}
