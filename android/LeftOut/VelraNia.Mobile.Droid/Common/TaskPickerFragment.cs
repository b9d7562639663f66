/*
 * Shows a searchable, pull-to-refresh list of tasks and lets permitted users create new tasks
 * through a dialog. The host context must implement IOnTaskSelectedListener, which is handed to
 * the list adapter so selections reach the host. On view creation the list loads in the
 * background. A job id of zero lists every task, and any other id lists that job's available
 * tasks. In both cases the job's selected tasks are passed along. Action-bar search text filters
 * the adapter live, a pull-down syncs before reloading, and a newly added task is saved locally
 * and appended to the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Support.Droid.Common;
using EventArgs = System.EventArgs; 
using VelraNia.Mobile.WebApi;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Marked obsolete, so each reference to this type is flagged with a build warning.
    /// </summary>
    [System.Obsolete]
    public class TaskPickerFragment : Fragment, SearchView.IOnQueryTextListener, SwipeRefreshLayout.IOnRefreshListener
    {
        /// <summary>
        /// Created afresh from the app's shared web API client each time the add dialog opens.
        /// </summary>
        private ITaskApi _taskApi;

        public const string JobIdKey = "JobId";
        public const string EmployeeIdKey = "EmployeeId";
        public const string TaskIdKey = "TaskId";
        
        /// <summary>
        /// Zero means no job restriction: the loaders then list every task instead of the job's
        /// available ones.
        /// </summary>
        private readonly int _jobId;
        /// <summary>
        /// Set to -1 whenever the view is created, so any value from the two-argument constructor
        /// is replaced there.
        /// </summary>
        private int _employeeId;

        [Inject]
        public ITaskService TaskService { get; set; }
        /// <summary>
        /// Holds the task from the most recent add request, or null when the response could not be
        /// converted.
        /// </summary>
        public TaskCode TaskAdded;

        /// <summary>
        /// Stays null until the first load finishes; the search and refresh paths check for null
        /// before using it.
        /// </summary>
        JobTaskPickerAdapter _jobTaskPickerAdapter1;
        /// <summary>
        /// Taken from the host context in OnAttach and passed to the adapter so selections reach
        /// the host.
        /// </summary>
        private IOnTaskSelectedListener TaskPickerListener;
        private RecyclerView _tasks;
        private FloatingActionButton fab;
        private SwipeRefreshLayout _swipeRefreshLayout;

        /// <summary>
        /// Fails fast when the host does not implement the listener, rethrowing the cast failure
        /// with a message naming the required interface.
        /// </summary>
        public override void OnAttach(Context context)
        {
            base.OnAttach(context);

            try
            {
                TaskPickerListener = (IOnTaskSelectedListener)context;
            }
            catch (Java.Lang.ClassCastException)
            {
                throw new Java.Lang.ClassCastException($"Must implement {nameof(IOnTaskSelectedListener)}");
            }
        }

        public TaskPickerFragment(int jobId, int employeeId)
        {
            _jobId = jobId;
            _employeeId = employeeId;
        }

        /// <summary>
        /// The parameterless form leaves the job id at zero, which makes the list show every task.
        /// </summary>
        public TaskPickerFragment()
        {
        }
        
        public TaskPickerFragment(int jobId)
        {
            _jobId = jobId;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // OnCreate precedes OnCreateView in the fragment lifecycle, so this injection runs
            // before SetupAsync uses TaskService.
            this.InjectProperties();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.TaskPickerFragment, container, false);

            // Needed for OnCreateOptionsMenu to be called, which is where the search view comes
            // from.
            HasOptionsMenu = true;
            _employeeId = -1;

            // The cast requires the host to be an AppCompatActivity with a support action bar.
            var baseActivity = ((AppCompatActivity) Activity);
            baseActivity.SupportActionBar.Title = "Select a Task";

            _swipeRefreshLayout = rootView.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayout);
            _tasks = rootView.FindViewById<RecyclerView>(Resource.Id.tasks);
            fab = rootView.FindViewById<FloatingActionButton>(Resource.Id.fab);

            _tasks.AddItemDecoration(new DividerItemDecoration(Context, 0));
            // Started without awaiting, after the views above are found; the view is returned at
            // once and the adapter is attached when loading completes.
            SetupAsync();

            // The add button is wired only for employees with the task-add permission; otherwise
            // it is removed from the layout.
            if (App.EmployeePermission.MobileTaskAdd)
            {
                fab.Click += Fab_Click;
                _tasks.AddOnScrollListener(new FabOnScrollListener(fab));
            }
            else
            {
                fab.Visibility = ViewStates.Gone;
            }

            _swipeRefreshLayout.SetOnRefreshListener(this);

            return rootView;
        }
        private void Fab_Click(object sender, EventArgs e)
        {
            CreateAlert();
        }

        /// <summary>
        /// Builds the add-task dialog in code: a 50-character text field in a padded vertical
        /// layout, Cancel and Add buttons, and a forced soft keyboard.
        /// </summary>
        private void CreateAlert()
        {
            _taskApi = new TaskApi(App.WebApi);
            
            var buttonBottomMargin = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent)
            {
                TopMargin = DpToPixel(20),
                LeftMargin = 0,
                RightMargin = 0,
                BottomMargin = 0
            };

            var alert = new AlertDialog.Builder(Context).Create();

            var textInputTask = new TextInputLayout(Context);
            var taskName = new EditText(Context)
            {
                Hint = "Add Task Name"
            };
            // The length filter stops input at 50 characters, the same limit the field's counter
            // shows.
            taskName.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(50) });
            taskName.InputType = Android.Text.InputTypes.TextFlagCapSentences;
            textInputTask.CounterEnabled = true;
            textInputTask.CounterMaxLength = 50;
            textInputTask.AddView(taskName);
            
            var layout = new LinearLayout(Context)
            {
                Orientation = Orientation.Vertical,
            };
            layout.SetPadding(DpToPixel(24), DpToPixel(20), DpToPixel(24), DpToPixel(24));
            layout.AddView(textInputTask);

            alert.SetView(layout);

            // Back presses and outside taps do not close the dialog, so only the buttons can end
            // it.
            alert.SetCancelable(false);
            alert.SetTitle("Add Task");
            // The empty Cancel handler still closes the dialog, since the dialog dismisses itself
            // after a button's own listener runs.
            alert.SetButton((int)DialogButtonType.Negative, "Cancel", (s, e) => { });
            alert.SetButton((int)DialogButtonType.Positive, "Add", (s, e) => { });
            alert.Show();

            // Forces the keyboard up for the name field as soon as the dialog shows.
            global::Android.Views.InputMethods.InputMethodManager inputMethodManager1 = (global::Android.Views.InputMethods.InputMethodManager)Activity.Application.GetSystemService(Context.InputMethodService);
            inputMethodManager1.ShowSoftInput(taskName, ShowFlags.Forced);
            inputMethodManager1.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);

            // GetButton returns the button only after Show. A Click handler replaces the dialog's
            // own listener, so Add no longer closes the dialog by itself and an empty name keeps
            // it open.
            var btnOk = alert.GetButton((int)DialogButtonType.Positive);
            btnOk.Click += async (s, e) =>
            {
                // Only a null or empty name is rejected; a name made of spaces passes.
                if (!string.IsNullOrEmpty(taskName.Text))
                {
                    global::Android.Views.InputMethods.InputMethodManager inputMethodManager = (global::Android.Views.InputMethods.InputMethodManager)Activity.Application.GetSystemService(Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow(layout.WindowToken, 0);
                    
                    var progress = Dialogs.IndeterminateProgress(Context, "Adding Task...");
                    progress.Show();

                    try
                    {
                        var taskToAdd = new TaskModel()
                        {
                            Name = taskName.Text,
                        };

                        // The API call runs on a worker thread; the code after the await touches
                        // views and the adapter.
                        var serviceResult = await Task.Run(async () =>
                        {
                            var response = await _taskApi.AddTask(taskToAdd);
                            return response;
                        });
                        
                        TaskAdded = serviceResult.ToTaskCode();

                        if (TaskAdded != null)
                        {
                            // The task is saved locally first and then appended to the adapter, so
                            // the list shows it without a reload.
                            TaskService.SaveTask(TaskAdded);
                            _jobTaskPickerAdapter1.AddTask(TaskAdded);
                        }
                        else
                        {
                            Toast.MakeText(Context, "Failed to add Task. Please try again.", ToastLength.Short).Show();
                        }
                        
                        progress.Dismiss();
                        alert.Dismiss();
                    }
                    catch (System.Exception ex)
                    {
                        progress.Dismiss();
                        alert.Dismiss();
                        Toast.MakeText(Context, "Failed to add Task. Please try again.", ToastLength.Short).Show();
                        App.Reporting.HandledException(ex);
                    }
                }
                else
                {
                    Toast.MakeText(Context, "Please enter a Task Name.", ToastLength.Short).Show();
                }
            };

        }

        /// <summary>
        /// Converts dp to pixels as dp × densityDpi / 160, rounded; for example, 20 dp on a 480 dpi
        /// screen gives 20 × 3 = 60 px.
        /// </summary>
        private int DpToPixel(int dp)
        {
            DisplayMetrics displayMetrics = Context.Resources.DisplayMetrics;
            int px = (int)Math.Round(dp * ((int)displayMetrics.DensityDpi / 160f));
            return px;
        }

        /// <summary>
        /// Loads the list behind a progress dialog and creates the adapter. On any error the
        /// progress closes, the error is reported and a network alert is shown.
        /// </summary>
        private async void SetupAsync()
        {
            var progress = Dialogs.IndeterminateProgress(Context, "Loading tasks... please wait.");

            try
            {
                progress.Show();

                IEnumerable<TaskCode> tasksList = null;
                // The job query runs even for job zero because its selected tasks always go to the
                // adapter; only the available list is swapped for all tasks when no job is set.
                var taskList = await Task.Run(async () => await TaskService.GetSortedTasksAvailableForJob(_jobId));
                if (_jobId == 0)
                {
                    tasksList = await Task.Run(async () => await TaskService.GetTasksAsync());
                }
                else
                {
                    tasksList = taskList.availableTasks;
                }

                var selectedTasks = taskList.selectedTasks;
                
                _jobTaskPickerAdapter1 = new JobTaskPickerAdapter(tasksList, selectedTasks, TaskPickerListener, false);
                _tasks.SetLayoutManager(new LinearLayoutManager(Context));
                _tasks.SetAdapter(_jobTaskPickerAdapter1);

                progress.Dismiss();
            }
            catch (Exception ex)
            {
                progress.Dismiss();
                App.Reporting.HandledException(ex);
                Dialogs.SimpleAlert(Context, Resource.String.error_possible_network_issue, Resource.String.error_unable_to_load, "Ok");
            }
        }

        /// <summary>
        /// Without internet, this stops the spinner at once. Otherwise it clears the search filter,
        /// syncs, and reloads only when a sync reported true.
        /// </summary>
        async void SwipeRefreshLayout.IOnRefreshListener.OnRefresh()
        {
            if (!App.NetworkStatus.GetInternetReachability())
            {
                Toast.MakeText(Context, "Network is not available.", ToastLength.Short).Show();
                _swipeRefreshLayout.Refreshing = false;
                return;
            }

            if (_jobTaskPickerAdapter1 != null)
            {
                _jobTaskPickerAdapter1.SetFilterFromSearchText(string.Empty);
            }

            // The || short-circuits, so groups sync only when the task sync returns false; a true
            // task sync skips the group sync.
            var syncedTasks = await Task.Run(
                async () => await App.Synchronizer.SyncTasks() || await App.Synchronizer.SyncGroups()
                );

            if(syncedTasks)
            {
                RefreshItems();
            }
            else
            {
                _swipeRefreshLayout.Refreshing = false;
            }
        }

        /// <summary>
        /// Reloads the same two queries as SetupAsync into the existing adapter; if the first load
        /// never produced an adapter, it runs the full setup instead.
        /// </summary>
        private async void RefreshItems()
        {
            if (_jobTaskPickerAdapter1 == null)
            {
                _swipeRefreshLayout.Refreshing = false;
                SetupAsync();
                return;
            }

            var tasksList = await Task.Run(async () => await TaskService.GetSortedTasksAvailableForJob(_jobId));
            IEnumerable<TaskCode> availableTasks = tasksList.availableTasks;
            if (_jobId == 0)
            {
                availableTasks = await Task.Run(async () => await TaskService.GetTasksAsync());
            }
            _jobTaskPickerAdapter1.UpdateAdapterData(availableTasks, tasksList.selectedTasks);
            _swipeRefreshLayout.Refreshing = false;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.PickerMenu, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Runs each time the menu is prepared and reattaches this fragment as the search view's
        /// query listener.
        /// </summary>
        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            var mSearchView = (SearchView)menu.FindItem(Resource.Id.menuSearch).ActionView;
            mSearchView.SetOnQueryTextListener(this);
        }
        
        /// <summary>
        /// Returning false leaves submit to the search view's default handling; filtering already
        /// happens on each change.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string query)
        {
            return false;
        }

        /// <summary>
        /// Filters on every keystroke; returning true reports the change as handled.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            if (_jobTaskPickerAdapter1 != null)
            {
                _jobTaskPickerAdapter1.SetFilterFromSearchText(newText);
            }
            return true;
        }
    }
}
