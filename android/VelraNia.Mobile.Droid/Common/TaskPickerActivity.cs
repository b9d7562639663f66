namespace VelraNia.Mobile.Droid.Common
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using AndroidX.Activity;
    using AndroidX.AppCompat.App;
    using VelraNia.Mobile.Domain;
    using VelraNia.Mobile.Interfaces;
    using VelraNia.Mobile.Services;
    using VelraNia.Mobile.Services.Jobs;
    using VelraNia.Mobile.Services.Tasks;
    using VelraNia.Mobile.UI;
    using VelraNia.Mobile.UI.Pickers;
    using VelraNia.Mobile.UI.TimeTracking.Models;
    using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
    using VelraNia.Mobile.Droid.Helpers;

    /// <summary>
    /// Task picker, restricted to a JOB and optionally to EMPLOYEES; answers with the picked task id.
    /// </summary>
    [Activity(Label = "TaskPickerActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Theme = "@style/VelraNiaTheme")]
    public class TaskPickerActivity : AppCompatActivity
    {
        public const string JobIdKey = "JobId";
        public const string EmployeeIdKey = "EmployeeId";
        public const string EmployeeIdListKey = "EmployeeIdList";
        public const string EmployeeJobInclusionKey = "EmployeeJobInclusion";
        public const string TaskIdKey = "TaskId";

        /// <summary>
        /// DefaultId means "none". No employee skips the employee path, and no job as well lists
        /// every task.
        /// </summary>
        public const int DefaultId = -1;

        /// <summary>
        /// These are static, so handlers are not tied to one activity instance and stay attached
        /// until removed. They fire alongside the activity result.
        /// </summary>
        public static event EventHandler<TaskPickedEventArgs> TaskPicked;
        public static event EventHandler TaskPickCanceled;

        [Inject]
        private ITaskService _taskService { get; set; }

        [Inject]
        private IJobService _jobService { get; set; }

        [Inject]
        private IViewFactory _viewFactory { get; set; }

        [Inject]
        private ISynchronizer _synchronizer { get; set; }

        public static Intent CreateIntentForTasksByJobAndEmployees(Context ctx, int jobId, int currentEmployeeId, int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.Intersection)
        {
            var intent = new Intent(ctx, typeof(TaskPickerActivity));
            intent.PutExtra(JobIdKey, jobId);
            intent.PutExtra(EmployeeIdKey, currentEmployeeId);
            intent.PutExtra(EmployeeIdListKey, employeeIdList);
            // The inclusion travels as its name. OnCreate parses it back and falls back to
            // Intersection when it is missing or unknown.
            intent.PutExtra(EmployeeJobInclusionKey, employeeJobInclusion.ToString());
            return intent;
        }

        public static Intent CreateIntentForTasksByJobAndEmployee(Context ctx, int jobId, int employeeId)
        {
            // The single employee is both the current employee and the only entry in the list.
            return CreateIntentForTasksByJobAndEmployees(ctx, jobId, employeeId, new[] { employeeId });
        }

        public static Intent CreateIntentForTasksByJob(Context ctx, int jobId)
        {
            // A null list is read back as null by GetIntArrayExtra.
            return CreateIntentForTasksByJobAndEmployees(ctx, jobId, DefaultId, null);
        }

        public static Intent CreateIntentForAllTasks(Context ctx)
        {
            // With both job and employee at DefaultId, the picker lists all tasks.
            return CreateIntentForTasksByJob(ctx, DefaultId);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ServiceInjector.InjectProperties(this);

            SetContentView(Resource.Layout.activity_task_picker);

            var jobId = Intent.GetIntExtra(JobIdKey, DefaultId);
            var currentEmployeeId = Intent.GetIntExtra(EmployeeIdKey, DefaultId);
            var employeeIdList = Intent.GetIntArrayExtra(EmployeeIdListKey);
            // A missing or unparsable extra falls back to Intersection.
            var employeeJobInclusion = Enum.TryParse<EmployeeJobInclusion>(Intent.GetStringExtra(EmployeeJobInclusionKey), out var inclusion) ? inclusion : EmployeeJobInclusion.Intersection;

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = LocalizedStrings.SelectATask;

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            // The close icon fits the navigation action, which cancels the pick instead of going
            // up.
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_close);

            toolbar.NavigationClick += (s, e) => Cancel();

            var taskPickerParams = new TaskPickerParams(
                    getTasks: async () =>
                    {
                        // Recent tasks come first in the RecentlyUsed section and are not
                        // filtered. Only the All section drops inactive and deleted tasks, so a
                        // task can appear in both.
                        var (allTasks, recentTasks) = await GetSortedTasks(jobId, currentEmployeeId, employeeIdList, employeeJobInclusion);
                        return recentTasks.EmptyIfNull()
                            .Select(t => new TaskPickerItem(t, PickerSectionType.RecentlyUsed))
                            .Concat(allTasks.EmptyIfNull()
                                .Where(t => t.IsActive && !t.DateDeleted.HasValue)
                                .Select(t => new TaskPickerItem(t, PickerSectionType.All)));
                    },
                    taskSelected: taskItem =>
                    {
                        var returnData = new Intent();
                        // The result is set before Finish, so the caller receives the task id, and
                        // the static event gets the whole task.
                        returnData.PutExtra(TaskIdKey, taskItem.Task.TaskId);

                        this.SetResult(Result.Ok, returnData);
                        TaskPicked?.Invoke(this, new TaskPickedEventArgs(taskItem.Task));
                        this.Finish();
                    },
                    searchTextChanged: null,
                    dataRefreshed: async () => await _synchronizer.SyncTasks()
                );

            var taskPicker = _viewFactory.GetPickerView<ITaskPickerView, TaskPickerItem>(taskPickerParams) as AndroidX.Fragment.App.Fragment;

            this.SupportFragmentManager
                    .BeginTransaction()
                    .SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
                    .Replace(Resource.Id.task_picker_fragment, taskPicker, "task_picker")
                    .AddToBackStack("task_picker")
                    .Commit();

            // Back press cancels through the same path as the close button, sending Canceled and
            // TaskPickCanceled.
            OnBackPressedDispatcher.AddCallback(this, new OnBackPressedCallBackAction(Cancel));
        }

        private Task<(System.Collections.Generic.IEnumerable<TaskCode> SortedTasks, System.Collections.Generic.IEnumerable<TaskCode> RecentTasks)> GetSortedTasks(int jobId, int currentEmployeeId, int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion)
        {
            // An employee id takes precedence. Otherwise DefaultId as the job gives all tasks
            // sorted synchronously and wrapped in a completed task, and any other job id gives the
            // tasks available for that job.
            if (currentEmployeeId != DefaultId)
            {
                return _taskService.GetSortedTasksForEmployeeAndJob(currentEmployeeId, _jobService.GetJob(jobId), employeeIdList, employeeJobInclusion);
            }

            return jobId == DefaultId
                ? Task.FromResult(_taskService.ApplySortingToTasks(_taskService.GetTasks()))
                : _taskService.GetSortedTasksAvailableForJob(jobId);
        }

        /// <summary>
        /// Canceling always sets Canceled and raises TaskPickCanceled before closing.
        /// </summary>
        private void Cancel()
        {
            this.SetResult(Result.Canceled);
            TaskPickCanceled?.Invoke(this, EventArgs.Empty);
            this.Finish();
        }
    }
}
