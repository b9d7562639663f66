/*
 * Shows a list of jobs, lets the user pick one and hands the choice back to the caller. Callers
 * build the launch intent with CreateIntent, which stores an employee id, an employee id list and
 * an inclusion mode as extras. OnCreate reads those extras back, loads jobs through the job
 * service and shows them in a picker fragment. Picking a job sets an Ok result carrying the job
 * id, raises JobPicked and finishes. The close button and back press set Canceled, raise
 * JobPickCanceled and finish.
 */
namespace VelraNia.Mobile.Droid.Features.JobPicker
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using System.Linq;
    using VelraNia.Mobile.Services.Jobs;
    using VelraNia.Mobile.UI;
    using VelraNia.Mobile.UI.Pickers;
    using VelraNia.Mobile.UI.TimeTracking.JobPicker;
    using VelraNia.Mobile.UI.TimeTracking.Models;
    using VelraNia.Mobile.Interfaces;
    using VelraNia.Mobile.Services;
    using AndroidX.AppCompat.App;
    using VelraNia.Mobile.Droid.Helpers;
    using VelraNia.Mobile.Droid.Common;
    using AndroidX.Activity;

    /// <summary>
    /// Job picker, based specifically on EMPLOYEE and JOB.
    /// </summary>
    [Activity(Label = "JobPickerActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Theme = "@style/VelraNiaTheme")]
    public class JobPickerActivity : AppCompatActivity
    {
        /// <summary>
        /// These keys are shared by CreateIntent, OnCreate and the returned result intent, so
        /// renaming one on only one side loses its value.
        /// </summary>
        public const string EmployeeIdKey = "EmployeeId";
        public const string EmployeeIdListKey = "EmployeeIdList";
        public const string EmployeeJobInclusionKey = "EmployeeJobInclusion";
        public const string JobIdKey = "JobId";

        /// <summary>
        /// Used both as the CreateIntent default and as the fallback when the employee extra is
        /// missing.
        /// </summary>
        public const int DefaultEmployeeId = -1;

        /// <summary>
        /// These events are static, so handlers stay attached across activity instances until
        /// removed, and they fire alongside the activity result.
        /// </summary>
        public static event EventHandler<JobPickedEventArgs> JobPicked;
        public static event EventHandler JobPickCanceled;

        [Inject]
        private IJobService _jobService { get; set; }

        [Inject]
        private IViewFactory _viewFactory { get; set; }

        [Inject]
        private ISynchronizer _synchronizer { get; set; }

        /// <summary>
        /// The inclusion mode is stored as its name string, and OnCreate turns it back into the
        /// enum with Enum.Parse.
        /// </summary>
        public static Intent CreateIntent(Context ctx, int currentEmployeeId, int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.Active)
        {
            var intent = new Intent(ctx, typeof(JobPickerActivity));
            intent.PutExtra(EmployeeIdKey, currentEmployeeId);
            intent.PutExtra(EmployeeIdListKey, employeeIdList);
            intent.PutExtra(EmployeeJobInclusionKey, employeeJobInclusion.ToString());
            return intent;
        }

        public static Intent CreateIntent(Context ctx, int currentEmployeeId)
        {
            // Passes an empty array rather than null, so OnCreate reads an empty list, and uses
            // Active inclusion.
            return CreateIntent(ctx, currentEmployeeId, new int[] { }, EmployeeJobInclusion.Active);
        }

        public static Intent CreateIntent(Context ctx)
        {
            // Uses -1 as the employee id, with the same empty list and Active inclusion as the
            // overload above.
            return CreateIntent(ctx, DefaultEmployeeId);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Fills the Inject properties that the picker callbacks below call into.
            ServiceInjector.InjectProperties(this);

            SetContentView(Resource.Layout.activity_job_picker);

            var currentEmployeeId = Intent.GetIntExtra(EmployeeIdKey, DefaultEmployeeId);
            var employeeIdList = Intent.GetIntArrayExtra(EmployeeIdListKey);
            // The inclusion extra must be present, as each CreateIntent overload writes it; a null
            // string makes Enum.Parse throw.
            var employeeJobInclusion = (EmployeeJobInclusion)Enum.Parse(typeof(EmployeeJobInclusion), Intent.GetStringExtra(EmployeeJobInclusionKey));

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            toolbar.Title = LocalizedStrings.SelectAJob;

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_close);

            // This close path takes the same cancel steps as the back-press callback: set
            // Canceled, raise the event, then finish.
            toolbar.NavigationClick += (s, e) =>
            {
                this.SetResult(Result.Canceled);
                JobPickCanceled?.Invoke(this, EventArgs.Empty);
                this.Finish();
            };
        
            var jobPickerParams = new JobPickerParams(
                    getItemsAsync: async () =>
                    {
                        // Only the first tuple element, the sorted job list, is used, and each job
                        // becomes a single-section job item.
                        var allJobs = (await _jobService.GetSortedJobsForEmployees(currentEmployeeId, employeeIdList, employeeJobInclusion)).Item1;
                        return allJobs.Select(j => new JobPickerItem(j, PickerSectionType.Single, PickerType.Job));
                    },
                    selected: jobItem =>
                    {
                        // The result intent carries only the job id, while JobPicked handlers
                        // receive the whole job.
                        var returnData = new Intent();
                        returnData.PutExtra(JobIdKey, jobItem.Job.JobId);

                        this.SetResult(Result.Ok, returnData);
                        JobPicked?.Invoke(this, new JobPickedEventArgs(jobItem.Job));
                        this.Finish();
                    },
                    unSelect: null,
                    refreshItemsAsync: async () => await _synchronizer.SyncJobs(),
                    previousPickerSelectionVisibility: true,
                    previousPickerSelectionText: string.Empty,
                    pickerType: PickerType.Job
                );

            var jobPicker = _viewFactory.GetPickerView<IJobPickerView, JobPickerItem>(jobPickerParams) as JobPickerFragment;

            // Puts the picker into the layout's container under the "job_picker" tag and adds it
            // to the back stack under that name.
            this.SupportFragmentManager
                    .BeginTransaction()
                    .SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
                    .Replace(Resource.Id.job_picker_fragment, jobPicker, "job_picker")
                    .AddToBackStack("job_picker")
                    .Commit();

            // A back press cancels and finishes the whole activity, the same way the close button
            // does.
            OnBackPressedDispatcher.AddCallback(this, new OnBackPressedCallBackAction(() => 
            {
                this.SetResult(Result.Canceled);
                JobPickCanceled?.Invoke(this, EventArgs.Empty);
                this.Finish();
            }));
        }
    }

    /// <summary>
    /// Wraps a task picker adapter item, which is set once in the constructor.
    /// </summary>
    public class JobTaskPickedEventArgs
    {
        public JobTaskPickerAdapter.Item Item { get; }

        public JobTaskPickedEventArgs(JobTaskPickerAdapter.Item item)
        {
            this.Item = item;
        }
    }
}
