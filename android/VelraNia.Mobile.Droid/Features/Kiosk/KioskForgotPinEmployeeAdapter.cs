/*
 * Feeds a RecyclerView with employee full names that can be narrowed by a case-insensitive
 * substring search. SetBaseEmployees keeps the full employee list and builds the dictionary of
 * names that OnBindViewHolder reads by row position. SetSearchString rebuilds that dictionary from
 * the kept list, filtered or not. Both then call NotifyDataSetChanged so the list rebinds.
 * ItemCount and binding read only the dictionary, so the rows shown are always the latest filter
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using View = Android.Views.View;
using VelraNia.Mobile.Services.Extensions;
using Resource = VelraNia.Mobile.Droid.Resource;
using Android.Views;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
	public class KioskForgotPinEmployeeAdapter : RecyclerView.Adapter
	{
		private IEnumerable<EmployeeAppModel> _baseEmployees;
		/// <summary>
		/// Stays null until SetBaseEmployees or SetSearchString first runs, which is why ItemCount
		/// falls back to 0.
		/// </summary>
		private Dictionary<int, string> _employeeNames;
		
		private class ViewHolder : RecyclerView.ViewHolder
		{
			private TextView _name;
			private TextView _initial;
			
			public string EmployeeName
			{
				get => _name?.Text;
				set => SetEmployeeName(value);
			}

			public ViewHolder(View v) : base(v)
			{
				_name = v.FindViewById<TextView>(Resource.Id.loginDropDownEmployeeNameText);
				_initial = v.FindViewById<TextView>(Resource.Id.loginDropDownEmployeeNameInitial);
			}

			private void SetEmployeeName(string employeeName)
			{
				if (string.IsNullOrEmpty(employeeName))
				{
					_name.Text = "";
					_initial.Text = "";
					return;
				}
				
				_name.Text = employeeName;
				// The badge shows the first character upper-cased, so a name starting with "j"
				// shows "J"; the empty check above keeps this index from failing.
				_initial.Text = employeeName[0].ToString().ToUpper();
			}
		}

		public override int ItemCount => _employeeNames?.Count ?? 0;

		public KioskForgotPinEmployeeAdapter()
		{
			_baseEmployees = Enumerable.Empty<EmployeeAppModel>();
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var view = (ViewHolder)holder;

			var employeeName = _employeeNames[position];
			view.EmployeeName = employeeName;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var itemView = LayoutInflater
				.From(parent.Context)
				.Inflate(Resource.Layout.view_spinner_item_employee, parent, false);
			
			return new ViewHolder(itemView);
		}

		public void SetBaseEmployees(IEnumerable<EmployeeAppModel> employees)
		{
			_baseEmployees = employees ?? Enumerable.Empty<EmployeeAppModel>();
			// A null list gives an empty dictionary, so ItemCount becomes 0 and later searches run
			// over the empty fallback list.
			_employeeNames = employees == null
				? new Dictionary<int, string>()
				: employees.Select(x => x.FullName).IndexedByRow();
			NotifyDataSetChanged();
		}

		public void SetSearchString(string search)
		{
			if (string.IsNullOrWhiteSpace(search))
			{
				_employeeNames = _baseEmployees.Select(x => x.FullName).IndexedByRow();
			}
			else
			{
				// Both sides are lower-cased for matching, and null names count as empty text, so
				// they never match a non-blank search.
				var lowered = search.ToLower();
				_employeeNames = _baseEmployees
					.Select(x => x.FullName)
					.Where(x => (x ?? "").ToLower().Contains(lowered))
					.IndexedByRow();
			}
			
			NotifyDataSetChanged();
		}
	}
}
