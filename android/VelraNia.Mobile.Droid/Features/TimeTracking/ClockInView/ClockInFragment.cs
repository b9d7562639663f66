/*
 * Presents the clock-in screen and turns its button, help text and timeline taps into observables
 * that a presenter subscribes to through IClockInView. The presenter drives the screen back
 * through ShowTimelinebutton, ShowTodaysTotal and OnError. It also asks for a location permission
 * check whose answer arrives on LocationPermissionStatus rather than as a return value. An Autofac
 * module registers the fragment as IClockInView without letting the container dispose it.
 */
using System;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Autofac;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI.TimeTracking.ClockIn.Views;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.ClockInView
{
    public class ClockInModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ClockInFragment>().As<IClockInView>().ExternallyOwned();
        }
    }

    public class ClockInFragment : DrivenFragment, IClockInView
    {
        private readonly Subject<object> _clockInPressed = new Subject<object>();
        private readonly Subject<bool> _locationPermissionStatus = new Subject<bool>();
        private readonly Subject<object> _onHelpTextPressed = new Subject<object>();
        private readonly Subject<object> _onTimelineBtnTapped = new Subject<object>();

        private TextView _todayTotalText;
        private ImageButton _timelineBtn;

        public IObservable<object> ClockInPressed => _clockInPressed;
        public IObservable<bool> LocationPermissionStatus => _locationPermissionStatus;
        public IObservable<object> OnHelpTextTapped => _onHelpTextPressed;
        public IObservable<object> OnTimelineBtnTapped => _onTimelineBtnTapped;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_clock_in, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _todayTotalText = view.FindViewById<TextView>(Resource.Id.clockin_today_total_text);
            _timelineBtn = view.FindViewById<ImageButton>(Resource.Id.clockin_timeline_button);

            var clockInBtn = view.FindViewById<Button>(Resource.Id.clockin_clockinbutton);
            var helpText = view.FindViewById<TextView>(Resource.Id.clockin_help_text);

            // The emitted value is the fragment itself; the click carries no other data.
            clockInBtn.SetOnClickListener(new OnClickListener(v => { _clockInPressed.OnNext(this); }));
            helpText.SetOnClickListener(new OnClickListener(v => { _onHelpTextPressed.OnNext(this); }));
            _timelineBtn.SetOnClickListener(new OnClickListener(v => { _onTimelineBtnTapped.OnNext(this); }));
        }

        /// <summary>
        /// Publishes exactly one boolean on LocationPermissionStatus per call. Fine location is
        /// checked in every branch; background location also counts only when clock-in location is
        /// required, gpsTrakLocRequired is set and the device is on API level 29 or higher.
        /// </summary>
        public void CheckLocationPermission(bool clockInLocRequired, bool gpsTrakLocRequired)
        {
            if (clockInLocRequired)
            {
                var fineLocation =
                    ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.AccessFineLocation);

                // API level 29 (Android 10) is where background location became a separate
                // permission, so older devices check only fine location.
                if ((int) Build.VERSION.SdkInt >= 29)
                {
                    // Defaults to true so background access is ignored when GPS tracking is not
                    // required. Example: fine granted, background denied and tracking required
                    // gives false; the same permissions without tracking give true.
                    var backgroundLocation = true;
                    var backgroundLocationPermission =
                        ContextCompat.CheckSelfPermission(Context,
                            Android.Manifest.Permission.AccessBackgroundLocation);

                    if (gpsTrakLocRequired)
                    {
                        backgroundLocation = backgroundLocationPermission == Permission.Granted;
                    }
                    
                    _locationPermissionStatus.OnNext(
                        fineLocation == Permission.Granted &&
                        backgroundLocation);
                }
                else
                {
                    _locationPermissionStatus.OnNext(
                        fineLocation == Permission.Granted);
                }

                return;
            }

            // When clock-in location is not required, the status is still published, based on fine
            // location alone.
            var location =
                ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.AccessFineLocation);
            _locationPermissionStatus.OnNext(
                location == Permission.Granted);
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Short).Show(); });
        }

        public void ShowTimelinebutton(bool show)
        {
            // The null-conditional Activity skips the update when the fragment is no longer
            // attached.
            Activity?.RunOnUiThread(() => { _timelineBtn.Visibility = show ? ViewStates.Visible : ViewStates.Gone; });
        }

        public void ShowTodaysTotal(bool enable, string text)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Disabling only hides the text and leaves the previous value in place.
                if (enable)
                {
                    _todayTotalText.Visibility = ViewStates.Visible;
                    _todayTotalText.Text = text;
                }
                else
                {
                    _todayTotalText.Visibility = ViewStates.Gone;
                }
            });
        }
    }
}
