using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.JobPicker;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class KioskEntryFragment : KioskBaseFragment, PinPadFragment.IOnPinEnteredListener, IOnTaskSelectedListener, KioskNoteEditFragment.IOnNotesSavedListener
    {
        private const int MaxInvalidAttempts = 3;
        private const int LockoutSeconds = 30;

        [Inject] private IEmployeeService _employeeService { get; set; }
        [Inject] private ITimeClock _timeClock { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IJobService _jobService { get; set; }

        private int _invalidAttempts;
        private ActivityResultLauncher _pickJobLauncher;
        private Job _job;
        private TaskCode _task;

        public KioskEntryFragment()
        {
            this.InjectProperties();
        }

        protected override int GetLayoutId()
        {
            return Resource.Layout.fragment_kiosk_entry;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _pickJobLauncher = ActivityResultHelper.RegisterCallback(this, OnJobPickedCallback);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (savedInstanceState is null)
            {
                ChildFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.kiosk_entry_pin_pad, PinPadFragment.CreateInstance())
                    .CommitNow();
            }

            var pinPad = ChildFragmentManager.FindFragmentById(Resource.Id.kiosk_entry_pin_pad) as PinPadFragment;
            pinPad?.SetOnPinEnteredListener(this);
        }

        public async Task OnPinEnteredAsync(string pin)
        {
            var kioskActivity = KioskActivity;

            if (kioskActivity.IsExitRequested)
            {
                kioskActivity.IsExitRequested = false;

                if (pin == kioskActivity.Admin?.User?.KioskPin)
                {
                    kioskActivity.ExitKiosk();
                }
                else if (++_invalidAttempts >= MaxInvalidAttempts)
                {
                    _invalidAttempts = 0;
                    kioskActivity.Push(KioskLockoutFragment.CreateInstance(LockoutSeconds));
                }

                return;
            }

            try
            {
                kioskActivity.BeginWork();

                var employee = (await _employeeService.GetKioskUsers(pin)).FirstOrDefault();

                if (employee is null)
                {
                    _invalidAttempts++;

                    if (_invalidAttempts >= MaxInvalidAttempts)
                    {
                        _invalidAttempts = 0;
                        kioskActivity.Push(KioskLockoutFragment.CreateInstance(LockoutSeconds));
                    }

                    return;
                }

                _invalidAttempts = 0;
                kioskActivity.CurrentUser = employee;

                if (_timeClock[employee] is ClockEventEmployeeState clockedIn)
                {
                    await _timeClock.ClockOut(clockedIn);
                    kioskActivity.CurrentUser = null;
                    Toast.MakeText(Context, $"{employee.FullName}: {LocalizedStrings.ClockedOut}", ToastLength.Short).Show();
                }
                else
                {
                    _pickJobLauncher.Launch(JobPickerActivity.CreateIntent(Context, employee.EmployeeId, new[] { employee.EmployeeId }));
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
            finally
            {
                kioskActivity.EndWork();
            }
        }

        private void OnJobPickedCallback(object sender, ActivityResult activityResult)
        {
            if (activityResult.ResultCode != (int)Result.Ok)
            {
                KioskActivity.CurrentUser = null;
                return;
            }

            _job = _jobService.GetJob(activityResult.Data.GetIntExtra(JobPickerActivity.JobIdKey, 0));

            var taskPicker = KioskTaskPickerFragment.CreateInstance(_job.JobId);
            taskPicker.SetOnTaskSelectedListener(this);
            KioskActivity.Push(taskPicker);
        }

        public void OnTaskSelected(JobTaskPickedEventArgs e)
        {
            _task = (TaskCode)e.Item.Data;

            var noteEdit = new KioskNoteEditFragment(null, KioskActivity);
            noteEdit.SetOnNotesSavedListener(this);
            KioskActivity.Push(noteEdit);
        }

        public async Task OnNotesSaved(string fullNotes)
        {
            var kioskActivity = KioskActivity;
            var employee = kioskActivity.CurrentUser;

            try
            {
                kioskActivity.BeginWork();
                await _timeClock.ClockIn(employee.EmployeeId, _job, _task, CSClockEventType.Kiosk, fullNotes);
                Toast.MakeText(Context, $"{employee.FullName}: {LocalizedStrings.ClockedIn}", ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                Toast.MakeText(Context, ex.Message, ToastLength.Long).Show();
            }
            finally
            {
                kioskActivity.EndWork();
                kioskActivity.EndSessionAndReturn();
            }
        }

        public void OnHelpButtonPressed()
        {
            StartActivity(KioskHelpActivity.CreateIntent(Context));
        }

        public override void OnSetUIOptions(KioskActivity.UIOptions options)
        {
            base.OnSetUIOptions(options);

            options.ShowMainLogoPanel = true;
            options.ShowLogoExitButton = true;
            options.ShowCurrentUser = false;
            options.ShowInfoPanel = true;
            options.ShowNavigation = false;
            options.ShowBackButton = false;
        }

        public override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
