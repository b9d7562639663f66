/*
 * Hosts the crew clock list screen: it inflates the layout, wires a search box and a recycler
 * list, and turns toolbar taps, search text, and row and section taps into observable streams that
 * a driver subscribes to through ICrewClockIndexView. All those streams are subjects held in one
 * CrewIndexViewSubjects instance, so the adapter and this fragment push into the same objects the
 * interface exposes. The driver calls back into the view to replace the list, show dialogs and
 * progress, and push the confirm, job and task screens. Many view calls marshal to the UI thread
 * through Activity.RunOnUiThread and do nothing while the fragment has no activity.
 */
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using System.Reactive.Subjects;
using Android.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using static VelraNia.Mobile.Droid.Common.Dialogs;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.CrewClock;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Support.Droid.Features.JobPicker;
using VelraNia.Support.Droid.Features.TaskPicker;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using System;
using VelraNia.Mobile.Services;

namespace VelraNia.Support.Droid.Features.CrewClock
{
    #region Fragment

    public class CrewClockIndexFragment : DrivenFragment, ICrewClockIndexView, SearchView.IOnQueryTextListener
    {
        #region Properties

        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnCreateView and used only by the Push
        /// methods, so injection must have run before the driver asks for any navigation.
        /// </summary>
        [Inject]
        IViewFactory ViewFactory { get; set; }

        [Inject]
        IAndroidNavigationFactory NavigationFactory { get; set; }

        #endregion

        #region Members

        /// <summary>
        /// The single owner of every subject: the adapter receives the employee and section
        /// subjects, the menu and search handlers push into the others, and the interface
        /// properties return these same instances, so every event reaches the driver's
        /// subscriptions.
        /// </summary>
        private readonly CrewIndexViewSubjects _crewClockSubjects = new CrewIndexViewSubjects();
        private CrewClockViewAdapter _recyclerAdapter;
        private SearchView _searchView;
        /// <summary>
        /// Holds the dialog from the most recent ShowLoading so HideLoading can find it; null until
        /// ShowLoading first runs on the UI thread.
        /// </summary>
        private ProgressDialog _progressDialog;

        #endregion

        #region Fragment Creation

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            // Runs first so ViewFactory and NavigationFactory are set before the view exists and
            // before the driver can request a push.
            ServiceInjector.InjectProperties(this);

            // Without this flag OnCreateOptionsMenu is not called and the done and refresh actions
            // never appear.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_crewclock_index, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _searchView = view.FindViewById<SearchView>(Resource.Id.crewClock_searchView);
            _searchView.QueryHint = "Search Employees";
            _searchView.SetOnQueryTextListener(this);
            // Keeps the field expanded rather than collapsed to an icon, and clearing focus stops
            // the screen from opening with the search field focused.
            _searchView.SetIconifiedByDefault(false);
            _searchView.ClearFocus();

            // Row and section taps from the adapter go straight into the shared subjects, so
            // EmployeeTap and SectionTap need no further wiring.
            _recyclerAdapter = new CrewClockViewAdapter(_crewClockSubjects.EmployeeTapSub,
                _crewClockSubjects.SectionTapSub);
            var crewClockView = view.FindViewById<RecyclerView>(Resource.Id.crewClock_recycler);
            crewClockView.SetLayoutManager(new LinearLayoutManager(Context));
            crewClockView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            crewClockView.SetAdapter(_recyclerAdapter);
            // Hides the soft keyboard whenever the list scrolls vertically, so results under it
            // can be seen.
            crewClockView.AddOnScrollListener(new CrewClockScrollRecyclerView(Activity, _searchView));
        }

        #endregion

