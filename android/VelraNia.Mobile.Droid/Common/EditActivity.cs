/*
 * Hosts one edit screen for timesheet or schedule entries, chosen by an integer type code in the
 * launching intent. Callers build that intent with the static Get...Intent helpers, which all go
 * through GetIntent to store the type, an employee id array, a job id and an optional JSON
 * payload. OnCreate reads those extras back, builds the matching EditFragment and places it in the
 * container. The fragment's HasChanges value decides, for the close button, the back callback and
 * up navigation, whether to leave at once or ask first.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Lifecycle;
using VelraNia.Mobile.Droid.Features.Schedule;
using VelraNia.Mobile.Droid.Features.TimeSheets;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Common
{
	[Activity(
		Theme = "@style/VelraNiaTheme",
		ScreenOrientation = ScreenOrientation.Portrait,
		LaunchMode = LaunchMode.SingleTop,
		Label = "EditActivity")]
	public class EditActivity : AppCompatActivity
	{
		/// <summary>
		/// Intent extra keys; each PutExtra in the builders pairs with a Get...Extra in OnCreate,
		/// so renaming only one side loses the value.
		/// </summary>
		private const string EditTypeKey = "EditType";
		private const string InputData = "InputData";
		private const string SelectedEmployeesKey = "SelectedEmployees";
		private const string TimesheetAccessControl = "timesheetAccessControl";
		private const string SelectedJobIdKey = "JobId";
		public const string HasChangesKey = "HasChanges";

		private EditFragment _editFragment;

		/// <summary>
		/// Stored in the intent as its int value, so the order of members is what ties the builders
		/// to the switch in OnCreate.
		/// </summary>
		public enum EditActivityType
		{
			TimeSheetsEdit,
			TimeSheetsAdd,
			ScheduleEdit,
			ScheduleAdd
		}

		public static Intent GetTimeSheetEditIntent(Context packageContext, ClockEventModel clockEvent,
			int? selectedEmployee, TimesheetsAccessControl timesheetAccessControl)
		{
			// A missing employee becomes an empty array rather than null: null gives [] and 42
			// gives [42]. The access control enum travels as an int and is cast back in OnCreate.
			var intent = GetIntent(packageContext, EditActivityType.TimeSheetsEdit, clockEvent,
				!selectedEmployee.HasValue ? new int[0] : new[] {selectedEmployee.Value});
			intent.PutExtra(TimesheetAccessControl, (int) timesheetAccessControl);
			return intent;
		}

		public static Intent GetTimeSheetAddIntent(Context packageContext, int? selectedEmployee)
		{
			var intent = GetIntent(packageContext, EditActivityType.TimeSheetsAdd, null,
				!selectedEmployee.HasValue ? new int[0] : new[] {selectedEmployee.Value});
			return intent;
		}

		public static Intent GetScheduleAddIntent(Context packageContext, int? selectedEmployee = null, int pageJobId = 0)
		{
			var intent = GetIntent(packageContext, EditActivityType.ScheduleAdd, null,
				!selectedEmployee.HasValue ? new int[0] : new[] {selectedEmployee.Value}, pageJobId);
			return intent;
		}

		public static Intent GetScheduleEditIntent(Context packageContext, ScheduleEditModel schedule)
		{
			// The schedule model is both the JSON payload and the source of the employee id extra.
			var intent = GetIntent(packageContext, EditActivityType.ScheduleEdit, schedule, schedule.SelectedEmployeeIds);
			return intent;
		}

		public static Intent GetIntent(Context packageContext, EditActivityType forType, object inputData,
			int[] selectedEmployees, int selectedJobId = 0)
		{
			var intent = new Intent(packageContext, typeof(EditActivity));
			intent.PutExtra(EditTypeKey, (int) forType);
			intent.PutExtra(SelectedEmployeesKey, selectedEmployees);
			intent.PutExtra(SelectedJobIdKey, selectedJobId);

			// The payload is serialized with Json.NET and left out when null, so the add types
			// carry no InputData extra.
			if (inputData != null) intent.PutExtra(InputData, JsonConvert.SerializeObject(inputData));

			return intent;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// -1 is the default when the extra is absent; it matches no member, so the switch
			// below sets no fragment.
			var editType = (EditActivityType) Intent.GetIntExtra(EditTypeKey, -1);
			var strInputData = Intent.GetStringExtra(InputData);
			var selectedEmployees = Intent.GetIntArrayExtra(SelectedEmployeesKey);
			var selectedJobId = Intent.GetIntExtra(SelectedJobIdKey, 0);

			SetContentView(Resource.Layout.activity_edit);
			var toolbar = FindViewById<Toolbar>(Resource.Id.masterclock_common_toolbar);

			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);

			SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_close);

			// Close button: with nothing changed it leaves at once with a Canceled result,
			// otherwise it asks through ConfirmLeave.
			toolbar.NavigationClick += (s, e) =>
			{
				if (_editFragment.HasChanges)
				{
					ConfirmLeave();
				}
				else
				{
					SetResult(Result.Canceled);
					Finish();
				}
			};

			// Only the edit types deserialize the payload; the add types start from the employee
			// ids, and ScheduleAdd also from the job id.
			switch (editType)
			{
				case EditActivityType.TimeSheetsEdit:
					var timesheetAccessControl =
						(TimesheetsAccessControl) Intent.GetIntExtra(TimesheetAccessControl, 0);
					ClockEventModel model = JsonConvert.DeserializeObject<ClockEventModel>(strInputData);
					_editFragment = TimeSheetsEditFragment.CreateForEdit(model,
						selectedEmployees, timesheetAccessControl);
					toolbar.Title = LocalizedStrings.EditTime;
					break;

				case EditActivityType.TimeSheetsAdd:
					_editFragment = TimeSheetsEditFragment.CreateForNew(selectedEmployees);
					toolbar.Title = LocalizedStrings.AddTime;
					break;

				case EditActivityType.ScheduleEdit:
					ScheduleEditModel scheduleEditModel =
						JsonConvert.DeserializeObject<ScheduleEditModel>(strInputData);

					_editFragment = ScheduleEditFragment.CreateFragmentForEdit(scheduleEditModel);
					toolbar.Title = LocalizedStrings.EditSchedule;
					break;

				case EditActivityType.ScheduleAdd:
					_editFragment = ScheduleEditFragment.CreateFragmentForAdd(selectedEmployees, selectedJobId);
					toolbar.Title = LocalizedStrings.AddSchedule;
					break;
			}

			// Without a recognised type there is no fragment to show, and the back callback below
			// is never registered.
			if (_editFragment == null) return;

			// After recreation the fragment manager has already restored the old fragment into the
			// container. Reusing it keeps its edits visible to HasChanges, and the freshly built
			// fragment is dropped rather than replacing it.
			var restoredFragment = savedInstanceState != null
				? SupportFragmentManager.FindFragmentById(Resource.Id.masterclock_edit_fragment_container) as EditFragment
				: null;

			if (restoredFragment != null)
				_editFragment = restoredFragment;
			else
			SupportFragmentManager
				.BeginTransaction()
				.Replace(Resource.Id.masterclock_edit_fragment_container
					, _editFragment)
				.SetCustomAnimations(
					Android.Resource.Animation.FadeIn,
					Android.Resource.Animation.FadeOut)
				.Commit();

			// Back presses go through the same check as the close button.
			OnBackPressedDispatcher.AddCallback(this, new OnBackPressedCallBackAction(() =>
			{
				if (_editFragment.HasChanges)
				{
					ConfirmLeave();
				}
				else
				{
					SetResult(Result.Canceled);
					Finish();
				}
			}));
		}

		/// <summary>
		/// Up navigation finishes without setting a result when nothing changed; returning true
		/// marks the event as handled.
		/// </summary>
		public override bool OnSupportNavigateUp()
		{
			if (_editFragment.HasChanges)
			{
				ConfirmLeave();
			}
			else
			{
				Finish();
			}

			return true;
		}

		private void ConfirmLeave()
		{
			// Discard finishes the activity; Stay only dismisses the dialog and leaves the form
			// open.
			Dialogs.DestructiveConfirm(this, LocalizedStrings.DiscardUnsavedChanges,
				LocalizedStrings.WouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges,
				LocalizedStrings.DiscardChangesAndLeave,
				() => Finish(), LocalizedStrings.Stay)
				.Show();
		}
	}
}
