/*
 * Shows a searchable, pull-to-refresh list of one employee's jobs, lets the user pick one, and,
 * with permission, lets them add a new job. OnAttach takes the hosting context as the selection
 * listener, OnCreate injects JobService, and OnCreateView inflates the layout and starts
 * SetupAsync. SetupAsync loads the available and recent jobs and builds the adapter that search,
 * refresh and add all use later. Query text from the action-bar SearchView goes to the adapter's
 * filter. A swipe syncs jobs and groups, then reloads both lists. The add dialog posts a new job
 * to the web API, saves it locally and appends it to the adapter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.WebApi;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using Java.Lang;
using Math = System.Math;

namespace VelraNia.Mobile.Droid.Common
{
    [Deprecated]
    public class JobPickerFragment : Fragment, SearchView.IOnQueryTextListener, SwipeRefreshLayout.IOnRefreshListener
    {
        /// <summary>
        /// Created again each time the add dialog opens in CreateAlert.
        /// </summary>
        private IJobApi _jobApi;
        public const string EmployeeIdKey = "EmployeeId";
        public const string JobIdKey = "JobId";
        
        private RecyclerView _jobs;
        private JobTaskPickerAdapter _jobTaskPickerAdapter;
        private FloatingActionButton fab;
        private SwipeRefreshLayout _swipeRefreshLayout;

        [Inject]
        private IJobService JobService { get; set; }
        /// <summary>
        /// Holds the available half of the last load; SetupAsync and RefreshItems both replace it.
        /// </summary>
        private IEnumerable<Job> availableJobs;
        /// <summary>
        /// Set to the converted result of the most recent add request, including null when
        /// conversion yields nothing.
        /// </summary>
        public Job JobAdded { get; set; }
        /// <summary>
        /// Stays -1 unless the employee constructor sets it; passed unchanged to
        /// GetSortedJobsForEmployee.
        /// </summary>
        private int _employeeId = -1;
        /// <summary>
        /// Assigned from the host in OnAttach and handed to the adapter in SetupAsync, so OnAttach
        /// must run first.
        /// </summary>
        private IOnJobSelectedListener JobPickerListener;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            try
            {
                // The hosting context is expected to implement IOnJobSelectedListener; the catch
                // rethrows with a message naming that interface.
                JobPickerListener = (IOnJobSelectedListener)context;
            }
            catch (ClassCastException)
            {
                throw new ClassCastException("Must implement IOnJobSelectedListener");
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Fills the [Inject] JobService property; this must happen before OnCreateView starts
            // SetupAsync, which calls JobService.
            ServiceInjector.InjectProperties(this);
        }

        /// <summary>
        /// Android recreates fragments through the parameterless constructor, so after recreation
        /// _employeeId is -1.
        /// </summary>
        public JobPickerFragment()
        {
        }

        public JobPickerFragment(int employeeId)
        {
            _employeeId = employeeId;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.fragment_job_select, container, false);
            // Without this, OnCreateOptionsMenu and OnPrepareOptionsMenu do not run, and the
            // SearchView is never wired to this fragment.
            HasOptionsMenu = true;
            // Assumes the host is an AppCompatActivity with a support action bar.
            var appCompat = (AppCompatActivity)Activity;
            appCompat.SupportActionBar.Title = "Select a Job";
            _swipeRefreshLayout = rootView.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh);
            _jobs = rootView.FindViewById<RecyclerView>(Resource.Id.jobsrecyclerview);
            fab = rootView.FindViewById<FloatingActionButton>(Resource.Id.fab);
            _jobs.AddItemDecoration(new DividerItemDecoration(Context, 0));
            _swipeRefreshLayout.SetOnRefreshListener(this);
            // Not awaited, so the view is returned before jobs load, and _jobTaskPickerAdapter
            // stays null until loading succeeds.
            SetupAsync();
            // The add button is wired only when this permission is true; otherwise it is hidden.
            if (App.EmployeePermission.MobileJobAdd == true)
            {
                fab.Click += Fab_Click;
                _jobs.AddOnScrollListener(new FabOnScrollListener(fab));
            }
            else
            {
                fab.Visibility = ViewStates.Gone;
            }
            return rootView;
        }

        private void Fab_Click(object sender, EventArgs e)
        {
            CreateAlert();
        }

        private void CreateAlert()
        {
            _jobApi = new JobApi(App.WebApi);
            var layoutParams = new LinearLayout.LayoutParams(
                   ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.SetMargins(0, DpToPixel(20), 0, 0);

            var alert = new Android.App.AlertDialog.Builder(Context).Create();
            var jobNameLayout = new TextInputLayout(Context);
            var jobName = new EditText(Context) { Hint = "Add Job Name" };
            jobName.SetMaxLines(3);
            jobName.SetScroller(new Scroller(Context));
            // Caps the name at 500 characters, matching the counter limit set below.
            jobName.SetFilters(new Android.Text.IInputFilter[]
            { new Android.Text.InputFilterLengthFilter(500) });
            jobName.InputType = Android.Text.InputTypes.TextFlagCapSentences;
            jobNameLayout.CounterEnabled = true;
            jobNameLayout.CounterMaxLength = 500;
            jobNameLayout.AddView(jobName);

            var jobNumberLayout = new TextInputLayout(Context);
            var jobNumber = new EditText(Context) { Hint = "Add Job Number" };
            // Caps the job number at 50 characters, matching its counter limit.
            jobNumber.SetFilters(new Android.Text.IInputFilter[]
            { new Android.Text.InputFilterLengthFilter(50) });
            jobNumber.InputType = Android.Text.InputTypes.TextFlagCapSentences;
            jobNumberLayout.CounterEnabled = true;
            jobNumberLayout.CounterMaxLength = 50;
            jobNumberLayout.AddView(jobNumber);

            LinearLayout layout = new LinearLayout(Context){Orientation = Orientation.Vertical};
            layout.SetPadding(DpToPixel(24),DpToPixel(20),DpToPixel(24),DpToPixel(24));
            layout.AddView(jobNameLayout); 
            layout.AddView(jobNumberLayout);
            
            alert.SetView(layout);
            alert.SetCancelable(false);
            alert.SetTitle("Add Job");
            alert.SetButton2("Cancel", (s, ee) =>
            {
                var @in = Activity.Application.GetSystemService(Context.InputMethodService) as InputMethodManager;
                @in.HideSoftInputFromWindow(layout.WindowToken, 0);
                alert.Dismiss();
            });
            // Attaching Click to the button after Show replaces the dialog's own click handling,
            // so the dialog stays open on an empty name and is closed explicitly instead.
            alert.SetButton("Add Job", (EventHandler<DialogClickEventArgs>)null);
            alert.Show();
            // GetButton only returns the button after Show, so this order matters.
            var ok = alert.GetButton((int)DialogButtonType.Positive);
            ok.Click += async (s, e) =>
            {
                // Only the name is required; an empty job number is sent as is.
                if (!string.IsNullOrEmpty(jobName.Text))
                {
                    Toast.MakeText(Context, "Add job", ToastLength.Short).Show();
                    var @in = Activity.Application.GetSystemService(Context.InputMethodService) as InputMethodManager;
                    @in.HideSoftInputFromWindow(layout.WindowToken, 0);
                    var progress = Dialogs.IndeterminateProgress(Context, "Adding Job...", null);
                    progress.Show();
                    try
                    {

                        JobModel requestModel = new JobModel()
                        {
                            Name = jobName.Text,
                            JobNumber = jobNumber.Text,
                        };

                        var newJob = await _jobApi.AddJobAsync(requestModel);
                        // A null conversion result leads to the failure toast; both dialogs close
                        // either way.
                        JobAdded = newJob.ToJob();
                        if (JobAdded != null)
                        {
                            // The job is saved locally and appended to the list without a full
                            // reload.
                            JobService.SaveJob(JobAdded);
                            _jobTaskPickerAdapter.AddJob(JobAdded);
                        }
                        else
                        {
                            Toast.MakeText(Context, "Failed to add Job. Please try again.", ToastLength.Short).Show();
                        }
                        progress.Dismiss();
                        alert.Dismiss();
                    }
                    catch (System.Exception ex)
                    {
                        // Any exception from the request or the conversion closes both dialogs,
                        // shows the failure toast and is reported.
                        progress.Dismiss();
                        alert.Dismiss();
                        Toast.MakeText(Context, "Failed to add Job. Please try again.", ToastLength.Short).Show();
                        App.Reporting.HandledException(ex);
                    }
                }
                else
                {
                    Toast.MakeText(Context, "Please enter a Job Name.", ToastLength.Short).Show();
                }
            };

            // Forces the keyboard open for the name field as soon as the dialog appears.
            var manager = Activity.Application.GetSystemService(Context.InputMethodService) as InputMethodManager;
            manager.ShowSoftInput(jobName, ShowFlags.Forced);
            manager.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
        }

        /// <summary>
        /// Scales by DensityDpi / 160 and rounds: at 480 dpi, 24dp gives 72px; at 420 dpi, 20dp
        /// gives 52.5, which Math.Round rounds to even, 52.
        /// </summary>
        private int DpToPixel(int dp)
        {
            var metrics = Context.Resources.DisplayMetrics;
            var fpixels = (int)metrics.DensityDpi / 160f;
            var pixels = (int)Math.Round(dp * (double)fpixels);
            return pixels;
        }

        /// <summary>
        /// Async void: a failure only dismisses the progress dialog, reports the error and shows a
        /// generic alert, leaving the adapter null.
        /// </summary>
        private async void SetupAsync()
        {
            var progress = Dialogs.IndeterminateProgress(Context, "Loading jobs... please wait.", null);
            try
            {
                progress.Show();
                IEnumerable<Job> recentJobs;
                (availableJobs, recentJobs) = await JobService.GetSortedJobsForEmployee(_employeeId);
                _jobTaskPickerAdapter = new JobTaskPickerAdapter(availableJobs, recentJobs, JobPickerListener, false);
                _jobs.SetLayoutManager(new LinearLayoutManager(Context));
                _jobs.SetAdapter(_jobTaskPickerAdapter);
                progress.Dismiss();
            }
            catch (System.Exception ex)
            {
                progress.Dismiss();
                App.Reporting.HandledException(ex);
                Dialogs.SimpleAlert(Context, Resource.String.generic_error_title,
                    Resource.String.generic_error_description, "Ok");
            }
        }

        /// <summary>
        /// Without network, the spinner is stopped and no sync runs.
        /// </summary>
        async void SwipeRefreshLayout.IOnRefreshListener.OnRefresh()
        {
            if(App.NetworkStatus.GetInternetReachability() == false)
            {
                Toast.MakeText(Context, "Network is not available.", ToastLength.Short).Show();
                _swipeRefreshLayout.Refreshing = false;
                return;
            }

            // Clears the adapter's filter so the reloaded list is unfiltered; the SearchView text
            // is left as is.
            _jobTaskPickerAdapter?.SetFilterFromSearchText(string.Empty);

            // Both syncs run on a pool thread, keeping them off the UI thread.
            bool success = await Task.Run(async () =>
            {
                var jobSuccess = await App.Synchronizer.SyncJobs();
                // Because || short-circuits, SyncGroups runs only when SyncJobs returns false;
                // success means either call returned true.
                return jobSuccess || (await App.Synchronizer.SyncGroups());
            });

            // On failure the spinner stops here; on success RefreshItems stops it in its finally
            // block.
            if (success)
                RefreshItems();
            else
                _swipeRefreshLayout.Refreshing = false;
        }

        /// <summary>
        /// Reloads both lists after a sync; errors are only reported, and finally always stops the
        /// spinner.
        /// </summary>
        private async void RefreshItems()
        {
            try
            {
                IEnumerable<Job> recentJobs;
                (availableJobs, recentJobs) = await JobService.GetSortedJobsForEmployee(_employeeId);
                _jobTaskPickerAdapter?.UpdateAdapterData(availableJobs, recentJobs);
            }
            catch (System.Exception ex)
            {
                App.Reporting.HandledException(ex);
            }
            finally
            {
                _swipeRefreshLayout.Refreshing = false;
            }
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            _jobTaskPickerAdapter?.SetFilterFromSearchText(newText);
            // Returning true marks the change as handled by this listener.
            return true;
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            // Returning false leaves submit handling to the SearchView itself.
            return false;
        }
        
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_main, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);
            // Requires menu_main to hold an action_search item whose action view is a SearchView;
            // runs on every menu preparation, re-registering this fragment.
            var searchView = (SearchView)MenuItemCompat.GetActionView(menu.FindItem(Resource.Id.action_search));
            searchView.SetOnQueryTextListener(this);
        }
    }
}
