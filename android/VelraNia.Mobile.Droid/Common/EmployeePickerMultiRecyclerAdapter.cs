/*
 * Shows a scrollable picker of employees, optionally preceded by department and location groups,
 * in an Android RecyclerView, and reports what the user picks. A static factory loads the data
 * through IEmployeeService and then builds a flat, position-keyed list of header, select-all,
 * group and employee rows. Binding creates the row views and wires their click and check handlers,
 * which write the checked state back into the row models. In single-selection mode a tap raises
 * ItemsSelected right away. In multi-selection mode checked rows are read through SelectedItems.
 * Search text rebuilds the rows from the unfiltered source lists, and checked IDs are carried
 * across each rebuild in two ID sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Models;
using VelraNia.Mobile.UI;
using Group = VelraNia.Mobile.Domain.Group;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Positions in the adapter are the integer keys of _items, so every rebuild must number rows
    /// 0..Count-1 with no gaps for GetItemViewType and OnBindViewHolder to find them.
    /// </summary>
    public class EmployeePickerMultiRecyclerAdapter : RecyclerView.Adapter
    {
        #region Private Vars

        /// <summary>
        /// Unfiltered employees and groups. Every search rebuild filters these lists, so narrowing
        /// and then clearing the search brings back the full list.
        /// </summary>
        private readonly List<Employee> _baseEmployees;
        private readonly List<Group> _baseGroups;
        /// <summary>
        /// Chooses between tap-to-select, which raises ItemsSelected for one item, and checkbox
        /// mode with a select-all row.
        /// </summary>
        private readonly bool _multiSelectionEnabled;

        /// <summary>
        /// Replaced as a whole on each rebuild rather than edited in place. Row models hold their
        /// own IsChecked flag, which handlers update directly.
        /// </summary>
        private Dictionary<int, ListItemModel> _items = new Dictionary<int, ListItemModel>();
        /// <summary>
        /// Holds the search text lowercased and trimmed. Binding lowercases each name and searches
        /// it for this text, so matching ignores case.
        /// </summary>
        private string _currentSearchText = string.Empty;
        /// <summary>
        /// Checked IDs carried across rebuilds. SyncSelection fills these sets from the current
        /// rows before a new list is built. An ID whose row is filtered out is never removed, so
        /// its checked state comes back when the row reappears.
        /// </summary>
        private readonly HashSet<int> _selectedEmployeeIds = new HashSet<int>();
        private readonly HashSet<int> _selectedGroupIds = new HashSet<int>();

        #endregion

        #region Constructors

        /// <summary>
        /// Used by CreateForEmployeeList. The rows themselves are built later by AssembleItems,
        /// which takes the preselected IDs.
        /// </summary>
        private EmployeePickerMultiRecyclerAdapter(IEnumerable<Employee> employees, int[] preSelectedEmployeeIds, bool enableMultiSelect)
        {
            _baseEmployees = employees.ToList() ?? new List<Employee>();
            _baseGroups = new List<Group>();
            _multiSelectionEnabled = enableMultiSelect;
        }

        /// <summary>
        /// Used by CreateForGroupAndEmployeeList. A non-empty _baseGroups makes later search
        /// rebuilds take the grouped layout.
        /// </summary>
        private EmployeePickerMultiRecyclerAdapter(IEnumerable<Employee> employees, IEnumerable<Group> groups, int[] preSelectedEmployeeIds, int[] preSelectedGroupIds, bool enableMultiSelect)
        {
            _baseEmployees = employees.ToList() ?? new List<Employee>();
            _baseGroups = groups.ToList() ?? new List<Group>();
            _multiSelectionEnabled = enableMultiSelect;
        }

        #endregion

        #region Events

        public event EventHandler<SelectedEventArgs> ItemsSelected;

        #endregion

        #region Internal Types

        /// <summary>
        /// Carries the picked items. A single-selection tap sends an array with exactly one entry.
        /// </summary>
        public class SelectedEventArgs
        {
            public SelectedEventArgs(IEnumerable<(EmployeePickerMultiSelectionType Type, int Id)> selection)
            {
                Selection = selection;
            }

            public IEnumerable<(EmployeePickerMultiSelectionType Type, int Id)> Selection { get; }
        }

        public enum EmployeePickerMultiSelectionType
        {
            Employee,
            Group
        }

        /// <summary>
        /// The Type* constants serve as RecyclerView view types. GetItemViewType returns them and
        /// OnCreateViewHolder switches on them to pick a layout.
        /// </summary>
        private abstract class ListItemModel
        {
            public const int TypeHeader = 0;
            public const int TypeEmployee = 1;
            public const int TypeGroup = 2;
            public const int TypeSelectAll = 3;

            public abstract int ViewType { get; }

            public abstract string DisplayText { get; }
        }

        private class HeaderItem : ListItemModel
        {
            public override int ViewType => TypeHeader;

            public override string DisplayText { get; }

            public HeaderItem(string text)
            {
                DisplayText = text;
            }
        }

        private class SelectAllItem : ListItemModel
        {
            public override int ViewType => TypeSelectAll;

            public override string DisplayText => LocalizedStrings.SelectAll;

            /// <summary>
            /// Only the Employees value is acted on, both when binding and in ToggleSelection.
            /// </summary>
            public EmployeePickerSelectAllSelectionType ManagingType { get; set; }

            public bool IsChecked { get; set; }

            public enum EmployeePickerSelectAllSelectionType
            {
                Employees,
                Departments,
                Locations
            }
        }

        private class EmployeeItem : ListItemModel
        {
            public override int ViewType => TypeEmployee;

            public override string DisplayText { get; }

            public string EmployeeInitial { get; }

            public int EmployeeId { get; }

            public string Color { get; }

            public bool IsUser { get; }

            public bool IsChecked { get; set; }

            public EmployeeItem(Employee employee)
            {
                DisplayText = employee.FullName;
                EmployeeInitial = employee.AvatarText;
                EmployeeId = employee.EmployeeId;
                Color = employee.Color;
                // Marks the row of the signed-in user. Binding uses it to show the imgUser
                // indicator.
                IsUser = Core.App.User.EmployeeId == employee.EmployeeId;
                IsChecked = false;
            }
        }

        private class GroupItem : ListItemModel
        {
            public override int ViewType => TypeGroup;

            public override string DisplayText { get; }

            public int GroupId { get; }

            public byte GroupType { get; }

            public bool IsChecked { get; set; }

            /// <summary>
            /// A null group yields an empty name, GroupId -1 and GroupType 0, so binding never sees
            /// a null DisplayText.
            /// </summary>
            public GroupItem(Group item)
            {
                DisplayText = String.IsNullOrEmpty(item?.Name) ? string.Empty : item.Name.Trim();
                GroupId = item?.GroupId ?? -1;
                GroupType = item?.GroupType ?? (byte)0;
                IsChecked = false;
            }
        }

        #region View Holders

        private class HeaderViewHolder : RecyclerView.ViewHolder
        {
            public TextView Text { get; }

            public HeaderViewHolder(View view) : base(view)
            {
                Text = view.FindViewById<TextView>(Resource.Id.headerText);
            }
        }

        private class SelectAllViewHolder : RecyclerView.ViewHolder
        {
            public CheckBox CheckBox { get; }

            public SelectAllViewHolder(View view) : base(view)
            {
                CheckBox = view.FindViewById<CheckBox>(Resource.Id.selectAllItemCheck);
                var text = view.FindViewById<TextView>(Resource.Id.selectAllEmployeeTextView);
                text.Text = LocalizedStrings.SelectAll;
            }
        }

        private class EmployeeViewHolder : RecyclerView.ViewHolder
        {
            public TextView EmployeeName { get; }

            public TextView EmployeeInitial { get; }

            public CheckBox CheckBox { get; }

            public TextView UserImage { get; }

            public EmployeeViewHolder(View view) : base(view)
            {
                EmployeeName = view.FindViewById<TextView>(Resource.Id.basicEmployeeTextView);
                EmployeeInitial = view.FindViewById<TextView>(Resource.Id.initialsTextView);
                CheckBox = view.FindViewById<CheckBox>(Resource.Id.basicEmployeeItemCheck);
                UserImage = view.FindViewById<TextView>(Resource.Id.imgUser);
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

        #endregion

        #region Public Properties

        /// <summary>
        /// Reads only the rows now in _items, so the result reflects the list as currently
        /// assembled, which may be filtered. Groups come first and employees after, in the order of
        /// the row keys.
        /// </summary>
        public IEnumerable<(EmployeePickerMultiSelectionType Type, int Id)> SelectedItems => _items.Values
            .Where(x => (x is EmployeeItem employeeItem && employeeItem.IsChecked) || (x is GroupItem groupItem && groupItem.IsChecked))
            .Select(x =>
            {
                if (x is EmployeeItem employeeItem)
                {
                    return (EmployeePickerMultiSelectionType.Employee, employeeItem.EmployeeId);
                }

                if (x is GroupItem groupItem)
                {
                    return (EmployeePickerMultiSelectionType.Group, groupItem.GroupId);
                }

                // The Where filter above admits only EmployeeItem and GroupItem rows, so one of
                // the two branches always returns before this line.
                throw new Exception($"Unkown type in Selected Items from EmployeePickerMultiRecyclerAdapter - '{x}'");
            });

        #endregion

        #region RecyclerView.Adapter Override Methods

        /// <summary>
        /// In the employee-only layout with multi-selection this count includes the select-all row
        /// at position 0. In the grouped layout it includes the section headers.
        /// </summary>
        public override int ItemCount => _items.Count;

        /// <summary>
        /// Holders are recycled, so every bind must reset text, visibility and listeners. Otherwise
        /// a handler closure from an earlier row would keep updating that earlier row's model.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            switch (holder)
            {
                case HeaderViewHolder headerViewHolder:
                    var headerItem = _items[position];
                    headerViewHolder.Text.Text = headerItem.DisplayText;
                    break;
                case SelectAllViewHolder selectAllViewHolder:
                    var selectAllItem = (SelectAllItem)_items[position];

                    var selectionType = selectAllItem.ManagingType;
                    switch (selectionType)
                    {
                        case SelectAllItem.EmployeePickerSelectAllSelectionType.Employees:
                            selectAllViewHolder.CheckBox.Checked = _items.Values
                                .Where(x => x is EmployeeItem)
                                .Cast<EmployeeItem>()
                                .All(x => x.IsChecked);
                            break;
                    }

                    // A tap on the row flips the model flag, mirrors it onto the checkbox, and
                    // then checks or unchecks every employee row. ToggleSelection's
                    // NotifyDataSetChanged then rebinds them all.
                    void ItemWasClickedHandler(object v)
                    {
                        selectAllItem.IsChecked = !selectAllItem.IsChecked;
                        selectAllViewHolder.CheckBox.Checked = selectAllItem.IsChecked;
                        ToggleSelection(selectAllItem);
                    }

                    // By the time the click fires, the CheckBox has already toggled itself, so its
                    // current Checked value is the new state. Flipping the flag again here would
                    // undo the click.
                    void CheckBoxWasClickedHandler(object v)
                    {
                        selectAllItem.IsChecked = ((CheckBox)v).Checked;
                        ToggleSelection(selectAllItem);
                    }

                    selectAllViewHolder.ItemView.SetOnClickListener(new OnClickListener(ItemWasClickedHandler));
                    selectAllViewHolder.CheckBox.SetOnClickListener(new OnClickListener(CheckBoxWasClickedHandler));
                    selectAllViewHolder.CheckBox.Checked = selectAllItem.IsChecked;
                    break;
                case GroupViewHolder groupViewHolder:
                    var groupItem = (GroupItem)_items[position];
                    // A name such as "  Sales " is shown as "Sales". The highlight index is then
                    // computed against this trimmed text.
                    var groupName = groupItem?.DisplayText == null ? String.Empty : groupItem.DisplayText.Trim();
                    if (String.IsNullOrWhiteSpace(_currentSearchText))
                    {
                        groupViewHolder.GroupName.Text = groupName;
                    }
                    else
                    {
                        // Example: search "al" in "Sales" gives "sales".IndexOf("al") = 1, so
                        // characters 1 to 3 ("al") are bolded. ExclusiveExclusive keeps the span
                        // from growing if text is inserted at its edges.
                        var index = groupName.ToLower().IndexOf(_currentSearchText);
                        if (index < 0)
                        {
                            groupViewHolder.GroupName.Text = groupName;
                        }
                        else
                        {
                            var spannableString = new SpannableString(groupName);
                            spannableString.SetSpan(new Android.Text.Style.StyleSpan(Android.Graphics.TypefaceStyle.Bold), index, index + _currentSearchText.Length, SpanTypes.ExclusiveExclusive);
                            groupViewHolder.GroupName.SetText(spannableString, TextView.BufferType.Spannable);
                        }
                    }

                    // In single-selection mode the checkbox is hidden and a tap reports the group
                    // through ItemsSelected instead.
                    groupViewHolder.CheckBox.Visibility = _multiSelectionEnabled ? ViewStates.Visible : ViewStates.Gone;

                    void GroupItemClickResponse(object v)
                    {
                        if (_multiSelectionEnabled)
                        {
                            // Toggling the checkbox fires CheckBoxTogglingIntoChecked, which is
                            // the only place the group model's IsChecked changes on a row tap.
                            groupViewHolder.CheckBox.Toggle();
                        }
                        else
                        {
                            ItemsSelected?.Invoke(this, new SelectedEventArgs(new[] { (EmployeePickerMultiSelectionType.Group, groupItem.GroupId) }));
                        }
                    }

                    void CheckBoxTogglingIntoChecked(CompoundButton b, bool isChecked)
                    {
                        groupItem.IsChecked = isChecked;
                    }

                    groupViewHolder.ItemView.SetOnClickListener(new OnClickListener(GroupItemClickResponse));
                    // The new listener is attached before Checked is assigned. Setting Checked
                    // fires the listener, so this order makes it write to this row's groupItem and
                    // not to the row the holder showed before.
                    groupViewHolder.CheckBox.SetOnCheckedChangeListener(new OnCheckChangedListener(CheckBoxTogglingIntoChecked));
                    groupViewHolder.CheckBox.Checked = groupItem.IsChecked;
                    break;
                case EmployeeViewHolder employeeViewHolder:
                    var employeeItem = (EmployeeItem)_items[position];
                    // Same search highlighting as the group branch, applied to the trimmed full
                    // name.
                    var empName = employeeItem?.DisplayText == null ? String.Empty : employeeItem.DisplayText.Trim();
                    if (String.IsNullOrWhiteSpace(_currentSearchText))
                    {
                        employeeViewHolder.EmployeeName.Text = empName;
                    }
                    else
                    {
                        var index = empName.ToLower().IndexOf(_currentSearchText);
                        if (index < 0)
                        {
                            employeeViewHolder.EmployeeName.Text = empName;
                        }
                        else
                        {
                            var spannableString = new SpannableString(empName);
                            spannableString.SetSpan(new Android.Text.Style.StyleSpan(Android.Graphics.TypefaceStyle.Bold), index, index + _currentSearchText.Length, SpanTypes.ExclusiveExclusive);
                            employeeViewHolder.EmployeeName.SetText(spannableString, TextView.BufferType.Spannable);
                        }
                    }

                    employeeViewHolder.EmployeeInitial.Text = employeeItem.EmployeeInitial;
                    employeeViewHolder.CheckBox.Visibility = _multiSelectionEnabled ? ViewStates.Visible : ViewStates.Gone;
                    employeeViewHolder.UserImage.Visibility = employeeItem.IsUser ? ViewStates.Visible : ViewStates.Gone;
                    // The initials badge background is assumed to be a GradientDrawable. Tinting
                    // it gives each employee their own circle colour.
                    var shapeDrawable = (GradientDrawable)employeeViewHolder.EmployeeInitial.Background;
                    // An employee colour that cannot be parsed falls back to the app's shamrock
                    // colour resource, so the badge is always tinted.
                    if (Utils.TryParseColor(employeeViewHolder.EmployeeInitial.Context, employeeItem.Color, out var parsedColor))
                    {
                        shapeDrawable.SetTint(parsedColor);
                    }
                    else
                    {
                        shapeDrawable.SetTint(ContextCompat.GetColor(employeeViewHolder.EmployeeInitial.Context, Resource.Color.shamrock));
                    }

                    void EmployeeItemClickResponse(object v)
                    {
                        if (_multiSelectionEnabled)
                        {
                            // Toggle goes through the checked-change listener set below, which
                            // stores the new state in employeeItem.
                            employeeViewHolder.CheckBox.Toggle();
                        }
                        else
                        {
                            ItemsSelected?.Invoke(this, new SelectedEventArgs(new[] { (EmployeePickerMultiSelectionType.Employee, employeeItem.EmployeeId) }));
                        }
                    }

                    void EmployeeCheckBoxTogglingIntoChecked(CompoundButton btn, bool isChecked)
                    {
                        employeeItem.IsChecked = isChecked;
                    }

                    employeeViewHolder.ItemView.SetOnClickListener(new OnClickListener(EmployeeItemClickResponse));
                    // The model is only written through this listener, and it is attached only in
                    // multi-selection mode. That is the one mode where the checkbox is visible.
                    if (_multiSelectionEnabled)
                    {
                        employeeViewHolder.CheckBox.SetOnCheckedChangeListener(new OnCheckChangedListener(EmployeeCheckBoxTogglingIntoChecked));
                    }

                    // Assigned after the listener is replaced, so the change callback updates this
                    // row's employeeItem.
                    employeeViewHolder.CheckBox.Checked = employeeItem.IsChecked;
                    break;
            }
        }

        /// <summary>
        /// Each view type maps to its own layout. Inflating with attachToRoot false lets
        /// RecyclerView attach the view itself. An unknown type throws, so every Type* constant
        /// must have a case here.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            switch (viewType)
            {
                case ListItemModel.TypeHeader:
                    var headerLayout = inflater.Inflate(Resource.Layout.generic_selector_header_item, parent, attachToRoot: false);
                    return new HeaderViewHolder(headerLayout);
                case ListItemModel.TypeEmployee:
                    var employeeLayout = inflater.Inflate(Resource.Layout.basic_employee_item, parent, attachToRoot: false);
                    return new EmployeeViewHolder(employeeLayout);
                case ListItemModel.TypeGroup:
                    var groupLayout = inflater.Inflate(Resource.Layout.department_grid_item, parent, attachToRoot: false);
                    return new GroupViewHolder(groupLayout);
                case ListItemModel.TypeSelectAll:
                    var selectAllLayout = inflater.Inflate(Resource.Layout.generic_selector_all_item, parent, attachToRoot: false);
                    return new SelectAllViewHolder(selectAllLayout);
                default:
                    throw new ArgumentException($"Unkown view type {viewType} for creating view holder in employee selector.");
            }
        }

        /// <summary>
        /// _items is keyed by position, so a missing key here would throw rather than return a
        /// default.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return _items[position].ViewType;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the employees, filters them for the current-user rule, and then builds the rows.
        /// The awaited AssembleItems means the adapter comes back populated, with preselected
        /// employees already checked.
        /// </summary>
        public static async Task<EmployeePickerMultiRecyclerAdapter> CreateForEmployeeList(bool enableMultiSelection, MustUseEmployee mustIncludeUser, int[] preSelectedEmployees, IEmployeeService employeeService)
        {
            var employees = await GetEmployeeList(mustIncludeUser, employeeService);
            var adapter = new EmployeePickerMultiRecyclerAdapter(employees, preSelectedEmployees,enableMultiSelection);
            await adapter.AssembleItems(employees, preSelectedEmployees.ToHashSet());
            return adapter;
        }

        /// <summary>
        /// Employees and managed groups are fetched one after the other. The adapter is returned
        /// only after the grouped rows, with headers and preselected checks, are assembled.
        /// </summary>
        public static async Task<EmployeePickerMultiRecyclerAdapter> CreateForGroupAndEmployeeList(bool enableMultiSelection, MustUseEmployee mustIncludeUser, int[] preSelectedEmployeeIds, int[] preSelectedGroupIds, IEmployeeService employeeService)
        {
            var employees = await GetEmployeeList(mustIncludeUser, employeeService);
            var groups = await employeeService.GetManagedGroupsAsync();
            var adapter = new EmployeePickerMultiRecyclerAdapter(employees, groups, preSelectedEmployeeIds, preSelectedGroupIds, enableMultiSelection);
            await adapter.AssembleItems(employees, groups, preSelectedEmployeeIds.ToHashSet(), preSelectedGroupIds.ToHashSet());
            return adapter;
        }

        /// <summary>
        /// Applies the current-user rule to the managed employees. UseCurrentUserOnly replaces the
        /// list with just the user. DoNotUseCurrentUser drops the user's entry.
        /// IncludeCurrentUserIfAvailable adds the user when missing. Any other value returns the
        /// managed list as fetched.
        /// </summary>
        private static async Task<IEnumerable<Employee>> GetEmployeeList(MustUseEmployee mustIncludeUser, IEmployeeService employeeService)
        {
            var employees = await employeeService.GetManagedEmployeesAsync();
            var currentUser = employeeService.User;
            var currentUserId = currentUser.EmployeeId;

            if (MustUseEmployee.UseCurrentUserOnly.Equals(mustIncludeUser))
            {
                employees = new List<Employee> { currentUser };
            }
            else if (MustUseEmployee.DoNotUseCurrentUser.Equals(mustIncludeUser))
            {
                if (employees.Any(a => a.EmployeeId == currentUserId))
                {
                    employees = employees.Where(a => a.EmployeeId != currentUserId);
                }
            }
            else if (MustUseEmployee.IncludeCurrentUserIfAvailable.Equals(mustIncludeUser))
            {
                if (!employees.Any(a => a.EmployeeId == currentUserId))
                {
                    // Prepend only places the user first in this sequence. AssembleItems later
                    // sorts by FullName, so the final position follows the name.
                    employees = employees.Prepend(currentUser);
                }
            }

            return employees;
        }

        /// <summary>
        /// Lowercases and trims the search text and stores it for highlighting. It then rebuilds
        /// the rows. Whitespace-only or null input shows the unfiltered lists.
        /// </summary>
        public async Task SetFilterFromSearchText(string searchText)
        {
            _currentSearchText = searchText?.ToLower()?.Trim() ?? string.Empty;
            // Must run before any rebuild. It copies the checks in the current rows into the ID
            // sets, which are the only record of selection that survives the replacement of
            // _items.
            SyncSelection();

            if (String.IsNullOrWhiteSpace(_currentSearchText))
            {
                // Whether groups exist picks the layout. Without groups the employee-only layout
                // is kept, including its select-all row in multi-selection mode.
                if (_baseGroups.IsNullOrEmpty())
                {
                    // The sets are copied, so AssembleItems reads a snapshot while SyncSelection
                    // can keep changing the fields on later searches.
                    await AssembleItems(_baseEmployees, new HashSet<int>(_selectedEmployeeIds));
                }
                else
                {
                    var employeeIds = new HashSet<int>(_selectedEmployeeIds);
                    var groupIds = new HashSet<int>(_selectedGroupIds);
                    await AssembleItems(_baseEmployees, _baseGroups, employeeIds, groupIds);
                }

                return;
            }
            
            // Matching is a lowercase substring test on the untrimmed full name or group name. For
            // example, "an" matches both "Dana Smith" and "Ann Lee".
            var filteredEmployee = _baseEmployees.Where(x => x.FullName.ToLower().Contains(_currentSearchText));
            var filteredGroups = _baseGroups.Where(x => x.Name.ToLower().Contains(_currentSearchText));

            if (_baseGroups.IsNullOrEmpty())
            {
                await AssembleItems(filteredEmployee, new HashSet<int>(_selectedEmployeeIds));
            }
            else
            {
                var employeeIds = new HashSet<int>(_selectedEmployeeIds);
                var groupIds = new HashSet<int>(_selectedGroupIds);
                await AssembleItems(filteredEmployee, filteredGroups, employeeIds, groupIds);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds every checked row's ID and removes every unchecked one. IDs of rows absent from
        /// _items, such as those hidden by a filter, are left unchanged.
        /// </summary>
        private void SyncSelection()
        {
            foreach (var item in _items.Values)
            {
                if (item is EmployeeItem employeeItem)
                {
                    if (employeeItem.IsChecked) _selectedEmployeeIds.Add(employeeItem.EmployeeId);
                    else _selectedEmployeeIds.Remove(employeeItem.EmployeeId);
                }
                else if (item is GroupItem groupItem)
                {
                    if (groupItem.IsChecked) _selectedGroupIds.Add(groupItem.GroupId);
                    else _selectedGroupIds.Remove(groupItem.GroupId);
                }
            }
        }

        /// <summary>
        /// Sets every employee row now in _items to the select-all state. Group rows are not
        /// touched. NotifyDataSetChanged then rebinds all rows so the checkboxes show the new
        /// flags.
        /// </summary>
        private void ToggleSelection(SelectAllItem selectAllItem)
        {
            var selectionType = selectAllItem.ManagingType;
            switch (selectionType)
            {
                case SelectAllItem.EmployeePickerSelectAllSelectionType.Employees:
                    foreach (var item in _items.Values)
                    {
                        if (item is EmployeeItem employeeItem)
                            employeeItem.IsChecked = selectAllItem.IsChecked;
                    }
                    break;
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Builds the employee-only layout on a worker thread. In multi-selection mode a select-all
        /// row takes position 0 and employees sorted by FullName follow. Example: three employees
        /// give positions 0 to 3 with multi-selection, or 0 to 2 without.
        /// </summary>
        private async Task AssembleItems(IEnumerable<Employee> employees, HashSet<int> preSelectedEmployees)
        {
            // Only the dictionary is built off the UI thread. _items is assigned and the adapter
            // notified after the await, which resumes on the caller's context when started from
            // the UI thread.
            _items = await Task.Run(() =>
            {
                var index = 0;
                var data = new Dictionary<int, ListItemModel>();

                if (_multiSelectionEnabled)
                {
                    var selectAllEmployeeItem = new SelectAllItem
                    {
                        IsChecked = false,
                        ManagingType = SelectAllItem.EmployeePickerSelectAllSelectionType.Employees
                    };
                    data.Add(index++, selectAllEmployeeItem);
                }

                foreach (var item in employees.OrderBy(x => x.FullName))
                {
                    var listItem = new EmployeeItem(item)
                    {
                        IsChecked = preSelectedEmployees.Contains(item.EmployeeId)
                    };
                    data.Add(index++, listItem);
                }

                return data;
            });

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Builds the grouped layout: a header for each group section, that section's groups sorted
        /// by trimmed name, then an Employees header and employees sorted by FullName. This layout
        /// has no select-all row.
        /// </summary>
        private async Task AssembleItems(IEnumerable<Employee> employees, IEnumerable<Group> groups, HashSet<int> preSelectedEmployeeIds, HashSet<int> preSelectedGroupIds)
        {
            _items = await Task.Run(() =>
            {
                var index = 0;
                var data = new Dictionary<int, ListItemModel>();

                // Sections are keyed by localized text, so departments and locations are ordered
                // by their translated titles. Any GroupType other than Department falls under
                // Locations.
                var groupSections = groups
                    .GroupBy(x => x.GroupType == Group.Department ? LocalizedStrings.Departments : LocalizedStrings.Locations)
                    .OrderBy(x => x.Key);

                foreach (var section in groupSections)
                {
                    data.Add(index++, new HeaderItem(section.Key));
                    foreach (var item in section.OrderBy(x => x.Name.Trim()))
                    {
                        data.Add(index++, new GroupItem(item) {IsChecked = preSelectedGroupIds.Contains(item.GroupId)});
                    }
                }

                // The Employees header is added only when there are employees, so a search that
                // matches only groups shows no empty employee section. Example: two departments,
                // one location and three employees give 2 headers plus 3 groups, then 1 header
                // plus 3 employees, which is 9 rows.
                if (!employees.IsNullOrEmpty())
                {
                    data.Add(index++, new HeaderItem(LocalizedStrings.Employees));

                    foreach (var item in employees.OrderBy(x => x.FullName))
                    {
                        var listItem = new EmployeeItem(item)
                        {
                            IsChecked = preSelectedEmployeeIds.Contains(item.EmployeeId)
                        };
                        data.Add(index++, listItem);
                    }
                }
                
                return data;
            });

            // A full data-set change is signalled because the whole dictionary was swapped, so row
            // positions may all have shifted.
            NotifyDataSetChanged();
        }

        #endregion
    }
}
