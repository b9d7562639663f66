/*
 * Shows a schedule pager for either an employee or a job, chosen through a separate picker
 * activity, and lets permitted users send schedule-change notifications. View and edit permissions
 * are fetched asynchronously and cached in _canView and _canEdit. _canResolved lets
 * OnCreateOptionsMenu and OnResume fetch the permissions themselves if they run before that fetch
 * finishes. The current selection lives in _currentPickerItem: it defaults to the signed-in
 * employee and is replaced by the JSON result returned from the picker. OnResume applies the
 * selection by loading the employee or job and rebuilding the pager adapter through SetData. The
 * nested NotifyDialog collects a time window and delivery channels and hands them to a callback
 * that calls the schedule service.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.ViewModels;
using Newtonsoft.Json;
using Fragment = AndroidX.Fragment.App.Fragment;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    public class ScheduleIndexFragment : Fragment
    {
        /// <summary>
        /// Links the picker activity's result back to this fragment in OnActivityResult.
        /// </summary>
        private const int PickerRequestCode = 1;
        /// <summary>
        /// Intent extra that holds the chosen SchedulerPickerItem serialized as JSON.
        /// </summary>
        private const string PickerItemKey = "picker_item";

        /// <summary>
        /// Null until OnResume builds the default selection or a picker result arrives.
        /// </summary>
        private SchedulerPickerItem _currentPickerItem;
        private Employee _currentEmployee;
        /// <summary>
        /// Last page shown, kept so that rebuilding the adapter in SetData returns to the same
        /// page; null means PageStartIndex is used.
        /// </summary>
        private int? _currentPagePosition = null;
        private bool _canView;
        private bool _canEdit;
        /// <summary>
        /// True once _canView and _canEdit have been fetched; until then both read as false.
        /// </summary>
        private bool _canResolved;

        [Inject] private IEmployeeService _employeeService { get; set; }
        [Inject] private IScheduleService _scheduleService { get; set; }
        [Inject] private IJobService _jobService { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private INetworkMonitor _networkMonitor { get; set; }

        private LinearLayout _employeeJobSelector;
        private FrameLayout _jobLine;
        private TextView _avatarText;
        private TextView _statusTitle;
        private TextView _statusSubTitle;
        private TextView _employeeJobChevron;
        private ViewPager2 _pager;

        private OnPageChangeCallbackAction _onPageChangeCallbackAction;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injecting here, in OnCreateView, makes the services available to OnViewCreated and
            // every later callback.
            this.InjectProperties();

            // Required for Android to call OnCreateOptionsMenu on this fragment.
            HasOptionsMenu = true;

            return inflater.Inflate(Resource.Layout.fragment_schedule_index_more, container, false);
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _employeeJobSelector = view.FindViewById<LinearLayout>(Resource.Id.schedule_employee_job_selector);
            _jobLine = view.FindViewById<FrameLayout>(Resource.Id.schedule_job_line);
            _avatarText = view.FindViewById<TextView>(Resource.Id.schedule_employee_avatar);
            _statusTitle = view.FindViewById<TextView>(Resource.Id.schedule_employee_title);
            _statusSubTitle = view.FindViewById<TextView>(Resource.Id.schedule_employee_sub_title);
            _employeeJobChevron = view.FindViewById<TextView>(Resource.Id.schedule_employee_job_chevron);

            // Records every page change so that SetData can restore the position after it replaces
            // the adapter.
            _onPageChangeCallbackAction = new OnPageChangeCallbackAction(position => { _currentPagePosition = position; });

            _pager = view.FindViewById<ViewPager2>(Resource.Id.schedulePages);
            _pager.OffscreenPageLimit = 1; // disperse page creation/deletion when colors are selected
            _pager.RegisterOnPageChangeCallback(_onPageChangeCallbackAction);

            // Keeps an employee already set on this instance; otherwise starts with the signed-in
            // user, whom OnResume turns into the default picker item.
            if (_currentEmployee == null)
            {
                _currentEmployee = _employeeService.User;
            }

            _reportingService.Event("Schedule Page Viewed");

            // The method is async void, so Android gets control back at this await. OnResume and
            // OnCreateOptionsMenu can therefore run before these awaits finish, which is why both
            // check _canResolved.
            _canView = await _employeeService.IsPermitted(CSPermittedActionType.ViewSchedule);
            _canEdit = await _employeeService.IsPermitted(CSPermittedActionType.EditSchedule);
            _canResolved = true;
        }

        public override void OnDestroyView()
        {
            // Pairs with the registration in OnViewCreated so that the old pager stops calling
            // into this fragment.
            _pager.UnregisterOnPageChangeCallback(_onPageChangeCallbackAction);

            base.OnDestroyView();
        }

        public override async void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Covers the case where the permission fetch started in OnViewCreated has not finished
            // yet.
            if (!_canResolved)
            {
                _canView = await _employeeService.IsPermitted(CSPermittedActionType.ViewSchedule);
                _canEdit = await _employeeService.IsPermitted(CSPermittedActionType.EditSchedule);
                _canResolved = true;
            }
            
            // Without view permission no menu is added. Without edit permission the notify item is
            // removed, leaving only search.
            if (_canView)
            {
                inflater.Inflate(Resource.Menu.schedule_index_menu, menu);

                if (!_canEdit)
                {
                    menu.RemoveItem(Resource.Id.notify);
                }
                else
                {
                    var notify = menu.FindItem(Resource.Id.notify);
                    notify.SetTitle(LocalizedStrings.Send);
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.search:
                    SearchButtonPressed();
                    return true;
                case Resource.Id.notify:
                    // NotifyDialog hands back the window in days and the two chosen channels.
                    new NotifyDialog(async (time, push, email) =>
                    {
                        // The application context is taken before the await so the toasts still
                        // have a context if the fragment is detached while the request runs.
                        Context appContext = Context.ApplicationContext;
                        AlertDialog progress = Dialogs.IndeterminateProgress(Context, LocalizedStrings.SendNotifications);
                        try
                        {
                            progress.Show();
                            await _scheduleService.SendScheduleChangeNotifications(time, email, push);
                            // The progress dialog is dismissed on both the success path and the
                            // failure path.
                            progress.Dismiss();
                            Toast.MakeText(appContext, LocalizedStrings.NotificationsSent, ToastLength.Long).Show();
                        }
                        catch (Exception ex)
                        {
                            // Failures are reported and shown as a short toast; they are not
                            // rethrown.
                            _reportingService.HandledException(ex);
                            progress.Dismiss();
                            Toast.MakeText(appContext, LocalizedStrings.WereSorryButAnErrorHasOccurred, ToastLength.Short).Show();
                        }
                    }).Show(FragmentManager, "NOT");
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Opens the picker only for users who may view schedules; the chosen item comes back in
        /// OnActivityResult.
        /// </summary>
        private void SearchButtonPressed()
        {
            if (_canView)
            {
                var intent = SchedulerPickerActivity.CreateIntent(Context);
                StartActivityForResult(intent, PickerRequestCode);
            }
        }

        /// <summary>
        /// When returning from the picker, Android calls OnActivityResult before OnResume, so a
        /// newly chosen item is applied here.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            if (!_canResolved)
            {
                _canView = await _employeeService.IsPermitted(CSPermittedActionType.ViewSchedule);
                _canEdit = await _employeeService.IsPermitted(CSPermittedActionType.EditSchedule);
                _canResolved = true;
            }

            // The default selection is the current employee, with an empty subtitle.
            if (_currentPickerItem == null)
            {
                _currentPickerItem = new SchedulerPickerItem(_currentEmployee.EmployeeId,
                    SchedulerPickerType.Employee,
                    _currentEmployee.Color,
                    _currentEmployee.FullName,
                    string.Empty);
            }

            // Without view permission the selector gets an empty listener and the chevron is
            // hidden, so the header no longer opens the picker.
            if (_canView)
            {
                _employeeJobSelector.SetOnClickListener(new OnClickListener(v =>
                {
                    SearchButtonPressed();
                }));
                _employeeJobChevron.Visibility = ViewStates.Visible;
            }
            else
            {
                _employeeJobSelector.SetOnClickListener(new OnClickListener(v => { }));
                _employeeJobChevron.Visibility = ViewStates.Gone;
            }
            
            switch (_currentPickerItem.Type)
            {
                case SchedulerPickerType.Employee:
                    // An Id of 0 or less loads nothing, so the pager keeps whatever it showed
                    // before.
                    if (_currentPickerItem.Id > 0)
                    {
                        Employee employee = await _employeeService.GetEmployeeAsync(_currentPickerItem.Id);
                        await SetEmployeeData(employee);
                    }
                    break;
                case SchedulerPickerType.Job:
                    if (_currentPickerItem.Id > 0)
                    {
                        Job job = _jobService.GetJob(_currentPickerItem.Id);
                        SetJobsData(job);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only a successful result for the picker request replaces the selection; a cancelled
        /// picker keeps the previous one. The new item is loaded later, in OnResume, not here.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == (int)Result.Ok && requestCode == PickerRequestCode)
            {
                _currentPickerItem = JsonConvert.DeserializeObject<SchedulerPickerItem>(data.GetStringExtra(PickerItemKey));
            }
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();

            _reportingService.LowMemory(nameof(ScheduleIndexFragment));
        }

        /// <summary>
        /// Job schedules are shown under the signed-in employee's id. Nothing happens when the job
        /// is null or the user lacks view permission.
        /// </summary>
        private void SetJobsData(Domain.Job job)
        {
            if (job == null || !_canView)
            {
                return;
            }
            SetData(_employeeService.User.EmployeeId, job.JobId);
        }

        /// <summary>
        /// Falls back to the signed-in user when the chosen employee is someone else whose schedule
        /// the user may not view. It also rewrites _currentPickerItem so the header shows the user.
        /// </summary>
        private async Task SetEmployeeData(Employee employee)
        {
            if (employee == null)
            {
                return;
            }

            if (_employeeService.User.EmployeeId != employee.EmployeeId && !await _employeeService.IsPermitted(CSPermittedActionType.ViewSchedule, employee.EmployeeId))
            {
                employee = _employeeService.User;

                _currentPickerItem = new SchedulerPickerItem(
                    employee.EmployeeId,
                    SchedulerPickerType.Employee,
                    employee.Color,
                    employee.FullName,
                    string.Empty);
            }

            _currentEmployee = employee;
            SetData(_currentEmployee.EmployeeId, 0);
        }

        /// <summary>
        /// Fills the header from _currentPickerItem, then replaces the pager adapter, so every load
        /// rebuilds the pages.
        /// </summary>
        private void SetData(int employeeId, int jobId)
        {
            _statusTitle.Text = _currentPickerItem.Title;

            // The subtitle row collapses when there is no subtitle.
            if (!string.IsNullOrEmpty(_currentPickerItem.SubTitle))
            {
                _statusSubTitle.Text = _currentPickerItem.SubTitle;
                _statusSubTitle.Visibility = ViewStates.Visible;
            }
            else
            {
                _statusSubTitle.Visibility = ViewStates.Gone;
            }

            switch (_currentPickerItem.Type)
            {
                case SchedulerPickerType.Employee:
                    _jobLine.Visibility = ViewStates.Gone;
                    _avatarText.Visibility = ViewStates.Visible;

                    string title = _currentPickerItem.Title?.Trim();

                    if (!string.IsNullOrEmpty(title))
                    {
                        // StringInfo takes the first text element rather than the first char, so a
                        // leading accented letter or surrogate pair stays whole; a title of " anna
                        // " trims to "anna" and shows "A".
                        var stringInfo = new StringInfo(title);
                        _avatarText.Text = stringInfo.SubstringByTextElements(0, 1).ToUpper();
                    }
                    else
                    {
                        _avatarText.Text = string.Empty;
                    }

                    if (!string.IsNullOrEmpty(_currentPickerItem.Color))
                    {
                        // The avatar background is cast to GradientDrawable and tinted with the
                        // item's colour string, which Color.ParseColor reads in forms such as
                        // "#FF0000".
                        var drawable = (GradientDrawable)_avatarText.Background;
                        drawable.SetTint(Color.ParseColor(_currentPickerItem.Color));
                    }
                    break;
                case SchedulerPickerType.Job:
                    _avatarText.Visibility = ViewStates.Gone;
                    _jobLine.Visibility = ViewStates.Visible;

                    if (!string.IsNullOrEmpty(_currentPickerItem.Color))
                    {
                        var color = Color.ParseColor(_currentPickerItem.Color);
                        _jobLine.SetBackgroundColor(color);
                    }
                    break;
            }

            _pager.Adapter = new ScheduleIndexViewPagerAdapter(this, employeeId, _canEdit, _currentPickerItem, jobId);
            // Restores the last viewed page after the adapter swap; false jumps there without a
            // smooth scroll.
            _pager.SetCurrentItem(_currentPagePosition ?? ScheduleIndexViewPagerAdapter.PageStartIndex, false);
        }

        /// <summary>
        /// Dialog that asks how far back to look for schedule changes and which channels to use,
        /// then reports the answer through _onConfirm.
        /// </summary>
        private class NotifyDialog : DialogFragment, View.IOnClickListener,
            CompoundButton.IOnCheckedChangeListener
        {
            /// <summary>
            /// Values passed as sinceDays: 1 for today, and 3 and 7 for the longer windows.
            /// </summary>
            public const int TodaySelection = 1;
            public const int LastThreeDaysSelection = 3;
            public const int LastWeekSelection = 7;

            public delegate void OnConfirmDelegate(int sinceDays, bool sendPush, bool sendEmail);

            private readonly OnConfirmDelegate _onConfirm;

            private TextView _errorText;
            private RadioButton _today;
            private RadioButton _threeDays;
            private RadioButton _lastWeek;
            private CheckBox _push;
            private CheckBox _email;

            /// <summary>
            /// This constructor leaves _onConfirm null, so confirming only dismisses the dialog.
            /// </summary>
            public NotifyDialog()
            {
            }

            public NotifyDialog(OnConfirmDelegate onConfirm)
            {
                _onConfirm = onConfirm;
            }

            public override void OnViewCreated(View view, Bundle savedInstanceState)
            {
                base.OnViewCreated(view, savedInstanceState);

                this.InjectProperties();

                _errorText = view.FindViewById<TextView>(Resource.Id.notification_settings_error_text);
                _errorText.Text = LocalizedStrings.PleaseSelectAtLeastOneOption;

                var notifyEmployeesTitle = view.FindViewById<TextView>(Resource.Id.notification_settings_header_title);
                notifyEmployeesTitle.Text = LocalizedStrings.NotifyEmployees;

                var notifyAllEmployees = view.FindViewById<TextView>(Resource.Id.notification_settings_header_help_text);
                notifyAllEmployees.Text = LocalizedStrings.NotifyAllEmployeesWithSchedulesThatHaveBeenUpdated;

                _today = view.FindViewById<RadioButton>(Resource.Id.notification_settings_today);
                _today.Text = LocalizedStrings.Today;

                _threeDays = view.FindViewById<RadioButton>(Resource.Id.notification_settings_three_days);
                _threeDays.Text = LocalizedStrings.InTheLastThreeDays;

                _lastWeek = view.FindViewById<RadioButton>(Resource.Id.notification_settings_last_week);
                _lastWeek.Text = LocalizedStrings.InTheLastWeek;

                _push = view.FindViewById<CheckBox>(Resource.Id.notification_settings_push);
                _push.Text = LocalizedStrings.PushNotificationParenthesesMobileParentheses;

                _email = view.FindViewById<CheckBox>(Resource.Id.notification_settings_email);
                _email.Text = LocalizedStrings.Email;

                // Both channels start checked, so the at-least-one check fails only after the user
                // clears both.
                _push.Checked = true;
                _email.Checked = true;

                _push.SetOnCheckedChangeListener(this);
                _email.SetOnCheckedChangeListener(this);

                var sendNotifications = view.FindViewById<Button>(Resource.Id.notification_settings_send_notifications);
                sendNotifications.SetOnClickListener(this);
                sendNotifications.Text = LocalizedStrings.SendNotifications;

                var cancel = view.FindViewById<Button>(Resource.Id.notification_settings_cancel);
                cancel.SetOnClickListener(this);
                cancel.Text = LocalizedStrings.Cancel;
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(Resource.Layout.fragment_dialog_schedule_notifications, container);
            }

            /// <summary>
            /// Any change to either checkbox hides the error shown by an earlier failed send.
            /// </summary>
            void CompoundButton.IOnCheckedChangeListener.OnCheckedChanged(CompoundButton buttonView, bool isChecked)
            {
                _errorText.Visibility = ViewStates.Gone;
            }

            void View.IOnClickListener.OnClick(View v)
            {
                switch (v.Id)
                {
                    case Resource.Id.notification_settings_cancel:
                        Dismiss();
                        break;
                    case Resource.Id.notification_settings_send_notifications:
                        // Sending with no channel selected keeps the dialog open and shakes the
                        // error text.
                        if (!_push.Checked && !_email.Checked)
                        {
                            _errorText.Visibility = ViewStates.Visible;
                            _errorText.Shake();
                            break;
                        }

                        // Stays 0 when no radio button is checked.
                        int sendTime = 0;
                        if (_today.Checked)
                        {
                            sendTime = TodaySelection;
                        }
                        else if (_threeDays.Checked)
                        {
                            sendTime = LastThreeDaysSelection;
                        }
                        else if (_lastWeek.Checked)
                        {
                            sendTime = LastWeekSelection;
                        }

                        // The callback runs before Dismiss, and _onConfirm is checked for null
                        // because the parameterless constructor never sets it.
                        _onConfirm?.Invoke(sendTime, _push.Checked, _email.Checked);
                        Dismiss();
                        break;
                }
            }
        }
    }
}
