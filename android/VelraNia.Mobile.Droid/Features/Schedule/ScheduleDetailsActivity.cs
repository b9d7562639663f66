/*
 * Shows one schedule event, hosting either a details fragment or a clock-in fragment in its root
 * container, plus a floating clock-in button. Callers build the intent with CreateForDetails or
 * CreateForClockIn, which pass the event as JSON plus flags. OnCreate reads these back, sets the
 * toolbar title from the event's dates, and commits the default fragment onto the back stack.
 * ClockIn makes sure the job is present and the employee may use it, picks a task if needed, and
 * swaps in the clock-in fragment. Back and up both go through NavigateBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Extensions;
using VelraNia.Mobile.UI.Models;
using Google.Android.Material.FloatingActionButton;
using Newtonsoft.Json;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Core.App;
using Android.Views;
using VelraNia.Mobile.Core;
using Android.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Native;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
	[Activity(
		Label = nameof(ScheduleDetailsActivity), 
		Theme = "@style/VelraNiaTheme",
		ParentActivity = typeof(MainActivity))]
	public class ScheduleDetailsActivity 
		: AppCompatActivity
		, View.IOnClickListener
	{
		private const string DetailsFragmentTag = "Details";
		private const string ClockInFragmentTag = "ClockIn";
		/// <summary>
		/// Key of a bundle that OnCreate hands unchanged to the clock-in fragment as its Arguments.
		/// </summary>
		private const string FragmentArgumentsKey = "FragmentArguments";

		public const string ScheduleEventKey = "ScheduleEvent";
		public const string ShowToolbarMenuItemsKey = "ShowToolbarMenuItems";
		public const string EmployeeIdKey = "EmployeeId";
		public const string DefaultFragmentTagKey = "DefaultFragment";
		public const string IsOptionalTaskKey = "Optional_Task";
		public const string SelectedTaskKey = "Selected_Task";

		private ScheduleEventUIModel _schedule;
		private bool _showToolbarMenu;
		private int _employeeId;
		private bool _isOptionalTask;
		/// <summary>
		/// Preloaded in OnCreate only for optional tasks; otherwise ClockIn fills it from the task
		/// picker.
		/// </summary>
		private TaskCode _task;

		private Toolbar _toolbar;
		private FloatingActionButton _clockIn;
		
		[Inject] public ITaskService TaskService { get; set; }
		[Inject] public IJobService JobService { get; set; }
		[Inject] public INetworkMonitor NetworkMonitor { get; set; }
		[Inject] public ReportingService Reporting { get; set; }
		
		/// <summary>
		/// The employee id comes from the schedule itself. The task travels as JSON under
		/// "SelectedTask" in the fragment bundle. IsOptionalTaskKey is not put on the intent, so
		/// OnCreate reads false and does not preload _task.
		/// </summary>
		public static Intent CreateForClockIn(Context packageContext, ScheduleEventUIModel schedule, 
		                                      TaskCode selectedTask, bool showToolbarMenuItems, bool isOptionalTask = false)
		{
			if (schedule == null) throw new ArgumentNullException(nameof(schedule));
			var intent = new Intent(packageContext, typeof(ScheduleDetailsActivity));
			var serialized = JsonConvert.SerializeObject(schedule);
			intent.PutExtra(ScheduleEventKey, serialized);
			intent.PutExtra(ShowToolbarMenuItemsKey, showToolbarMenuItems);
			intent.PutExtra(EmployeeIdKey, schedule.EmployeeId);
			intent.PutExtra(DefaultFragmentTagKey, ClockInFragmentTag);

			// add a set of arguments to pass to the clock in fragment
			var fragmentArways = new Bundle();
			fragmentArways.PutString("SelectedTask", JsonConvert.SerializeObject(selectedTask));
			fragmentArways.PutBoolean("OptionalTask", isOptionalTask);
			intent.PutExtra(FragmentArgumentsKey, fragmentArways);
			return intent;
		}

		/// <summary>
		/// Here the employee id is given separately, and the optional flag is put on the intent so
		/// OnCreate can preload the schedule's task.
		/// </summary>
		public static Intent CreateForDetails(Context packageContext, ScheduleEventUIModel schedule, int employeeId, 
		                                      bool showToolbarMenuItems, bool isOptionalTask = false)
		{
			if (schedule == null) throw new ArgumentNullException(nameof(schedule));
			var intent = new Intent(packageContext, typeof(ScheduleDetailsActivity));
			var serialized = JsonConvert.SerializeObject(schedule);
			intent.PutExtra(ScheduleEventKey, serialized);
			intent.PutExtra(ShowToolbarMenuItemsKey, showToolbarMenuItems);
			intent.PutExtra(EmployeeIdKey, employeeId);
			intent.PutExtra(DefaultFragmentTagKey, DetailsFragmentTag);
			intent.PutExtra(IsOptionalTaskKey, isOptionalTask);
			return intent;
		}

		/// <summary>
		/// Takes a JSON array under "UpdatedScheduleEvents" for any request or result code and
		/// redraws with its first event. A missing intent, blank text or empty list leaves the
		/// current schedule as is.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (data == null) return;
			var updatedString = data.GetStringExtra("UpdatedScheduleEvents");
			if (string.IsNullOrWhiteSpace(updatedString)) return;

			var parsed = JsonConvert.DeserializeObject<IEnumerable<ScheduleEventUIModel>>(updatedString);
			if (parsed.IsNullOrEmpty()) return;
			
			// Let's update the schedule model, and cause the activity to redraw
			_schedule = parsed.First();
			SetScheduleData();
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			// Must run before the TaskService call below.
			ServiceInjector.InjectProperties(this);

			var serialized = Intent.GetStringExtra(ScheduleEventKey);
			// Without the serialized event there is nothing to show. The return stops the rest of
			// OnCreate from using a null schedule.
			if (serialized == null)
			{
				Toast.MakeText(this, "Could not find schedule.", ToastLength.Short).Show();
				Finish();
				return;
			}

			_schedule = JsonConvert.DeserializeObject<ScheduleEventUIModel>(serialized);

			_showToolbarMenu = Intent.GetBooleanExtra(ShowToolbarMenuItemsKey, false);
			// A missing id reads as 0.
			_employeeId = Intent.GetIntExtra(EmployeeIdKey, 0);
			_isOptionalTask = Intent.GetBooleanExtra(IsOptionalTaskKey, false);
			if(_isOptionalTask)
				_task = TaskService.GetTaskById(_schedule.TaskId.GetValueOrDefault());

			SetContentView(Resource.Layout.activity_schedule_details);

			_toolbar = FindViewById<Toolbar>(Resource.Id.actionbar);
			SetSupportActionBar(_toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);

			// Needs _toolbar, so it must come after the toolbar lookup above.
			SetScheduleData();
			
			// A missing tag falls back to the details fragment; any value other than the details
			// tag gives the clock-in fragment.
			var defaultTag = Intent.GetStringExtra(DefaultFragmentTagKey) ?? DetailsFragmentTag;
			AndroidX.Fragment.App.Fragment fragment = defaultTag == DetailsFragmentTag ?
				(AndroidX.Fragment.App.Fragment)new ScheduleDetailsFragment() : new ScheduleDetailsClockInFragment
				{
					Arguments = Intent.GetBundleExtra(FragmentArgumentsKey)
				};
			
			// This first entry, named "root", makes BackStackEntryCount 1 on the first screen.
			// NavigateBack uses that count to decide when to finish.
			SupportFragmentManager
				.BeginTransaction()
					.SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
					.Replace(Resource.Id.root, fragment, defaultTag)
					.AddToBackStack("root")
				.Commit();
			
			// OnAttachFragment does nothing with the button while this field is still null.
			_clockIn = FindViewById<FloatingActionButton>(Resource.Id.clockIn);
			_clockIn.SetOnClickListener(this);
		}

		private void SetScheduleData()
		{
			var starts = new VelraNia.Locale.DateTimeLocale.CSDateTimeLocale(_schedule.Start.DateTime, Core.App.User.DateTimeFormat);
			var start = starts.FormattedAs("ddd MMM, d", "ddd d MMM", "ddd MMM, d");
			// An event crossing midnight gets a "start - end" title. A same-day event shows only
			// the start date.
			if (_schedule.Start.DateTime.Date != _schedule.End.DateTime.Date)
			{
				var ends = new VelraNia.Locale.DateTimeLocale.CSDateTimeLocale(_schedule.End.DateTime, Core.App.User.DateTimeFormat);
				var end = ends.FormattedAs("ddd MMM, d", "ddd d MMM", "ddd MMM, d");
				_toolbar.Title = $"{start} - {end}";
			}
			else
			{
				_toolbar.Title = start;
			}
			_toolbar.Subtitle = _schedule.When;
			// Removing before adding keeps a single handler when this runs again from
			// OnActivityResult.
			_toolbar.NavigationClick -= OnToolbarNavigationClick;
			_toolbar.NavigationClick += OnToolbarNavigationClick;
		}

		private void OnToolbarNavigationClick(object s, Toolbar.NavigationClickEventArgs e) => NavigateBack();

		public override void OnAttachFragment(AndroidX.Fragment.App.Fragment fragment)
		{
			base.OnAttachFragment(fragment);
			
			if (_clockIn == null) return;
			// For the details fragment, the button is shown only when the signed-in user is the
			// schedule's employee and the button is hidden; otherwise a visible button is hidden.
			// The clock-in fragment always hides it.
			switch (fragment.Tag)
			{
				case DetailsFragmentTag:
				{
					if (Core.App.User.EmployeeId == _employeeId && !_clockIn.IsShown)
					{
						_clockIn.Show();
					}
					else if (_clockIn.IsShown)
					{
						_clockIn.Hide();
					}
					break;
				}
				
				case ClockInFragmentTag:
				{
					_clockIn.Hide();
					break;
				}
			}
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();
			Core.App.Reporting.LowMemory(nameof(ScheduleDetailsActivity));
		}

		/// <summary>
		/// Up and back both route through NavigateBack, so they behave the same.
		/// </summary>
		public override bool OnNavigateUp()
		{
			NavigateBack();
			return true;
		}

		public override void OnBackPressed()
		{
			NavigateBack();
		}

		void View.IOnClickListener.OnClick(View v)
		{
			switch (v.Id)
			{
				case Resource.Id.clockIn:
					ClockIn();
					break;
			}
		}
		
		#region Private Methods
		
		/// <summary>
		/// async void from a click, so failures past the job fetch are not caught here.
		/// </summary>
		private async void ClockIn()
		{
			// Make sure we have the job, and if not - request it
			if (JobService.ShouldRequestJobIfNotExists(_schedule.JobId, out var task))
			{
				var progress = Dialogs.IndeterminateProgress(this, "Retrieving job info, please wait.");
				progress.Show();

				// Await the getting of the job
				try
				{
					await task;
					progress.Dismiss();
				}
				catch (Exception ex)
				{
					Reporting.HandledException(ex);
					progress.Dismiss();
					Dialogs.ErrorAlert(this, "Sorry, but we couldn't get the job information to clock you in at this time. Please try again later.").Show();
				}
			}
			
			// Make sure the employee has access to the job
			if (await Core.App.JobService.EmployeeHasAccess(_employeeId, _schedule.JobId) == false)
			{
				Dialogs.SimpleAlert(this, "Job Access Required",
				                    "Sorry, this job doesn't exist on this device, or you don't have access to clock in to this job. Please contact your administrator.",
				                    "Ok").Show();
				return;
			}

			// The picker runs unless an optional task was preloaded. A null result, such as no
			// task picked, ends the clock-in at the next check.
			if (!_isOptionalTask || _task == null)
			{
				// The default expectancy is to use a specific task for the job (barcodes, leave as many options as possible.
				var picker = new Droid.Common.TaskPicker(this);
				_task = await picker.PickTaskRestrictedToJobAndEmployee(_schedule.JobId, _employeeId);
			}

			if (_task == null) return;

			// Create a clock in fragment
			var args = new Bundle();
			
			args.PutString("SelectedTask", JsonConvert.SerializeObject(_task));
			args.PutBoolean("OptionalTask", _isOptionalTask);
			var fragment = new ScheduleDetailsClockInFragment
			{
				Arguments = args
			};

			// Show the fragment to the user
			SupportFragmentManager
				.BeginTransaction()
				.SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
				.Replace(Resource.Id.root, fragment, ClockInFragmentTag)
				.AddToBackStack(null)
				.CommitAllowingStateLoss();
		}

		private void NavigateBack()
		{
			// A count of 1 means only the "root" entry from OnCreate is left. Popping it would
			// empty the container, so the activity finishes instead.
			if (SupportFragmentManager.BackStackEntryCount == 1)
			{
				Finish();
			}
			else
			{
				SupportFragmentManager.PopBackStackImmediate();
			}
		}
		
		#endregion
	}
}
