/*
 * Turns a single-employee pick in the multi-picker activity into an awaitable task. It launches
 * the activity with multi-selection and groups turned off and subscribes to the activity's static
 * selection and cancel events. Whichever event fires first detaches both handlers and completes
 * the task, with the first chosen id or with -1 when the pick was cancelled or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Models;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Common
{
	public class EmployeePickedMultiEventArgs
	{
		public IEnumerable<int> EmployeeIds { get; }

		public EmployeePickedMultiEventArgs(IEnumerable<int> employeeIds)
		{
			EmployeeIds = employeeIds;
		}
	}

	public class EmployeePickerMulti
	{
		private Context _ctx { get; }
		private MustUseEmployee _mustIncludeUser { get; }

		public EmployeePickerMulti(Context context, MustUseEmployee mustIncludeUser)
		{
			_ctx = context;
			_mustIncludeUser = mustIncludeUser;
		}

		public Task<int> SelectEmployeeFromEmployees()
		{
			var completionResult = new TaskCompletionSource<int>();

			var intent = new Intent(_ctx, typeof(EmployeePickerMultiActivity));
			intent.PutExtra("IncludeMultiSelection", false);
			intent.PutExtra("IncludeGroups", false);
			// The enum travels as its name string.
			intent.PutExtra("MustIncludeUser", _mustIncludeUser.ToString());

			void CompletionHandler(object s, EmployeePickedMultiEventArgs e)
			{
				// Both handlers are detached before the result is set, so the task is completed
				// once and later picker sessions do not reach this call.
				EmployeePickerMultiActivity.EmployeesSelected -= CompletionHandler;
				EmployeePickerMultiActivity.EmployeeSelectionCancelled -= CanceledHandler;

				if (e.EmployeeIds != null && e.EmployeeIds.Any())
				{
					completionResult.SetResult(e.EmployeeIds.First());
				}
				else
				{
					completionResult.SetResult(-1);
				}
			}

			void CanceledHandler(object s, EventArgs e)
			{
				EmployeePickerMultiActivity.EmployeesSelected -= CompletionHandler;
				EmployeePickerMultiActivity.EmployeeSelectionCancelled -= CanceledHandler;
				completionResult.SetResult(-1);
			}

			EmployeePickerMultiActivity.EmployeesSelected += CompletionHandler;
			EmployeePickerMultiActivity.EmployeeSelectionCancelled += CanceledHandler;

			_ctx.StartActivity(intent);

			return completionResult.Task;
		}
	}
}
