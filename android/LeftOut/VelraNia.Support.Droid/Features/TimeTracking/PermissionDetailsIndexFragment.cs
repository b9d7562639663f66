/*
 * Explains why location access is needed and asks the user for it. Text and button labels come in
 * through the IPermissionDetailsView setters. SetPrivacyPolicy and SetLocationVariables only store
 * values, which SetPermissionBodyText and the permission result read later. The ask button either
 * reports false right away, when Android says a rationale should be shown, or requests fine
 * location, plus background location on API 29 and later. The answer is emitted on
 * PermissionGrantedObs. The action bar is hidden while this screen is resumed and shown again when
 * it stops.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.FloatingActionButton;

using AlertDialog = Android.App.AlertDialog;
using Dialog = Android.App.Dialog;
using Uri = Android.Net.Uri;

namespace VelraNia.Support.Droid.Features.TimeTracking
{
    public class PermissionDetailsIndexFragment : DrivenFragment, IPermissionDetailsView
    {
        /// <summary>
        /// Tags the permission request; OnRequestPermissionsResult ignores results that carry any
        /// other code.
        /// </summary>
        private const int FineLocationRequestCode = 25;

        private const string VelraNiaSettingsDialogTitle = "VelraNia Would Like to Access Your Location";
        private const string VelraNiaSettingsDialogMessage = "You must open the VelraNia Settings App Info and grant permission to access location.";
        /// <summary>
        /// Used from API 29, where background location, shown to the user as "Allow all the time",
        /// is requested too.
        /// </summary>
        private const string VelraNiaSettingsDialogMessageAPI29 = "You must open the VelraNia Settings App Info and grant the \"Allow all the time\" location permission.";
        private const string VelraNiaSettingsDialogOkButton = "VelraNia Settings";

        private readonly Subject<object> _cancelTpdSub = new Subject<object>();
        private readonly Subject<object> _askPermTpdSub = new Subject<object>();
        private readonly Subject<PermissionType> _permTypeSub = new Subject<PermissionType>();
        private readonly Subject<bool> _permGrantedObs = new Subject<bool>();
        /// <summary>
        /// These three are filled by SetPrivacyPolicy and read by SetPermissionBodyText, so they
        /// must be set before the body text if the link is to be styled.
        /// </summary>
        private string _privacyPolicyUrl = string.Empty;
        private string _privacyPolicyLink = string.Empty;
        private string _privacyPolicyText = string.Empty;

        private TextView _headerTextView;
        private TextView _bodyTextView;
        private TextView _bottomTextView;
        private Button _askPermBtn;
        private Button _cancelBtn;
        private FloatingActionButton _backBtn;
        private AndroidX.AppCompat.App.ActionBar _actionBar;

        /// <summary>
        /// Both are set by SetLocationVariables; only when both are true must every requested
        /// permission be granted.
        /// </summary>
        private bool _isLocationRequired;
        private bool _isGPSTrakEnabled;

        public IObservable<object> CancelTapped => _cancelTpdSub;
        public IObservable<object> AskPermissionTapped => _askPermTpdSub;
        public IObservable<PermissionType> PermissionTypeToDisplay => _permTypeSub;
        public IObservable<bool> PermissionGrantedObs => _permGrantedObs;
        public IObservable<object> PermissionViewDidDisappearObs => new Subject<object>();
        public IObservable<object> PermissionPageDisposeObs => new Subject<object>();

        [Inject]
        public IAndroidNavigationFactory NavigationFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection must run before NavigationFactory is used by the buttons and by
            // DismissView.
            ServiceInjector.InjectProperties(this);

            return inflater.Inflate(Resource.Layout.fragment_timetracking_permission_details, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // The cast expects an AppCompatActivity; the action bar is kept so OnResume and OnStop
            // can hide and show it.
            var activity = Activity as AppCompatActivity;
            _actionBar = activity.SupportActionBar;

            _headerTextView = view.FindViewById<TextView>(Resource.Id.permission_details_header_text_view);
            _bodyTextView = view.FindViewById<TextView>(Resource.Id.permission_details_body_text_view);
            _bottomTextView = view.FindViewById<TextView>(Resource.Id.permission_bottom_body_text_view);
            _askPermBtn = view.FindViewById<Button>(Resource.Id.permission_details_ask_perm_btn);
            _cancelBtn = view.FindViewById<Button>(Resource.Id.permission_details_cancel_btn);
            _backBtn = view.FindViewById<FloatingActionButton>(Resource.Id.permission_details_back_btn);

            _askPermBtn.SetOnClickListener(new OnClickListener(v =>
            {
                // When Android wants a rationale shown, which typically follows an earlier denial,
                // no request is made and false is emitted at once.
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, Manifest.Permission.AccessFineLocation))
                {
                    _permGrantedObs.OnNext(false);
                }
                else
                {
                    // Below API 29 only fine location is requested; from API 29 the background
                    // permission is added to the same request, so one result carries both.
                    if ((int)Build.VERSION.SdkInt < 29)
                    {
                        RequestPermissions(new[]
                        {
                            Manifest.Permission.AccessFineLocation
                        }, FineLocationRequestCode);
                    }
                    else
                    {
                        RequestPermissions(new[]
                        {
                            Manifest.Permission.AccessFineLocation,
                            Manifest.Permission.AccessBackgroundLocation
                        }, FineLocationRequestCode);
                    }
                }
            }));

            _cancelBtn.SetOnClickListener(new OnClickListener(v =>
            {
                _cancelTpdSub.OnNext(this);
            }));

            _backBtn.SetOnClickListener(new OnClickListener(v =>
            {
                // Nothing happens if there is no navigation.
                NavigationFactory.GetNavigation()?.Pop(1);
            }));
        }

        public override void OnResume()
        {
            // Hidden on every resume; OnStop shows it again.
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
                // With both flags true, every result must be granted: for example, [Granted,
                // Denied] on API 29 gives false, while the any rule gives true. For an empty
                // result array, All yields true and Any yields false.
                if (_isLocationRequired && _isGPSTrakEnabled)
                {
                    _permGrantedObs.OnNext(grantResults.All(x => x == Permission.Granted));
                }
                else
                {
                    _permGrantedObs.OnNext(grantResults.Any(x => x == Permission.Granted));
                }
            }
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                // Posted to the UI thread because OnError may be called from elsewhere.
                Dialogs.SimpleAlert(Context, "Error", message, "Ok").Show();
            });
        }

        public void DismissView(bool setRoot)
        {
            // True replaces the navigation root with null, and false pops just this screen; both
            // do nothing when no navigation exists.
            if (setRoot)
            {
                NavigationFactory.GetNavigation()?.SetRoot(null);
            }
            else
            {
                NavigationFactory.GetNavigation()?.Pop(1);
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
                // The label that fills {0} matches the system dialog's wording: "Allow" up to API
                // 28 and "Allow all the time" from API 29.
                var myAppName = "Allow";
                if ((int)Build.VERSION.SdkInt > 28)
                {
                    myAppName = "Allow all the time";
                }
                // bodyText is a format string in which {0} receives the label and {1} receives the
                // privacy text; a placeholder above {1} makes Format throw. For example, "Choose
                // {0}. {1}" on API 30 with the text "Read our privacy policy" becomes "Choose
                // Allow all the time. Read our privacy policy".
                var formattedText = string.Format(bodyText, myAppName, _privacyPolicyText);
                var spannableString = new SpannableStringBuilder(formattedText);

                // Only the first occurrence of the label is bolded.
                var index = formattedText.IndexOf(myAppName);
                if (index >= 0)
                {
                    spannableString.SetSpan(new StyleSpan(TypefaceStyle.Bold), index, index + myAppName.Length, SpanTypes.ExclusiveExclusive);
                }

                // The link is searched for in the formatted text, so it has to appear there,
                // normally as part of the privacy text; for example, the link "privacy policy"
                // inside "Read our privacy policy" is bolded and made tappable.
                if (!_privacyPolicyText.IsNullOrEmpty())
                {
                    index = formattedText.IndexOf(_privacyPolicyLink);
                    if (index >= 0)
                    {
                        spannableString.SetSpan(new StyleSpan(TypefaceStyle.Bold), index, index + _privacyPolicyLink.Length, SpanTypes.ExclusiveExclusive);
                        // The URL span opens the privacy URL on tap, which works only because
                        // LinkMovementMethod is set below.
                        spannableString.SetSpan(new URLSpan(_privacyPolicyUrl), index, index + _privacyPolicyLink.Length, SpanTypes.ExclusiveExclusive);
                    }
                }

                _bodyTextView.SetText(spannableString, TextView.BufferType.Spannable);
                _bodyTextView.MovementMethod = LinkMovementMethod.Instance;
            });
        }

        public void SetPermissionButtonText(string btnText)
        {
            Activity.RunOnUiThread(() =>
            {
                _askPermBtn.Text = btnText;
            });
        }

        public void ShowCancelButton(bool show)
        {
            Activity.RunOnUiThread(() =>
            {
                if (show)
                {
                    _cancelBtn.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Invisible rather than Gone, so the button keeps its space and the layout
                    // does not shift.
                    _cancelBtn.Visibility = ViewStates.Invisible;
                }
            });
        }

        public void SetCancelBtnText(string cancelTxt)
        {
            Activity.RunOnUiThread(() =>
            {
                _cancelBtn.Text = cancelTxt;
            });
        }

        public void ShowSettingsDialog()
        {
            // The message matches the permissions requested: plain location access below API 29,
            // "Allow all the time" from API 29.
            var settingsDialogMessage = (int)Build.VERSION.SdkInt < 29
                ? VelraNiaSettingsDialogMessage
                : VelraNiaSettingsDialogMessageAPI29;

            Dialogs.SimpleConfirm(Context, VelraNiaSettingsDialogTitle,
                    settingsDialogMessage,
                    VelraNiaSettingsDialogOkButton, () =>
                    {
                        // Opens the system App Info screen for this package as a new task, then
                        // pops this screen so the user returns to the previous one.
                        var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Uri.FromParts("package", Context.PackageName, null));
                        intent.AddFlags(ActivityFlags.NewTask);
                        StartActivity(intent);
                        NavigationFactory.GetNavigation()?.Pop(1);
                    }, "Cancel").Show();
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

        public void SetBottomTextView(string bottomTextViewString)
        {
            Activity.RunOnUiThread(() =>
            {
                _bottomTextView.Text = bottomTextViewString;
            });
        }

        /// <summary>
        /// Values are only stored here and take effect on the next SetPermissionBodyText call.
        /// </summary>
        public void SetPrivacyPolicy(string url, string link, string text)
        {
            _privacyPolicyUrl = url;
            _privacyPolicyLink = link;
            _privacyPolicyText = text;
        }

        /// <summary>
        /// Read when the permission result arrives, to choose between the all-granted and
        /// any-granted rules.
        /// </summary>
        public void SetLocationVariables(bool isLocationRequired, bool isGPSTrakEnabled)
        {
            _isLocationRequired = isLocationRequired;
            _isGPSTrakEnabled = isGPSTrakEnabled;
        }
    }
}