        #region ActionBar methods

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_crew_action, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Both actions publish the fragment itself as the event value, done on
            // ClockActionTapped and refresh on SyncActionTap; returning true marks the item
            // handled, and any other item falls through to the base class.
            if (item.ItemId == Resource.Id.crew_action_done)
            {
                _crewClockSubjects.ClockActionTappedSub.OnNext(this);
                return true;
            }
            else if (item.ItemId == Resource.Id.crew_action_refresh)
            {
                _crewClockSubjects.SyncBtnTap.OnNext(this);
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

        #endregion


        #region Error

        public override void OnError(string message)
        {
            // When the fragment is detached Activity is null, so the error is dropped instead of
            // shown.
            Activity?.RunOnUiThread(() => { Dialogs.ErrorAlert(Context, message).Show(); });
        }

        #endregion

        #region View lifecycle

        public override void OnStop()
        {
            // Need to dismiss keyboard when the app is leaving the view
            DismissKeyboard();
            base.OnStop();
        }

        #endregion

        #region ICrewClockIndexView

        IObservable<object> ICrewClockIndexView.ClockActionTapped
        {
            get { return _crewClockSubjects.ClockActionTappedSub; }
        }

        IObservable<string> ICrewClockIndexView.EmployeeSearchText
        {
            get { return _crewClockSubjects.EmployeeSearchTextSub; }
        }

        IObservable<int> ICrewClockIndexView.EmployeeTap
        {
            get { return _crewClockSubjects.EmployeeTapSub; }
        }

        IObservable<int> ICrewClockIndexView.SectionTap
        {
            get { return _crewClockSubjects.SectionTapSub; }
        }

        IObservable<object> ICrewClockIndexView.SyncActionTap
        {
            get { return _crewClockSubjects.SyncBtnTap; }
        }

        /// <summary>
        /// Builds one action-sheet item per action; choosing an item reports its text with a null
        /// exception, while the catch path reports null text with the caught exception. An empty
        /// actions array gives a sheet with no items.
        /// </summary>
        void ICrewClockIndexView.OnActionButtonTapped(string title, string[] actions,
            Action<string, Exception> callback)
        {
            try
            {
                var actionItems = new List<ActionSheetItem>(actions.Length);
                // Each lambda captures its own loop variable, so tapping the second item of ["A",
                // "B"] passes "B", not the last value seen.
                foreach (var action in actions)
                    actionItems.Add(new ActionSheetItem {Callback = () => { callback(action, null); }, Text = action});

                Activity?.RunOnUiThread(() => { Dialogs.IconActionSheet(Context, title, actionItems).Show(); });
            }
            catch (Exception e)
            {
                // Fail silently if it can't show the menu anymore
                callback(null, e);
            }
        }

        /// <summary>
        /// The factory result is cast with as, and GetNavigation may return null, in which case
        /// nothing is pushed.
        /// </summary>
        void ICrewClockIndexView.PushCrewClockConfirmView(CrewClockConfirmParams paramz)
        {
            var confirmClockView =
                ViewFactory.GetView<ICrewClockConfirmView>(paramz) as CrewClockConfirmFragment;
            NavigationFactory.GetNavigation()?.Push(confirmClockView, "crew_clock", "CrewClock™");
        }

        /// <summary>
        /// Replaces the whole list rather than merging, then tells the adapter that every row
        /// changed; both steps run on the UI thread, where the adapter reads CrewList.
        /// </summary>
        void ICrewClockIndexView.SetCrewObservables(List<object> crewModel)
        {
            Activity?.RunOnUiThread(() =>
            {
                var index = 0;
                // The counter keys each item by its position, matching the adapter's lookup by
                // position: [header, member, member] becomes {0: header, 1: member, 2: member}.
                _recyclerAdapter.CrewList = crewModel.ToDictionary(c => index++);
                _recyclerAdapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Unlike most methods here, this builds and shows the dialog on the calling thread; the
        /// callback gets the user's choice with a null exception, or false with the exception if
        /// showing fails.
        /// </summary>
        void ICrewClockIndexView.ShowConfirmationAlertAsync(string body, string title, string confirmAction,
            string cancelAction, Action<bool, Exception> callback)
        {
            try
            {
                Dialogs.Confirm(Context, title, body, confirmAction, t => { callback(t, null); }, cancelAction)
                    .Show();
            }
            catch (Exception e)
            {
                // Fail silently if it can't show the menu anymore
                callback(false, e);
            }
        }

        void ICrewClockIndexView.ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressDialog = Dialogs.IndeterminateProgress(Context, message);
                _progressDialog.Show();
            });
        }

        void ICrewClockIndexView.HideLoading()
        {
            // Does nothing if ShowLoading has not yet run, since the field is still null.
            Activity?.RunOnUiThread(() => { _progressDialog?.Hide(); });
        }

        void ICrewClockIndexView.ShowSuccess(string message)
        {
            Activity?.RunOnUiThread(() => Dialogs.SimpleAlert(Context, "Success!", message, "Ok").Show());
        }

        void ICrewClockIndexView.ShowWarningAlert(string body, string title, string actionString)
        {
            Activity?.RunOnUiThread(() => Dialogs.SimpleAlert(Context, title, body, actionString).Show());
        }

        /// <summary>
        /// Same flow as ShowConfirmationAlertAsync, but with a fixed "Cancel" label and the dialog
        /// built on the UI thread.
        /// </summary>
        void ICrewClockIndexView.ShowWarningAlertWithCallBack(string body,
            string title,
            string action,
            Action<bool, Exception> callback)
        {
            try
            {
                Activity?.RunOnUiThread(() =>
                    Dialogs.Confirm(Context, title, body, action, t => { callback(t, null); }, "Cancel").Show());
            }
            catch (Exception e)
            {
                // Fail silently if it can't show the menu anymore
                callback(false, e);
            }
        }

        #endregion

        #region TimeTrackingAppView

        /// <summary>
        /// Resolves the task picker for job-task groups of task codes, casts it to the fragment
        /// type and pushes it under the task_picker tag.
        /// </summary>
        void ICrewClockIndexView.PushTaskPickerView(TaskPickerParams<Mobile.UI.TimeTracking.Models.JobTaskGroup<Mobile.Domain.TaskCode>> paramz)
        {
            var taskView =
                ViewFactory.GetJobTaskView<ITaskPickerView, Mobile.UI.TimeTracking.Models.JobTaskGroup<Mobile.Domain.TaskCode>>(paramz) as
                    TaskPickerFragment;
            NavigationFactory.GetNavigation()?.Push(taskView, "task_picker", "Select a Task");
        }

        void ICrewClockIndexView.PushJobPicker(JobPickerParams<Mobile.UI.TimeTracking.Models.JobTaskGroup<Mobile.Domain.Job>> param)
        {
            var jobView =
                ViewFactory.GetJobTaskView<IJobPickerView, Mobile.UI.TimeTracking.Models.JobTaskGroup<Mobile.Domain.Job>>(
                    param) as JobPickerFragment;
            NavigationFactory.GetNavigation()?.Push(jobView, "job_picker", "Select a Job");
        }

        #endregion

        #region Search

        /// <summary>
        /// Each keystroke, including clearing the field to an empty string, is pushed to
        /// EmployeeSearchText; returning true marks the change handled.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            _crewClockSubjects.EmployeeSearchTextSub.OnNext(newText);
            return true;
        }

        /// <summary>
        /// Returning false leaves submit to the SearchView's default handling; filtering already
        /// follows each text change.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText)
        {
            return false;
        }

        #endregion

        #region Auxiliary

        /// <summary>
        /// Looks up the input method service through the application and returns early if none is
        /// found; a null search view gives a null window token.
        /// </summary>
        private void DismissKeyboard()
        {
            if (!(Activity?.Application?.GetSystemService(Android.Content.Context.InputMethodService) is
                Android.Views.InputMethods.InputMethodManager inputService)) return;

            var dismissToken = _searchView?.WindowToken;
            inputService?.HideSoftInputFromWindow(dismissToken, 0);
        }

        #endregion
    }

    #endregion
}
