/*
 * Shows a horizontal row of chips for the selected groups and employees, or a placeholder label
 * when both lists are empty. SetItems passes the data to the inner adapter, which copies it into
 * position-keyed models with groups first, and then switches which of the two views is visible.
 * The adapter picks a view type per position from the model class. Employee chips get a colored
 * initial and group chips a name. SetItems uses the views found in OnViewCreated, so the view has
 * to exist before it is called.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Common
{
	public class EmployeeChipCollectionFragment : Fragment
	{
		public class Model
		{
			public string Name { get; set; }
		}

		public class EmployeeModel : Model
		{
			public int EmployeeId { get; set; }
			public string Color { get; set; }
		}

		public class GroupModel : Model
		{
			public int GroupId { get; set; }
		}

		private RecyclerView _employees;
		private Adapter _adapter;
		private TextView _noEmployees;

		/// <summary>
		/// Passes through to the label. Before the view exists the getter returns null and the
		/// setter does nothing. OnViewCreated resets the label to its default text.
		/// </summary>
		public string NoEmployeesLabel
		{
			get => _noEmployees?.Text;
			set
			{
				if (_noEmployees != null) _noEmployees.Text = value;
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Created here rather than with the view, so the same adapter and its items outlive a
			// rebuilt view.
			_adapter = new Adapter();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
			Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_employee_chip_collection, container,
				false);

			return view;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			_employees = view.FindViewById<RecyclerView>(Resource.Id.masterclock_employee_chip_recyclerview);
			_noEmployees = view.FindViewById<TextView>(Resource.Id.masterclock_employee_chip_no_employees);

			_employees.SetAdapter(_adapter);

			// Horizontal and not reversed, so chips scroll sideways in the order SetItems added
			// them.
			var layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false);
			_employees.SetLayoutManager(layoutManager);
			_noEmployees.Text = LocalizedStrings.NoEmployeesSelected;
		}

		public void SetItems(IEnumerable<Employee> employees, IEnumerable<Group> groups)
		{
			_adapter?.SetItems(employees, groups);

			if (employees.IsNullOrEmpty() && groups.IsNullOrEmpty())
			{
				_noEmployees.Visibility = ViewStates.Visible;
				_employees.Visibility = ViewStates.Gone;
			}
			else
			{
				_noEmployees.Visibility = ViewStates.Gone;
				_employees.Visibility = ViewStates.Visible;
			}
		}

		private class Adapter : RecyclerView.Adapter
		{
			/// <summary>
			/// Keys are consecutive positions from 0, so the dictionary is read like a list indexed
			/// by adapter position.
			/// </summary>
			private Dictionary<int, Model> _items;

			/// <summary>
			/// Employees and Groups filter the items by model class, and both give an empty
			/// sequence before the first SetItems.
			/// </summary>
			public IEnumerable<EmployeeModel> Employees =>
				_items?.Values.Where(x => x is EmployeeModel).Cast<EmployeeModel>().Select(x => x) ??
				Enumerable.Empty<EmployeeModel>();

			public IEnumerable<GroupModel> Groups =>
				_items?.Values.Where(x => x is GroupModel).Cast<GroupModel>().Select(x => x) ??
				Enumerable.Empty<GroupModel>();

			public override int ItemCount => _items?.Count ?? 0;

			public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
			{
				var item = _items[position];

				if (holder is EmployeeViewHolder employeeViewHolder)
				{
					employeeViewHolder.Name.Text = item.Name?.Trim();

					if (!string.IsNullOrEmpty(employeeViewHolder.Name.Text))
					{
						var testInfo = new StringInfo(employeeViewHolder.Name.Text);
						// StringInfo takes the first text element rather than the first char, so a
						// letter made of a surrogate pair or combining marks stays whole. For
						// example, " anna " trims to "anna" and shows "A".
						employeeViewHolder.Initial.Text = testInfo.SubstringByTextElements(0, 1).ToUpper();
					}
					else
					{
						employeeViewHolder.Initial.Text = string.Empty;
					}

					var color = ((EmployeeModel) item).Color;
					if (!string.IsNullOrWhiteSpace(color))
					{
						// The background is cast to GradientDrawable, so the chip layout needs a
						// shape drawable. A blank color leaves the current tint unchanged.
						var shape = (GradientDrawable) employeeViewHolder.Initial.Background;
						// ParseColor accepts forms such as "#RRGGBB" and throws on strings it
						// cannot parse.
						var parsedColor = Android.Graphics.Color.ParseColor(color);

						shape.SetTint(parsedColor);
					}
				}
				else if (holder is GroupViewHolder groupViewHolder)
				{
					groupViewHolder.Name.Text = item.Name;
				}
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				// Codes match GetItemViewType: 1 for employees and 2 for groups; any other code
				// throws.
				switch (viewType)
				{
					case 1:
						var employeeView = LayoutInflater
							.From(parent.Context)
							.Inflate(Resource.Layout.item_employee_chip_user, parent, false);

						return new EmployeeViewHolder(employeeView);
					case 2:
						var groupView = LayoutInflater
							.From(parent.Context)
							.Inflate(Resource.Layout.item_employee_chip_group, parent, false);

						return new GroupViewHolder(groupView);
					default:
						throw new System.ArgumentException(
							$"Dont know view type {viewType} in employee chip adapter.");
				}
			}

			public override int GetItemViewType(int position)
			{
				var modelToDraw = _items[position];

				if (modelToDraw is EmployeeModel) return 1;

				if (modelToDraw is GroupModel) return 2;

				throw new System.ArgumentException($"Don't know model type {modelToDraw}");
			}

			public void SetItems(IEnumerable<Employee> employees, IEnumerable<Group> groups)
			{
				// Each call replaces all earlier contents. With two groups and three employees,
				// groups get keys 0–1, employees get keys 2–4, and ItemCount is 5.
				_items = new Dictionary<int, Model>();
				var index = 0;

				if (!groups.IsNullOrEmpty())
				{
					foreach (var group in groups)
						_items.Add(index++, new GroupModel
						{
							GroupId = group.GroupId,
							Name = group.Name.Trim()
						});
				}

				if (!employees.IsNullOrEmpty())
				{
					foreach (var employee in employees)
						_items.Add(index++, new EmployeeModel
						{
							Color = employee.Color,
							EmployeeId = employee.EmployeeId,
							Name = employee.FullName.Trim()
						});
				}

				// A full refresh, since every position may have shifted.
				NotifyDataSetChanged();
			}

			private class EmployeeViewHolder : RecyclerView.ViewHolder
			{
				public TextView Initial { get; }
				public TextView Name { get; }

				public EmployeeViewHolder(View view) : base(view)
				{
					Initial = view.FindViewById<TextView>(Resource.Id.masterclock_view_employee_chip_initial);
					Name = view.FindViewById<TextView>(Resource.Id.masterclock_view_employee_chip_full_name);
				}
			}

			private class GroupViewHolder : RecyclerView.ViewHolder
			{
				public TextView Name { get; }

				public GroupViewHolder(View view) : base(view)
				{
					Name = view.FindViewById<TextView>(Resource.Id.masterclock_view_group_chip_name);
				}
			}
		}
	}
}
