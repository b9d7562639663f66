/*
 * Blocks the kiosk for a given number of seconds after too many failed logins. It counts down on a
 * Chronometer and then pops itself off the kiosk stack. While it shows, back presses are handled
 * here and the navigation and user controls are hidden.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI;
using Android.Runtime;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class KioskLockoutFragment : KioskBaseFragment, Chronometer.IOnChronometerTickListener
    {
        const string LockoutSecondsKey = "lockout-seconds";

        int _remainingSeconds;
        Chronometer _lockoutTimer;

        /// <summary>
        /// The seconds travel in the arguments bundle, so they are still there if the fragment is
        /// recreated.
        /// </summary>
        public static KioskLockoutFragment CreateInstance(int lockoutSeconds)
        {
            var args = new Bundle();
            args.PutInt(LockoutSecondsKey, lockoutSeconds);

            var fragment = new KioskLockoutFragment();
            fragment.Arguments = args;

            return fragment;
        }

        protected override int GetLayoutId()
        {
            return VelraNia.Mobile.Droid.Resource.Layout.fragment_kiosk_lockout;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Defaults to 0 when the argument is missing, which makes the first tick end the
            // lockout.
            _remainingSeconds = Arguments.GetInt(LockoutSecondsKey, 0);

            _lockoutTimer = view.FindViewById<Chronometer>(Resource.Id.lockoutTimer);
            _lockoutTimer.OnChronometerTickListener = this;
            _lockoutTimer.Text = GetTime();

            var lockoutTitle = view.FindViewById<TextView>(Resource.Id.lockoutTitle);
            lockoutTitle.Text = LocalizedStrings.ThisKioskIsTemporarilyLockedOut;

            var lockoutMessage = view.FindViewById<TextView>(Resource.Id.lockoutMessage);
            lockoutMessage.Text = LocalizedStrings.TooManyInvalidLoginAttemptsWereMadePleaseWaitDotDotDot;
        }

        public override void OnResume()
        {
            base.OnResume();

            _lockoutTimer.Visibility = ViewStates.Visible;
            // Starting the chronometer begins the ticks, about once per second, that drive the
            // countdown.
            _lockoutTimer.Start();
        }

        public override void OnSetUIOptions(KioskActivity.UIOptions options)
        {
            base.OnSetUIOptions(options);

            options.ShowNavigation = false;
            options.ShowInfoPanel = true;
            options.ShowLogoExitButton = false;
            options.ShowCurrentUser = false;
            options.ShowBackButton = false;
        }

        public override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, which keeps the lockout screen in
            // place.
            return true;
        }

        void Chronometer.IOnChronometerTickListener.OnChronometerTick(Chronometer chronometer)
        {
            // The count is shown before it is decremented. For 3 seconds the ticks show 3, 2 and
            // 1, and the fourth tick stops the timer and pops the screen.
            if (_remainingSeconds <= 0)
            {
                chronometer.Stop();
                _lockoutTimer.Visibility = ViewStates.Invisible;
                KioskActivity.Pop();
            }
            else
            {
                chronometer.Text = GetTime();
                _remainingSeconds--;
            }
        }

        private string GetTime()
        {
            // Besides returning the count as text, this also writes it to the timer.
            return _lockoutTimer.Text = _remainingSeconds.ToString();
        }
    }
}
