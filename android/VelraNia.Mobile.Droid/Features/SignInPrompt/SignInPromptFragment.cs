/*
 * Shows a location-permission prompt and turns the user's answer into a stream of booleans for a
 * presenter. OnCreateView sets up two activity-result launchers: one for a single permission and
 * one for several. The ask button runs PromptPermission, which picks what to request from the
 * Android version and the two flags set through SetLocationVariables. The launcher callbacks then
 * push the outcome to PermissionGrantedObs, and tapping skip pushes false. On Android 11 and
 * later, a granted foreground request can chain into a second, background-only request before
 * anything is emitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI.SignInPrompt;
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Services;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using VelraNia.Mobile.Droid;

namespace VelraNia.Mobile.Droid.Features.SignInPrompt
{
    public class SignInPromptFragment : Fragments.DrivenFragment, UI.SignInPrompt.ISignInPromptView
    {

        private TextView _skipTextView;
        private TextView _headerTextView;
        private TextView _bodyTextView;
        private Button _askButton;
        private ActionBar _actionBar;

        private readonly Subject<object> _askPermissionTapSub = new Subject<object>();
        /// <summary>
        /// Feeds PermissionGrantedObs. It gets false from skip, and true or false from
        /// PromptPermission and from both launcher callbacks.
        /// </summary>
        private readonly Subject<bool> _permissionGrantedSub = new Subject<bool>();

        private bool _isGPSTrakEnabled;
        private bool _isLocationRequired;

        private ActivityResultLauncher _multiplePermissionActivityResultLauncher;
        private ActivityResultLauncher _permissionActivityResultLauncher;

        public IObservable<object> AskPermissionTapped => _askPermissionTapSub;

        public IObservable<bool> PermissionGrantedObs => _permissionGrantedSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ServiceInjector.InjectProperties(this);

            // The launchers are created here, while the fragment is still being created, because
            // AndroidX refuses result registration once a fragment has reached the STARTED state.
            _multiplePermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnMultiplePermissionCallback);
            _permissionActivityResultLauncher = ActivityResultHelper.RegisterPermissionCallback(this, OnPermissionCallback);

            return inflater.Inflate(Resource.Layout.fragment_sign_in, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // The cast assumes the host is an AppCompatActivity; with any other host, activity is
            // null and reading SupportActionBar throws.
            var activity = Activity as AppCompatActivity;

            _actionBar = activity.SupportActionBar;

            _skipTextView = view.FindViewById<TextView>(Resource.Id.sign_in_skip);
            _headerTextView = view.FindViewById<TextView>(Resource.Id.sign_in_header_text);
            _bodyTextView = view.FindViewById<TextView>(Resource.Id.sign_in_help_text);
            _askButton = view.FindViewById<Button>(Resource.Id.sign_in_ask_btn);

            _askButton.SetOnClickListener(new OnClickListener(v =>
            {
                PromptPermission();
            }));

            // Skip answers the prompt as not granted without asking Android at all.
            _skipTextView.SetOnClickListener(new OnClickListener(v =>
            {
                _permissionGrantedSub.OnNext(false);
            }));

            _skipTextView.Text = LocalizedStrings.Skip;
            _headerTextView.Text = LocalizedStrings.StayConnected;
            _bodyTextView.Text = LocalizedStrings.ShareLocationWithYourTeamWhileYoureOnTheClock;
            _askButton.Text = LocalizedStrings.KeepMeConnected;
        }

        /// <summary>
        /// Reports whether the permissions this screen would ask for are already held, using the
        /// same version split as PromptPermission. ShouldShowRequestPermissionRationale is true
        /// once the user has denied fine location, and then the result is false without checking
        /// any grants. Below Q only fine location counts. On Q it needs fine plus background. Above
        /// Q it needs fine plus coarse, and also background only when GPS tracking is on.
        /// </summary>
        private bool AlreadyGrantedPermission()
        {
            var result = false;
            if (!ActivityCompat.ShouldShowRequestPermissionRationale(Activity, Android.Manifest.Permission.AccessFineLocation))
            {
                if ((int)Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.Q)
                {
                    if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) ==
                        Android.Content.PM.Permission.Granted)
                    {
                        result = true;
                    }
                }
                else if (Build.VERSION.SdkInt == BuildVersionCodes.Q)
                {
                    if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) ==
                        Android.Content.PM.Permission.Granted
                        && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessBackgroundLocation) ==
                        Android.Content.PM.Permission.Granted)
                    {
                        result = true;
                    }
                }
                else
                {
                    if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) ==
                       Android.Content.PM.Permission.Granted
                       && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) ==
                       Android.Content.PM.Permission.Granted)
                    {
                        if (_isGPSTrakEnabled)
                        {
                            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessBackgroundLocation) == Android.Content.PM.Permission.Granted)
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Picks what to request by API level: below Q (API 29) one fine-location request, on Q
        /// fine and background together, and from Android 11 a two-step flow. Each branch either
        /// launches a request, whose callback emits later, or emits true at once when nothing is
        /// missing.
        /// </summary>
        private void PromptPermission()
        {
            if ((int)Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.Q)
            {
                _permissionActivityResultLauncher.Launch(Android.Manifest.Permission.AccessFineLocation);
                return;
            }

            if (Build.VERSION.SdkInt == BuildVersionCodes.Q)
            {
                _multiplePermissionActivityResultLauncher.Launch(new string[]
                        {Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessBackgroundLocation});
                return;
            }

            //Android 11 and above
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) ==
                       Android.Content.PM.Permission.Granted
                       && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) ==
                       Android.Content.PM.Permission.Granted)
            {
                // Android 11 and later do not grant background location in the same request as
                // foreground location. So, with tracking on and foreground already held, only
                // background is asked for, and its result arrives in OnPermissionCallback.
                if (_isGPSTrakEnabled)
                {
                    if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessBackgroundLocation) != Android.Content.PM.Permission.Granted)
                    {
                        _permissionActivityResultLauncher.Launch(Android.Manifest.Permission.AccessBackgroundLocation);
                        return;
                    }
                    _permissionGrantedSub.OnNext(true);
                    return;
                }
                _permissionGrantedSub.OnNext(true);
                return;
            }

            // Foreground access is not yet held, so fine and coarse are asked for together;
            // OnMultiplePermissionCallback then decides whether a background request follows.
            _multiplePermissionActivityResultLauncher.Launch(new string[]
                                {Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation});
        }

        public override void OnResume()
        {
            // Hides the action bar while this screen is in front; OnStop shows it again so the
            // following screens get it back.
            _actionBar.Hide();
            base.OnResume();
        }

        public override void OnStop()
        {
            _actionBar.Show();
            base.OnStop();
        }

        /// <summary>
        /// The result of a single-permission launch is emitted as is. That launch is fine location
        /// below Q, or background location on Android 11 and later.
        /// </summary>
        public void OnPermissionCallback(object sender, bool result)
        {
            _permissionGrantedSub.OnNext(result);            
        }

        public void OnMultiplePermissionCallback(object sender, Dictionary<string, bool> results)
        {
            // A null or empty result map emits nothing, so subscribers get no answer from this
            // call.
            if (results.IsNullOrEmpty()) return;

            // With tracking on, Android 11 or later, every foreground permission granted and
            // background still missing, the second step starts and this call emits nothing. The
            // answer then comes through OnPermissionCallback.
            if (_isGPSTrakEnabled && Build.VERSION.SdkInt > BuildVersionCodes.Q && results.All(a => a.Value)
                && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessBackgroundLocation) != Android.Content.PM.Permission.Granted)
            {
                _permissionActivityResultLauncher.Launch(Android.Manifest.Permission.AccessBackgroundLocation);
                return;
            }

            // When location is both required and tracked, every permission must be granted;
            // otherwise one is enough. Example: {fine: false, coarse: true} emits false when both
            // flags are true and true in every other case.
            if(_isLocationRequired && _isGPSTrakEnabled)
            {
                _permissionGrantedSub.OnNext(results.All(a => a.Value));
            }
            else
            {
                _permissionGrantedSub.OnNext(results.Any(a => a.Value));
            }
        }

        public void SetPromptHeaderText(string headerText)
        {
            // Writes go through RunOnUiThread so the presenter can call these setters from any
            // thread, but an attached Activity is required.
            Activity.RunOnUiThread(() =>
            {
                _headerTextView.Text = headerText;
            });
        }

        public void SetPromptBodyText(string bodyText)
        {
            Activity.RunOnUiThread(() =>
            {
                _bodyTextView.Text = bodyText;
            });
        }

        public void SetPromptImageView(PromptType promptType)
        {
        }

        public void SetPromptButtonText(string btnText)
        {
            Activity.RunOnUiThread(() =>
            {
                _askButton.Text = btnText;
            });
        }

        public void DismissView(bool setRoot)
        {
            // With setRoot true, MainActivity is asked to set a null root, and nothing happens
            // under any other host activity. Otherwise the call goes to NavigationHelper.Pop with
            // a count of 1.
            if (setRoot)
            {
                (Activity as MainActivity)?.SetRoot(null);
                return;
            }
            NavigationHelper.Pop(1);
        }

        public override void OnError(string message)
        {
            // Errors appear as an alert titled with the localized error string, shown on the UI
            // thread.
            Activity.RunOnUiThread(() => Dialogs.SimpleAlert(Context, LocalizedStrings.Error, message).Show());
        }


        /// <summary>
        /// Both flags default to false and are read when the user taps and when callbacks arrive.
        /// They steer which permissions PromptPermission and OnMultiplePermissionCallback require,
        /// so set them before the ask button can be tapped.
        /// </summary>
        public void SetLocationVariables(bool isLocationRequired, bool isGPSTrakEnabled)
        {
            _isLocationRequired = isLocationRequired;
            _isGPSTrakEnabled = isGPSTrakEnabled;
        }
        
    }
}
