/*
 * Shows an explanation screen for location access and runs the runtime permission request. A
 * presenter drives it through the view interface: it sets the header, body, button and learn-more
 * texts, shows or hides buttons, and sets the two location flags, and most of these updates are
 * posted to the UI thread. Taps leave through observables. The ask button either requests the
 * location permissions still denied or emits a result on PermissionGrantedObs directly, and the
 * learn-more button emits on LearnMoreTapped. Results of a system request return through
 * OnRequestPermissionsResult and are reduced to one boolean on the same observable.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Fragment.App;
using VelraNia;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.Views;
using Google.Android.Material.FloatingActionButton;
using Newtonsoft.Json;
using static Android.Views.ViewTreeObserver;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    public class PermissionDetailsIndexFragment : DrivenFragment, IPermissionDetailsView
    {
        private TextView _headerTextView;
        private TextView _bodyTextView;
        private Button _askPermBtn;
        private Button _learnMoreBtn;
        private FloatingActionButton _backBtn;
        /// <summary>
        /// Assigned in OnViewReady and used by OnResume and OnStop, so the view must be ready
        /// before the fragment resumes.
        /// </summary>
        private AndroidX.AppCompat.App.ActionBar _actionBar;
        /// <summary>
        /// Tags the requests made here so that OnRequestPermissionsResult reacts only to their
        /// results.
        /// </summary>
        private const int FineLocationRequestCode = 25;
        /// <summary>
        /// Both flags are set only by SetLocationVariables. Until then they stay false, so the ask
        /// button skips the background-location step, and a result counts as granted when any
        /// single permission is granted.
        /// </summary>
        private bool _isLocationRequired;
        private bool _isGPSTrakEnabled;

        /// <summary>
        /// Filled by ServiceInjector in OnCreateView; ShowLearnMoreView reads the link from it.
        /// </summary>
        [Inject] private Mobile.Domain.Configuration _configuration { get; set; }

        private readonly Subject<object> _learnMoreTpdSub = new Subject<object>();
        public IObservable<object> LearnMoreTapped => _learnMoreTpdSub;
        private readonly Subject<object> _askPermTpdSub = new Subject<object>();
        public IObservable<object> AskPermissionTapped => _askPermTpdSub;

        private readonly Subject<PermissionType> _permTypeSub = new Subject<PermissionType>();
        public IObservable<PermissionType> PermissionTypeToDisplay => _permTypeSub;

        /// <summary>
        /// Carries the outcome of the ask flow. It emits false when a rationale should be shown,
        /// true when nothing is left to request, or the combined result of a system request.
        /// </summary>
        private readonly Subject<bool> _permGrantedObs = new Subject<bool>();
        public IObservable<bool> PermissionGrantedObs => _permGrantedObs;

        public IObservable<object> PermissionViewDidDisappearObs => new Subject<object>();
        public IObservable<object> PermissionPageDisposeObs => new Subject<object>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection runs before the layout is inflated, so _configuration is set for the rest
            // of the fragment's life.
            ServiceInjector.InjectProperties(this);
            return inflater.Inflate(Resource.Layout.permission_details_fragment, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // The host must be an AppCompatActivity, since its support action bar is read on the
            // next line.
            var parentActivity = Activity as AppCompatActivity;
            _actionBar = parentActivity.SupportActionBar;

            _headerTextView = view.FindViewById<TextView>(Resource.Id.permMsgHeader);
            _bodyTextView = view.FindViewById<TextView>(Resource.Id.permMsgBody);
            _askPermBtn = view.FindViewById<Button>(Resource.Id.permMsgSettingsBtn);
            _learnMoreBtn = view.FindViewById<Button>(Resource.Id.permMsgLearnMoreBtn);
            _backBtn = view.FindViewById<FloatingActionButton>(Resource.Id.permMsgBackBtn);

            _askPermBtn.SetOnClickListener(new OnClickListener(v =>
            {
                // When the system reports that a rationale should be shown for fine location, no
                // request is made. False is emitted so the presenter can respond, for example with
                // ShowSettingsDialog.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, Manifest.Permission.AccessFineLocation))
                {
                    _permGrantedObs.OnNext(false);
                }
                else
                {
                    // At API 29 and lower, fine, coarse and background location go into a single
                    // request, and only the ones not yet granted are asked for. Example: with fine
                    // and coarse granted and background denied, the request contains background
                    // alone.
                    if ((int)Android.OS.Build.VERSION.SdkInt <= 29)
                    {
                        var permissions = new String[] {
                            Manifest.Permission.AccessFineLocation,
                            Manifest.Permission.AccessCoarseLocation,
                            Manifest.Permission.AccessBackgroundLocation
                          };

                        var deniedPermissions = PermissionHelper.FilterForDeniedSelfCheckPermissions(Context, permissions);

                        if (!deniedPermissions.IsNullOrEmpty())
                        {
                            RequestPermissions(deniedPermissions.ToArray(), FineLocationRequestCode);
                        }
                        else
                        {
                            _permGrantedObs.OnNext(true);
                        }
                    }
                    else
                    {
                        // Above API 29, only fine and coarse location are checked here. Background
                        // location is handled in a separate step that is reached only once both
                        // are granted.
                        var permissions = new String[] {
                            Manifest.Permission.AccessFineLocation,
                            Manifest.Permission.AccessCoarseLocation
                        };

                        var deniedPermissions = PermissionHelper.FilterForDeniedSelfCheckPermissions(Context, permissions);

                        if (!deniedPermissions.IsNullOrEmpty())
                        {
                            RequestPermissions(deniedPermissions.ToArray(), FineLocationRequestCode);
                        }
                        else
                        {
                            // With GPS trak disabled, holding fine and coarse location is enough,
                            // and true is emitted without asking for background access.
                            if (_isGPSTrakEnabled)
                            {
                                // Background location is requested on its own here. On these
                                // versions, reaching this request takes a second tap after the
                                // foreground permissions have been granted.
                                permissions = new String[] { Manifest.Permission.AccessBackgroundLocation };
                                deniedPermissions = PermissionHelper.FilterForDeniedSelfCheckPermissions(Context, permissions);
                                if (!deniedPermissions.IsNullOrEmpty())
                                {
                                    RequestPermissions(deniedPermissions.ToArray(), FineLocationRequestCode);
                                }
                                else
                                {
                                    _permGrantedObs.OnNext(true);
                                }
                            }
                            else
                            {
                                _permGrantedObs.OnNext(true);
                            }
                        }
                    }

                }
            }));

            _learnMoreBtn.SetOnClickListener(new OnClickListener(v =>
            {
                _learnMoreTpdSub.OnNext(this);
            }));

            _backBtn.SetOnClickListener(new OnClickListener(v =>
            {
                // Leaves this screen by popping one entry from the navigation stack.
                NavigationHelper.Pop(1);
            }));
        }

        public override void OnResume()
        {
            // The action bar is hidden while this screen is resumed and shown again in OnStop, so
            // the host's bar returns when the user leaves.
            _actionBar.Hide();
            base.OnResume();
        }

        public override void OnStop()
        {
            _actionBar.Show();
            base.OnStop();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == FineLocationRequestCode)
            {
                // With both flags set, every requested permission must be granted; otherwise a
                // single grant is enough. Example: results [Granted, Denied] emit false in the
                // first case and true in the second. An empty results array emits true under All
                // and false under Any.
                if (_isLocationRequired && _isGPSTrakEnabled)
                {
                    _permGrantedObs.OnNext(grantResults.All(a => a == Permission.Granted));
                }
                else
                {
                    _permGrantedObs.OnNext(grantResults.Any(a => a == Permission.Granted));
                }
            }
        }

        public override void OnError(string message)
        {
            // The alert is run through RunOnUiThread, so OnError can be called from a background
            // thread.
            Activity.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(
                                  Context,
                                  LocalizedStrings.Error,
                                  message).Show();
            });
        }

        public void DismissView(bool setRoot)
        {
            // When setRoot is true, the host is asked to reset to its root screen, and nothing
            // happens if the host is not a MainActivity. When setRoot is false, one screen is
            // popped.
            if (setRoot)
            {
                if (Activity is MainActivity mainActivity)
                {
                    mainActivity.SetRoot();
                }
            }
            else
            {
                NavigationHelper.Pop(1);
            }
        }

        public void SetPermissionHeaderText(string headerText)
        {
            Activity.RunOnUiThread(() =>
            {
                _headerTextView.Text = headerText;
            });
        }

        public void SetPermissionBodyText(string bodyText)
        {
            Activity.RunOnUiThread(() =>
            {
                // These phrases are matched case-sensitively, and only their first occurrence gets
                // bold, so a localized text that does not contain them exactly stays unstyled.
                var text = "always allow";
                var boldText = "location";
                var precBoldText = "precise location";

                var androidString = LocalizedStrings.ToClockInEnableLocationAccessForVelraNia;

                // The builder starts from the text as passed. It is replaced below only when that
                // text is swapped for the precise-location string.
                var content = new SpannableStringBuilder(bodyText);

                // Special styling applies only when bodyText equals the localized location-access
                // string exactly. Above API 30 the text is swapped for the precise-location
                // string, with "precise location" in bold. At API 30 and below, "location" is
                // bolded in the original text.
                if (androidString == bodyText)
                {
                    if ((int)Android.OS.Build.VERSION.SdkInt > 30)
                    {
                        bodyText = LocalizedStrings.ToClockInEnablePreciseLocationAccessForVelraNia;
                        content = new SpannableStringBuilder(bodyText);
                        int sStart3 = bodyText.IndexOf(precBoldText);

                        if (sStart3 >= 0)
                        {
                            // ExclusiveExclusive keeps the bold span from growing when text is
                            // inserted at either of its edges.
                            content.SetSpan(new StyleSpan(TypefaceStyle.Bold), sStart3, sStart3 + precBoldText.Length, SpanTypes.ExclusiveExclusive);
                        }
                    }
                    else
                    {
                        int sStart2 = bodyText.IndexOf(boldText);

                        if (sStart2 >= 0)
                        {
                            content.SetSpan(new StyleSpan(TypefaceStyle.Bold), sStart2, sStart2 + boldText.Length, SpanTypes.ExclusiveExclusive);
                        }
                    }
                }

                // This runs for every body text after any swap, so "always allow" is found in
                // whichever text is finally shown. Example: for "Tap always allow", IndexOf
                // returns 4 and the span covers characters 4 up to 16.
                int sStart = bodyText.IndexOf(text);

                if (sStart >= 0)
                {
                    content.SetSpan(new StyleSpan(TypefaceStyle.Bold), sStart, sStart + text.Length, SpanTypes.ExclusiveExclusive);
                }

                _bodyTextView.SetText(content, TextView.BufferType.Spannable);
                // LinkMovementMethod lets any clickable spans in the body text respond to taps.
                _bodyTextView.MovementMethod = LinkMovementMethod.Instance;
            });
        }

        public void SetPermissionButtonText(string btnText)
        {
            Activity.RunOnUiThread(() =>
            {
                // Above API 30 the button always shows the precise-location label, and the passed
                // text is ignored.
                _askPermBtn.Text = (int)Android.OS.Build.VERSION.SdkInt > 30 ? LocalizedStrings.SharePreciseLocation : btnText;
            });
        }

        public void ShowLearnMoreButton(bool show)
        {
            Activity.RunOnUiThread(() =>
            {
                if (show)
                {
                    _learnMoreBtn.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Invisible rather than Gone keeps the button's space in the layout, so the
                    // rest of the screen does not shift.
                    _learnMoreBtn.Visibility = ViewStates.Invisible;
                }
            });
        }

        public void SetLearnMoreBtnText(string learnMoreTxt)
        {
            Activity.RunOnUiThread(() =>
            {
                _learnMoreBtn.Text = learnMoreTxt;
            });
        }

        public void ShowSettingsDialog()
        {
            // API 28 and below get the general location message. API 29 and up get the message
            // that asks for the allow-all-the-time option.
            var settingsMsg = (int)Android.OS.Build.VERSION.SdkInt < 29 ? LocalizedStrings.YouMustOpenTheVelraNiaSettingsAppInfoAndGrantPermissionToAccessLocation : LocalizedStrings.YouMustOpenTheVelraNiaSettingsAppInforAndGrantTheAllowAllTheTimeLocationPermission;
            Dialogs.SimpleConfirm(
                Context,
                LocalizedStrings.VelraNiaWouldLikeToAccessYourLocation,
                settingsMsg,
                LocalizedStrings.VelraNiaSettings,
                () =>
                {
                    // The confirm action opens this app's details page in system settings, then
                    // pops this screen. NoHistory and ExcludeFromRecents keep the settings page
                    // out of the back stack and the recent-apps list.
                    var i = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.FromParts("package", Context.PackageName, null));
                    i.AddFlags(ActivityFlags.NewTask);
                    i.AddFlags(ActivityFlags.NoHistory);
                    i.AddFlags(ActivityFlags.ExcludeFromRecents);
                    StartActivity(i);
                    NavigationHelper.Pop(1);
                }).Show();
        }

        public void ShowBackButton(bool showBackButton)
        {
            Activity.RunOnUiThread(() =>
            {
                if (showBackButton)
                {
                    _backBtn.Show();
                }
                else
                {
                    _backBtn.Hide();
                }
            });
        }

        /// <summary>
        /// Call this before the ask button can be used. The flags decide whether background
        /// location is requested above API 29 and how grant results are combined.
        /// </summary>
        public void SetLocationVariables(bool isLocationRequired, bool isGPSTrakEnabled)
        {
            _isLocationRequired = isLocationRequired;
            _isGPSTrakEnabled = isGPSTrakEnabled;
        }
        public void ShowLearnMoreView()
        {
            // The link comes from the injected configuration, and the intent uses the same three
            // flags as the settings intent in ShowSettingsDialog.
            var uri = Android.Net.Uri.Parse(_configuration.UnderstandingGpsLink);
            var intent = new Intent(Intent.ActionView, uri);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.NoHistory);
            intent.AddFlags(ActivityFlags.ExcludeFromRecents);
            StartActivity(intent);
        }
    }
}
