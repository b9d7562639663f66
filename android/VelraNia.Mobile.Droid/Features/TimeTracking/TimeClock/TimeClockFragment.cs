/*
 * Drives the time clock screen as a passive Android view: user taps, permission results, picked
 * files and map readiness are pushed into Rx subjects for a presenter to observe, and the
 * presenter calls back through public setters that marshal work onto the UI thread. A clock button
 * expands to show a break or clock-out label and collapses again, with the stop button rotating in
 * step. That behaviour runs through one state machine, ChangeStateOfButtonsTo, which resizes the
 * buttons with ExpandCollapseClockInButton. Attachments come from the camera, the gallery or a
 * file picker and return through OnActivityResult as FileSelectionResult batches. A child map
 * fragment reports back through OnMapReady; the map grows and shrinks between two heights when
 * tapped.
 */
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Autofac;
using VelraNia.Locale;
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attachments;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Features.TimeTracking.Notes;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using Google.Android.Material.AppBar;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.FloatingActionButton;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using AndroidX.CoordinatorLayout.Widget;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Square.Picasso;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Animation = Android.Views.Animations.Animation;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.UI.TimeTracking.Notes;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.TimeClock
{
    /// <summary>
    /// Implements the time clock view contract plus the map-ready and map-click callbacks. Public
    /// members are either observable event streams or setters that post to the UI thread. Most
    /// setters use Activity?, so they do nothing while the fragment is detached; ShowTimelineButton
    /// and the inner UI post in SetLocationOnMap call Activity directly and do not.
    /// </summary>
    public class TimeClockFragment : DrivenFragment, ITimeClockView, IOnMapReadyCallback, GoogleMap.IOnMapClickListener
    {
        /// <summary>
        /// Request codes for permissions and activity results; OnActivityResult and
        /// OnRequestPermissionsResult route on these values, so each must stay distinct.
        /// </summary>
        private const int RequestPermissionRequestCode = 1101;
        private const int TakePictureRequestCode = 1102;
        private const int UploadFileRequestCode = 1103;
        private const int OpenGalleryRequestCode = 1104;
        /// <summary>
        /// Tag under which the attachment grid child fragment is placed when LoadAttachments
        /// replaces it.
        /// </summary>
        private const string AttachmentTag = "AttachmentsFragmentDynamic";
        /// <summary>
        /// Passed to AttachmentsGridViewFragment.CreateInstance, so the grid is built with this
        /// value as its individual-attachment click setting.
        /// </summary>
        private const bool EnableClickEventForIndividualAttachment = false;
        /// <summary>
        /// Map container heights in dp, converted with DpToPx. ToggleMapDimensions compares the
        /// current height with both values to choose between the expanded and normal sizes.
        /// </summary>
        private const int MapExpandedHeight = 200;
        private const int MapNormalHeight = 100;
        /// <summary>
        /// Collapsed clock button width in dp. At 480 dpi this becomes 56 * 3.0 = 168 px.
        /// </summary>
        private const int ClockButtonDefaultWidthDp = 56;
        /// <summary>
        /// Camera zoom used by SetLocationOnMap when it centres the map on a position.
        /// </summary>
        private const float ZoomLevel = 10f;
        /// <summary>
        /// Labels shown on the expanded clock button; ExpandCollapseClockInButton also measures
        /// them to find the expanded width.
        /// </summary>
        private const string StartBreakText = "Start Break";
        private const string EndBreakText = "End Break";
        private const string ClockOutText = "Clock Out";

        #region Fields
        /// <summary>
        /// Camera capture target set by TakePicture and read back in AttachCameraResult once the
        /// camera activity returns.
        /// </summary>
        private File _cameraOutputFile;
        private Android.Net.Uri _cameraOutputUri;
        private FrameLayout _mapContainer;
        private FrameLayout _attachmentContainer;
        private AppBarLayout _mapAppBarLayout;
        private TextView _dailyTotalText;
        private TextView _timerText;
        private TextView _statusText;
        private TextView _jobNameText;
        private TextView _readCommentsText;
        private TextView _notesText;
        private TextView _editNotes;
        private TextView _viewAttachmentsLabel;
        private TextView _taskNameTimeClockText;
        private TextView _jobNumber;
        private FloatingActionButton _timelineButton;
        private FloatingActionButton _timelineMainButton;
        private FloatingActionButton _switchButton;
        private FloatingActionButton _stopButton;
        private RelativeLayout _mapRelativeLayout;
        private RelativeLayout _jobColorView;
        private RelativeLayout _buttonInnerLayout;
        private BottomSheetDialog _addAttachmentBottomSheet;
        private View _jobCellView;
        private GoogleMap _map;
        private Animation _backwardAnimForStopButton;
        private Animation _forwardAnimForStopButton;
        private Animation _backwardAnimForPlayPause;

        /// <summary>
        /// One subject per user action. Each is exposed read-only below, and click handlers push
        /// the fragment itself as the value.
        /// </summary>
        private readonly Subject<object> _onPlayPauseTapped = new Subject<object>();
        private readonly Subject<object> _onSwitchTapped = new Subject<object>();
        private readonly Subject<object> _onClockOutTapped = new Subject<object>();
        private readonly Subject<object> _onJobCardTapped = new Subject<object>();
        private readonly Subject<object> _onNotesTapped = new Subject<object>();
        private readonly Subject<object> _onEditNotesTapped = new Subject<object>();
        private readonly Subject<object> _onAddAttachmentTapped = new Subject<object>();
        private readonly Subject<object> _onAttachmentViewTapped = new Subject<object>();
        private readonly Subject<object> _takePictureTapped = new Subject<object>();
        private readonly Subject<object> _addFilesTapped = new Subject<object>();
        private readonly Subject<object> _openGalleryTapped = new Subject<object>();
        /// <summary>
        /// Emits each batch of files chosen from the picker or gallery, or a one-element batch for
        /// a camera photo.
        /// </summary>
        private readonly Subject<IEnumerable<FileSelectionResult>> _onAttachmentAdded = new Subject<IEnumerable<FileSelectionResult>>();
        /// <summary>
        /// Emits true once the Google map is configured in OnMapReady. Map calls such as
        /// SetLocationOnMap need _map, which is set only then.
        /// </summary>
        private readonly Subject<bool> _onMapReady = new Subject<bool>();
        /// <summary>
        /// Carries the result of CheckPermissions: true only when camera, read and write storage
        /// are all granted.
        /// </summary>
        private readonly Subject<bool> _permissionStatusResult = new Subject<bool>();
        private readonly Subject<object> _onHelpTextTapped = new Subject<object>();
        private readonly Subject<object> _onTimelineBtnTapped = new Subject<object>();
        /// <summary>
        /// The expandable clock button. It shows the play or pause icon while collapsed and a text
        /// label while expanded.
        /// </summary>
        private TextView _expandView;
        /// <summary>
        /// Last state requested through ChangeStateOfButtonsTo. The expand-button click uses it to
        /// tell clock-out from play/pause.
        /// </summary>
        private ToButtonState _currentToButtonState;
        /// <summary>
        /// True while the clock button is expanded. It is set in ChangeStateOfButtonsTo and read by
        /// both button click handlers.
        /// </summary>
        private bool _isExpanded = false;
        /// <summary>
        /// Mirrors the last TogglePlayPause value. It picks the pause or play icon and whether
        /// expanding offers Start Break or End Break.
        /// </summary>
        private bool _isClockInState = false;
        /// <summary>
        /// The current child map fragment. SetupMap replaces it and OnStop disposes it.
        /// </summary>
        private SupportMapFragment _supMapFrag;
        /// <summary>
        /// Backing value for _maximumCollapsedLayoutWidth; zero means no width has been recorded
        /// yet.
        /// </summary>
        private int _max;

        /// <summary>
        /// Resolved by ServiceInjector.InjectProperties in OnCreate, so these members are unset
        /// before OnCreate runs.
        /// </summary>
        [Inject]
        private IViewFactory ViewFactory { get; set; }


        [Inject]
        public ReportingService Reporting { get; set; }

        [Inject]
        private IDialogsFactory DialogsFactory { get; set; }

        [Inject]
        private VelraNia.Mobile.Storage.IStorageUtils StorageUtils { get; set; }

        /// <summary>
        /// Targets for the clock button state machine. Reset collapses the button; each other value
        /// expands it with a label.
        /// </summary>
        private enum ToButtonState
        {
            Reset,
            ToStartBreak,
            ToEndBreak,
            ToClockOut
        }

        /// <summary>
        /// Latches the first non-zero width assigned to it and ignores later writes.
        /// ExpandCollapseClockInButton uses it to restore the inner layout to its original width on
        /// collapse. A zero assignment leaves it open for the next call.
        /// </summary>
        private int _maximumCollapsedLayoutWidth
        {
            get => _max;
            set
            {
                if (_max == 0)
                {
                    _max = value;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Read-only views of the subjects, so observers can subscribe but cannot emit.
        /// </summary>
        public IObservable<object> OnPlayPauseTapped => _onPlayPauseTapped;
        public IObservable<object> OnSwitchTapped => _onSwitchTapped;
        public IObservable<object> OnClockOutTapped => _onClockOutTapped;
        public IObservable<object> OnJobCardTapped => _onJobCardTapped;
        public IObservable<object> OnNotesTapped => _onNotesTapped;
        public IObservable<object> OnEditNotesTapped => _onEditNotesTapped;
        public IObservable<object> OnAddAttachmentTapped => _onAddAttachmentTapped;
        public IObservable<object> OnAttachmentViewTapped => _onAttachmentViewTapped;
        public IObservable<object> TakePictureTapped => _takePictureTapped;
        public IObservable<object> AddFilesTapped => _addFilesTapped;
        public IObservable<object> OpenGalleryTapped => _openGalleryTapped;
        public IObservable<IEnumerable<FileSelectionResult>> OnAttachmentAdded => _onAttachmentAdded;
        public IObservable<bool> OnMapReady => _onMapReady;
        public IObservable<bool> PermissionStatusResult => _permissionStatusResult;
        public IObservable<object> OnHelpTextTapped => _onHelpTextTapped;
        public IObservable<object> OnTimelineBtnTapped => _onTimelineBtnTapped;

        /// <summary>
        /// Opens a chooser for any openable file type with multiple selection allowed. The picked
        /// files return in OnActivityResult under UploadFileRequestCode.
        /// </summary>
        public void AddFiles()
        {
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            StartActivityForResult(Intent.CreateChooser(intent, "Select a File"), UploadFileRequestCode);
        }

        /// <summary>
        /// Requests camera and both storage permissions together; the answer arrives in
        /// OnRequestPermissionsResult with RequestPermissionRequestCode.
        /// </summary>
        public void AskPermissionsRequired()
        {
            RequestPermissions(new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage }, RequestPermissionRequestCode);
        }

        /// <summary>
        /// Reports the current grant state through PermissionStatusResult rather than returning it.
        /// Exactly one value is emitted per call.
        /// </summary>
        public void CheckPermissions()
        {
            var write = ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.WriteExternalStorage);
            var read = ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.ReadExternalStorage);
            var camera = ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.Camera);

            if (write == Permission.Granted && read == Permission.Granted && camera == Permission.Granted)
            {
                _permissionStatusResult.OnNext(true);
                return;
            }

            _permissionStatusResult.OnNext(false);
        }

        /// <summary>
        /// Shows attachments in a child grid fragment, or hides the container when there are none.
        /// Exceptions are reported rather than thrown.
        /// </summary>
        public void LoadAttachments(IEnumerable<AttachmentModel> attachments)
        {
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    // Null or empty input hides the container and keeps whatever grid fragment is
                    // already attached.
                    if (attachments.IsNullOrEmpty())
                    {
                        _attachmentContainer.Visibility = ViewStates.Gone;
                        return;
                    };

                    var tmpFragment = AttachmentsGridViewFragment.CreateInstance(attachments, EnableClickEventForIndividualAttachment);
                    _attachmentContainer.Visibility = ViewStates.Visible;
                    // Shares this fragment's subject with the grid, so taps inside it reach the
                    // same OnAttachmentViewTapped stream as the label and container.
                    tmpFragment.AttachmentViewTapSub = _onAttachmentViewTapped;
                    // Replace by container id, so repeated loads swap the grid rather than
                    // stacking new fragments.
                    this.ChildFragmentManager.BeginTransaction().SetTransition((int)FragmentTransit.FragmentOpen)
                        .Replace(Resource.Id.timeclock_attachments_container, tmpFragment, AttachmentTag).Commit();
                }
                catch (Exception e)
                {
                    Reporting.HandledException(e);
                }
            });
        }

        /// <summary>
        /// Disposes the map fragment wrapper when the fragment stops; ShowMap(true) creates a new
        /// one through SetupMap.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            _supMapFrag?.Dispose();
        }

        /// <summary>
        /// Dismisses the attachment sheet and collapses the clock button before pausing.
        /// </summary>
        public override void OnPause()
        {
            HideAttachmentBottomSheet();

            // The reset runs only while the activity window still has focus.
            if (Activity.HasWindowFocus)
            {
                ChangeStateOfButtonsTo(ToButtonState.Reset);
            }

            base.OnPause();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Fills the [Inject] properties. Everything that uses Reporting, ViewFactory,
            // DialogsFactory or StorageUtils depends on this running first.
            ServiceInjector.InjectProperties(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The job card is inflated separately here and attached to its wrapper in OnViewReady.
            // Its text fields are looked up on this view rather than on the fragment layout.
            _jobCellView = inflater.Inflate(Resource.Layout.item_jobcard_cell, container, false);
            return inflater.Inflate(Resource.Layout.fragment_timeclock, container, false);
        }

        /// <summary>
        /// Binds views, adds the job card, builds the attachment sheet, wires click handlers to
        /// subjects, and loads the rotation animations used by the clock button state machine.
        /// </summary>
        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            var addButton = view.FindViewById<ImageButton>(Resource.Id.timeclock_add_attachment_button);
            var jobCellWrapper = view.FindViewById<FrameLayout>(Resource.Id.timeclock_jobcell_card_view);
            var helpText = view.FindViewById<TextView>(Resource.Id.timeclock_help_text);
            _timelineButton = view.FindViewById<FloatingActionButton>(Resource.Id.timeclock_timeline_button);
            _timelineMainButton = view.FindViewById<FloatingActionButton>(Resource.Id.timeclock_timeline_main_button);
            _switchButton = view.FindViewById<FloatingActionButton>(Resource.Id.timeclock_switch_button);
            _stopButton = view.FindViewById<FloatingActionButton>(Resource.Id.timeclock_clockout_button);
            _viewAttachmentsLabel = view.FindViewById<TextView>(Resource.Id.timeclock_view_attachments_label);

            _mapContainer = view.FindViewById<FrameLayout>(Resource.Id.timeclock_map_frame);
            _dailyTotalText = view.FindViewById<TextView>(Resource.Id.timeclock_today_total_text);
            _timerText = view.FindViewById<TextView>(Resource.Id.timeclock_timer_text);
            _statusText = view.FindViewById<TextView>(Resource.Id.timeclock_clockin_status_text);
            _jobNameText = _jobCellView.FindViewById<TextView>(Resource.Id.jobcell_job_name);
            _readCommentsText = _jobCellView.FindViewById<TextView>(Resource.Id.jobcell_read_comments_label);
            _jobColorView = _jobCellView.FindViewById<RelativeLayout>(Resource.Id.jobcell_job_color_view);
            _taskNameTimeClockText = view.FindViewById<TextView>(Resource.Id.timeclock_clockin_task_text);
            _jobNumber = _jobCellView.FindViewById<TextView>(Resource.Id.jobcell_job_number);
            _notesText = view.FindViewById<TextView>(Resource.Id.timeclock_notes);
            _editNotes = view.FindViewById<TextView>(Resource.Id.timeclock_notes_action);
            _buttonInnerLayout = view.FindViewById<RelativeLayout>(Resource.Id.timeclock_button_inner_layout);
            _mapRelativeLayout = view.FindViewById<RelativeLayout>(Resource.Id.timeclock_map_layout);
            _attachmentContainer = view.FindViewById<FrameLayout>(Resource.Id.timeclock_attachments_container);
            _mapAppBarLayout = view.FindViewById<AppBarLayout>(Resource.Id.timeclock_map_appbar_layout);

            // Must run before the job card's listener is set. The job-card fields were already
            // found on _jobCellView itself.
            jobCellWrapper.AddView(_jobCellView);
            // Built here, once per view, so Show and Hide can check IsShowing on an existing
            // dialog.
            SetupAddAttachmentBottomSheet();

            _switchButton.SetOnClickListener(new OnClickListener(_ =>
            {
                _onSwitchTapped.OnNext(this);
            }));

            addButton.SetOnClickListener(new OnClickListener(v =>
            {
                _onAddAttachmentTapped.OnNext(this);
            }));

            _notesText.SetOnClickListener(new OnClickListener(v =>
            {
                _onNotesTapped.OnNext(this);
            }));

            _editNotes.SetOnClickListener(new OnClickListener(v =>
            {
                _onEditNotesTapped.OnNext(this);
            }));

            _jobCellView.SetOnClickListener(new OnClickListener(v =>
            {
                _onJobCardTapped.OnNext(this);
            }));

            // The container and the label both feed the same attachment-view stream.
            _attachmentContainer.SetOnClickListener(new OnClickListener(v =>
            {
                _onAttachmentViewTapped.OnNext(this);
            }));

            _viewAttachmentsLabel.SetOnClickListener(new OnClickListener(v =>
            {
                _onAttachmentViewTapped.OnNext(this);
            }));

            helpText.SetOnClickListener(new OnClickListener(v =>
            {
                _onHelpTextTapped.OnNext(this);
            }));

            // Both timeline buttons emit the same event. Usually only one is visible: ShowMap
            // hides the main one when the map shows, and map expansion hides the other.
            _timelineButton.SetOnClickListener(new OnClickListener(v =>
            {
                _onTimelineBtnTapped.OnNext(this);
            }));

            _timelineMainButton.SetOnClickListener(new OnClickListener(v =>
            {
                _onTimelineBtnTapped.OnNext(this);
            }));

            // The stop button starts with the stop icon. Its backward rotation swaps it to a close
            // icon and its forward rotation restores the stop icon.
            _stopButton.SetImageResource(Resource.Drawable.ic_stop_white_24dp);
            _backwardAnimForStopButton = AnimationUtils.LoadAnimation(Context, Resource.Animation.rotate_backward);
            _backwardAnimForStopButton.SetAnimationListener(GetBackwardAnimationForClockOutButton());
            _forwardAnimForStopButton = AnimationUtils.LoadAnimation(Context, Resource.Animation.rotate_forward_negative_45_to_0_deg);
            _forwardAnimForStopButton.SetAnimationListener(GetForwardAnimationForClockOutButton());
            // The play/pause rotation gets its listener only in the ToClockOut case, where the
            // icon is set.
            _backwardAnimForPlayPause = AnimationUtils.LoadAnimation(Context, Resource.Animation.rotate_backward);

            // Toggles between collapsed and the clock-out prompt. Tapping stop while expanded
            // cancels whatever the button was showing.
            _stopButton.SetOnClickListener(new OnClickListener(v =>
            {
                ChangeStateOfButtonsTo(_isExpanded ? ToButtonState.Reset : ToButtonState.ToClockOut);
            }));

            _expandView = view.FindViewById<TextView>(Resource.Id.timeclock_expand_clock_button);
            _expandView.Background = Context.GetDrawable(Resource.Drawable.rounded_corners_32dp);
            // The clock button does three things. Expanded and not in clock-out, it confirms a
            // play/pause. Expanded in clock-out, it confirms the clock-out. Collapsed, it expands
            // to Start Break when clocked in, otherwise End Break.
            _expandView.SetOnClickListener(new OnClickListener(v =>
            {
                // Confirming emits the event and collapses the button at once; the presenter then
                // updates the icon through TogglePlayPause.
                if (_isExpanded && _currentToButtonState != ToButtonState.ToClockOut)
                {
                    _onPlayPauseTapped.OnNext(this);
                    ChangeStateOfButtonsTo(ToButtonState.Reset);
                }
                else if (_isExpanded && _currentToButtonState == ToButtonState.ToClockOut)
                {
                    // Clock-out is emitted only from the expanded state, so it always takes a stop
                    // tap then a clock button tap.
                    _onClockOutTapped.OnNext(this);
                    ChangeStateOfButtonsTo(ToButtonState.Reset);
                }
                else
                {
                    ChangeStateOfButtonsTo(_isClockInState ? ToButtonState.ToStartBreak : ToButtonState.ToEndBreak);
                }
            }));
        }

        /// <summary>
        /// Routes returning activities by request code. Picker and gallery results share one path;
        /// camera results go through AttachCameraResult. Unknown codes are ignored.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                case TakePictureRequestCode:
                    AttachCameraResult(resultCode);
                    break;
                case UploadFileRequestCode:
                case OpenGalleryRequestCode:
                    {
                        // Cancelled picks emit nothing, so observers see no empty batch.
                        if (resultCode == (int)Result.Ok)
                        {
                            var files = Mobile.Droid.Common.Utils.GetFilesFromIntent(data, StorageUtils);
                            _onAttachmentAdded.OnNext(files);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// After a permission grant, replays the add-attachment tap so the presenter can retry the
        /// flow that asked for permission.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == RequestPermissionRequestCode)
            {
                // All is true on an empty grantResults array as well as when every entry is
                // granted.
                var permitted = grantResults.All(a => a == Permission.Granted);

                if (permitted)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        _onAddAttachmentTapped.OnNext(this);
                    });
                }
            }

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Short messages are shown as a long toast; OnErrorWithHeader shows a titled alert for
        /// messages that need a header.
        /// </summary>
        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        public void OnErrorWithHeader(string header, string body)
        {
            Activity?.RunOnUiThread(() =>
            {
                Mobile.Droid.Common.Dialogs.SimpleAlert(Context, header, body, "Ok").Show();
            });
        }

        /// <summary>
        /// Resolves the attachment index view through the view factory for this clock event and
        /// pushes it onto navigation.
        /// </summary>
        public void OpenAttachmentIndex(int localClockEventId)
        {
            var fragment = ViewFactory.GetView<IAttachmentIndexView>(localClockEventId) as AttachmentIndexFragment;
            NavigationHelper.Push(fragment, "attachment_index", "Attachments");
        }

        /// <summary>
        /// Shows the sheet with the camera, gallery and file options; ShowAttachmentBottomSheet
        /// skips the call if it is already showing.
        /// </summary>
        public void OpenDialogToChooseAttachmentOption()
        {
            Activity?.RunOnUiThread(() =>
            {
                ShowAttachmentBottomSheet();
            });
        }

        /// <summary>
        /// Returns a completed task at once; the gallery result arrives later in OnActivityResult
        /// under OpenGalleryRequestCode.
        /// </summary>
        public Task OpenGallery()
        {
            Activity?.RunOnUiThread(() =>
            {
                HideAttachmentBottomSheet();
                // Picks from external image storage and allows several selections at once.
                var intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                StartActivityForResult(intent, OpenGalleryRequestCode);
            });

            return Task.CompletedTask;
        }

        public void SetDailyTotalText(string dailTotalText)
        {
            Activity?.RunOnUiThread(() =>
            {
                _dailyTotalText.Text = dailTotalText;
            });
        }

        public void SetJobName(string jobName)
        {
            Activity?.RunOnUiThread(() =>
            {
                _jobNameText.Text = jobName;
            });
        }

        /// <summary>
        /// Color.ParseColor throws on a malformed string inside the posted action, which has no
        /// catch here.
        /// </summary>
        public void SetJobColor(string jobColor)
        {
            Activity?.RunOnUiThread(() =>
            {
                _jobColorView.Background = new ColorDrawable(Color.ParseColor(jobColor));
            });
        }

        /// <summary>
        /// A null or empty number hides the field, so the job card shrinks instead of showing a
        /// blank line.
        /// </summary>
        public void SetJobNumber(string jobNumber)
        {
            Activity?.RunOnUiThread(() =>
            {
                _jobNumber.Visibility = string.IsNullOrEmpty(jobNumber) ? ViewStates.Gone : ViewStates.Visible;
                _jobNumber.Text = jobNumber;
            });
        }

        /// <summary>
        /// The label stays visible once set; no method here hides it again.
        /// </summary>
        public void SetReadCommentsText(string readCommentsText)
        {
            Activity?.RunOnUiThread(() =>
            {
                _readCommentsText.Text = readCommentsText;
                _readCommentsText.Visibility = ViewStates.Visible;
            });
        }

        public void SetStatusText(string statusText)
        {
            Activity?.RunOnUiThread(() =>
            {
                _statusText.Text = statusText;
            });
        }

        public void SetTaskName(string taskName)
        {
            Activity?.RunOnUiThread(() =>
            {
                _taskNameTimeClockText.Text = taskName;
            });
        }

        public void SetTimerText(string timerText)
        {
            Activity?.RunOnUiThread(() =>
            {
                _timerText.Text = timerText;
            });
        }

        public void ShowLoadingDialog(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                DialogsFactory.GetDialogs().ShowLoading(message);
            });
        }

        public void HideLoadingDialog()
        {
            Activity?.RunOnUiThread(() =>
            {
                DialogsFactory.GetDialogs().HideLoading();
            });
        }

        /// <summary>
        /// Showing the map rebuilds the map fragment each time and hides the main timeline button;
        /// hiding it reverses both.
        /// </summary>
        public void ShowMap(bool showMap)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (showMap)
                {
                    SetupMap();
                    _mapRelativeLayout.Visibility = ViewStates.Visible;
                    _timelineMainButton.Visibility = ViewStates.Gone;

                    return;
                }

                _mapRelativeLayout.Visibility = ViewStates.Gone;
                _timelineMainButton.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Builds a camera intent that carries its own output target, and keeps the Uri and file so
        /// AttachCameraResult can find the photo. Errors are reported and the task still completes.
        /// </summary>
        public Task TakePicture()
        {
            try
            {
                HideAttachmentBottomSheet();
                var intent = Mobile.Droid.Common.Utils.GetIntentWithFileForOpenCamera(Context);
                // Both values come from extras the helper put on the intent; "output_file" is the
                // serializable File extra read back here.
                _cameraOutputUri = (Android.Net.Uri)intent.GetParcelableExtra(MediaStore.ExtraOutput);
                _cameraOutputFile = (File)intent.GetSerializableExtra("output_file");
                StartActivityForResult(intent, TakePictureRequestCode);
            }
            catch (Exception e)
            {
                Reporting.HandledException(e);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The flag is stored at once, before the UI post, so click handlers running later see the
        /// new state even if the post is delayed.
        /// </summary>
        public void TogglePlayPause(bool isClockInState)
        {
            _isClockInState = isClockInState;
            Activity?.RunOnUiThread(() =>
            {
                // Guards against the fragment detaching between posting and running.
                if (Context != null)
                {
                    var drawableRes = isClockInState ? Resource.Drawable.ic_pause_white_24dp :
                        Resource.Drawable.ic_play_arrow_white_24dp;
                    _expandView?.SetCompoundDrawablesWithIntrinsicBounds(Context.GetDrawable(drawableRes),
                        null, null, null);

                    // The background is tinted by color filter rather than replaced, so the
                    // rounded-corner drawable set in OnViewReady keeps its shape.
                    var bgColorRes = isClockInState ? Resource.Color.timeclock_clock_button_bg :
                        Resource.Color.timeclock_clock_button_bg_on_break;
                    _expandView?.Background.SetColorFilter(new Color(ContextCompat.GetColor(Context, bgColorRes)), PorterDuff.Mode.SrcAtop);
                }
            });
        }

        /// <summary>
        /// Like the read-comments label, this becomes visible on first set and is not hidden again
        /// here.
        /// </summary>
        public void SetViewAttachmentsText(string text)
        {
            Activity?.RunOnUiThread(() =>
            {
                _viewAttachmentsLabel.Visibility = ViewStates.Visible;
                _viewAttachmentsLabel.Text = text;
            });
        }

        /// <summary>
        /// Empty notes hide the notes text but keep the previous text; the action button label is
        /// always updated.
        /// </summary>
        public void SetNotes(string notes, string notesBtnText)
        {
            Activity?.RunOnUiThread(() =>
            {
                _notesText.Visibility = string.IsNullOrEmpty(notes) ? ViewStates.Gone : ViewStates.Visible;

                if (!string.IsNullOrEmpty(notes))
                {
                    _notesText.Text = notes;
                }
                _editNotes.Text = notesBtnText;
            });
        }

        /// <summary>
        /// View and edit both open the same notes edit fragment with the given parameters.
        /// </summary>
        public void OpenNotesView(NotesParams notesParam) 
        {
            OpenNotesFragment(notesParam);
        }

        public void OpenNotesEditView(NotesParams notesParam)
        {
            OpenNotesFragment(notesParam);
        }

        /// <summary>
        /// Animates the clock button's width between its collapsed size and the measured width of
        /// its label. The inner layout is resized so the expanded button can use the space of the
        /// switch button, which is hidden. Clicks are disabled during the animation.
        /// </summary>
        private void ExpandCollapseClockInButton(bool expandTheView, string textToShow)
        {
            // Records the layout width the first time through, which normally happens while
            // collapsed. Later calls leave this value unchanged.
            _maximumCollapsedLayoutWidth = _buttonInnerLayout.Width;

            var startWidth = _expandView.Width;
            // MeasureTextWidth also sets the label as the button text. The first animation
            // callback blanks it, and the second restores textToShow.
            var endWidth = expandTheView ? MeasureTextWidth(textToShow) : DpToPx(ClockButtonDefaultWidthDp);
            var switchButtonViewState = expandTheView ? ViewStates.Gone : ViewStates.Visible;
            var stopButtonAnimation = expandTheView ? _backwardAnimForStopButton : _forwardAnimForStopButton;
            var maximumWidth = _buttonInnerLayout.Width;

            if (expandTheView)
            {
                // Grows the layout by the button's growth, less the switch button and a 16dp gap.
                // Example at 2.75 density: 600 - 147 - 44 + 300 - 154 = 555 px.
                var newWidth = maximumWidth - _switchButton.Width - DpToPx(16) + endWidth - startWidth;
                _buttonInnerLayout.LayoutParameters.Width = newWidth;
            }
            else
            {
                // Collapsing restores the latched width, not the current one.
                _buttonInnerLayout.LayoutParameters.Width = _maximumCollapsedLayoutWidth; ;
            }

            // A 150 ms decelerating int animation drives the button's width, requesting layout on
            // each frame.
            var anima = ValueAnimator.OfInt(startWidth, endWidth);
            anima.AddUpdateListener(new ValueAnimatorUpdateListener(animation =>
            {
                _expandView.LayoutParameters.Width = (int)animation.AnimatedValue;
                _expandView.RequestLayout();
            }));
            // The first callback disables clicks and blanks the text, hides the switch button when
            // expanding, and starts the stop button's rotation.
            anima.AddListener(new ValueAnimatorListener(_ =>
            {
                SetClickableForAnimationButtons(false);
                _buttonInnerLayout.RequestLayout();

                if (expandTheView)
                {
                    _switchButton.Visibility = switchButtonViewState;
                }

                _expandView.Text = string.Empty;
                _stopButton.StartAnimation(stopButtonAnimation);
            }, _ =>
            {
                // The switch button is hidden at the start of an expansion but shown only at the
                // end of a collapse, so it never overlaps the wide button.
                if (!expandTheView)
                {
                    _switchButton.Visibility = switchButtonViewState;
                }

                _expandView.Text = textToShow;
                SetClickableForAnimationButtons(true);
            }));
            // Clicks come back on in the second callback, so taps made during these 150 ms are
            // ignored.
            anima.SetInterpolator(new DecelerateInterpolator());
            anima.SetDuration(150);
            anima.Start();
        }

        /// <summary>
        /// Toggles the clock button and the stop button together, so neither can start a second
        /// transition during an animation.
        /// </summary>
        private void SetClickableForAnimationButtons(bool isClickable)
        {
            _expandView.Clickable = isClickable;
            _stopButton.Clickable = isClickable;
        }

        /// <summary>
        /// Listener for the forward rotation, which returns the stop button to its stop icon. The
        /// first callback checks HasEnded and the third checks HasStarted before swapping the icon
        /// and toggling clicks.
        /// </summary>
        private AnimationListenerAction GetForwardAnimationForClockOutButton()
        {
            return new AnimationListenerAction(_ =>
            {
                if (_stopButton.Animation.HasEnded)
                {
                    SetClickableForAnimationButtons(false);
                    _stopButton.SetImageResource(Resource.Drawable.ic_stop_white_24dp);
                }
            }, _ =>
            {
                return;
            }, _ =>
            {
                if (_stopButton.Animation.HasStarted)
                {
                    _stopButton.SetImageResource(Resource.Drawable.ic_stop_white_24dp);
                    SetClickableForAnimationButtons(true);
                }
            });
        }

        /// <summary>
        /// Same as the forward listener but sets the close icon; it is attached to the backward
        /// rotation used when the button expands.
        /// </summary>
        private AnimationListenerAction GetBackwardAnimationForClockOutButton()
        {
            return new AnimationListenerAction(_ =>
            {
                if (_stopButton.Animation.HasEnded)
                {
                    SetClickableForAnimationButtons(false);
                    _stopButton.SetImageResource(Resource.Drawable.ic_close_white_24dp);
                }
            }, _ =>
            {
                return;
            }, _ =>
            {
                if (_stopButton.Animation.HasStarted)
                {
                    _stopButton.SetImageResource(Resource.Drawable.ic_close_white_24dp);
                    SetClickableForAnimationButtons(true);
                }
            });
        }

        /// <summary>
        /// Sets one icon and disables clicks in the first callback, then sets a second icon and
        /// re-enables clicks in the third. ToClockOut passes the stop icon for both.
        /// </summary>
        private AnimationListenerAction GetAnimationListenerForPlayPauseButton(int startAnimationRes, int endAnimationRes)
        {
            return new AnimationListenerAction(_ =>
            {
                SetClickableForAnimationButtons(false);
                _expandView.SetCompoundDrawablesWithIntrinsicBounds(Context.GetDrawable(startAnimationRes), null, null, null);
            }, _ =>
            {
                return;
            }, _ =>
            {
                _expandView.SetCompoundDrawablesWithIntrinsicBounds(Context.GetDrawable(endAnimationRes), null, null, null);
                SetClickableForAnimationButtons(true);
            });
        }

        /// <summary>
        /// Single entry point for clock button states. It records the target, runs the width
        /// animation, retints the stop button and updates _isExpanded. Every click handler and
        /// OnPause go through here.
        /// </summary>
        private void ChangeStateOfButtonsTo(ToButtonState toButtonState)
        {
            // Stored before animating, so the click handler sees the new target even while the
            // animation runs.
            _currentToButtonState = toButtonState;

            switch (toButtonState)
            {
                case ToButtonState.ToStartBreak:
                    ExpandCollapseClockInButton(true, StartBreakText);
                    ChangeStopButtonColor(false);
                    _isExpanded = true;
                    break;
                case ToButtonState.ToEndBreak:
                    ExpandCollapseClockInButton(true, EndBreakText);
                    ChangeStopButtonColor(false);
                    _isExpanded = true;
                    break;
                case ToButtonState.ToClockOut:
                    ExpandCollapseClockInButton(true, ClockOutText);
                    ChangeStopButtonColor(false);
                    // Clock-out also rotates the clock button and sets the stop icon on it; break
                    // states keep their play or pause icon.
                    _backwardAnimForPlayPause.SetAnimationListener(GetAnimationListenerForPlayPauseButton(Resource.Drawable.ic_stop_white_24dp, Resource.Drawable.ic_stop_white_24dp));
                    _expandView.StartAnimation(_backwardAnimForPlayPause);
                    _isExpanded = true;
                    break;
                case ToButtonState.Reset:
                    // An empty label collapses to the default 56dp width, restores the normal stop
                    // button tint, and sets the icon to match _isClockInState.
                    ExpandCollapseClockInButton(false, string.Empty);
                    ChangeStopButtonColor(true);
                    var resourceDrawable = _isClockInState ? Resource.Drawable.ic_pause_white_24dp :
                        Resource.Drawable.ic_play_arrow_white_24dp;
                    _expandView.SetCompoundDrawablesWithIntrinsicBounds(Context.GetDrawable(resourceDrawable), null, null, null);
                    _isExpanded = false;
                    break;
            }
        }

        /// <summary>
        /// The stop button gets the normal button color when reset and the hint color while the
        /// clock button is expanded.
        /// </summary>
        private void ChangeStopButtonColor(bool isReset)
        {
            var resourceColor = isReset ? Resource.Color.timeclock_clock_button_bg : Resource.Color.hint_detail;

            // A one-entry list keyed on the enabled state.
            int[][] states = new int[][] { new int[] { Android.Resource.Attribute.StateEnabled } };
            int[] colors = new int[] { ContextCompat.GetColor(Context, resourceColor) };
            var colorList = new Android.Content.Res.ColorStateList(states, colors);
            _stopButton.BackgroundTintList = colorList;
        }

        /// <summary>
        /// Called from OnActivityResult for camera results. A successful capture is scanned if
        /// needed and emitted as a one-file batch. A cancelled or failed capture deletes the
        /// prepared output Uri so no empty file is left.
        /// </summary>
        private void AttachCameraResult(int resultCode)
        {
            try
            {
                HideAttachmentBottomSheet();

                if (resultCode == (int)Result.Ok)
                {
                    // The helper may return a different Uri, so the field is replaced before the
                    // file is built from it.
                    _cameraOutputUri = Mobile.Droid.Common.Utils.ScanMediaFromFileIfOldVersion(Context, _cameraOutputFile, _cameraOutputUri);
                    _onAttachmentAdded.OnNext(new[] { Mobile.Droid.Common.Utils.GetFileFromUri(_cameraOutputUri, StorageUtils) });
                    return;
                }

                Mobile.Droid.Common.Utils.DeleteUri(Context, _cameraOutputUri);
            }
            catch (Exception e)
            {
                Reporting.HandledException(e);
            }
        }

        /// <summary>
        /// Inflates the three-option sheet once and maps each option to its own subject. The
        /// options only emit; the presenter decides whether to call TakePicture, OpenGallery or
        /// AddFiles.
        /// </summary>
        private void SetupAddAttachmentBottomSheet()
        {
            try
            {
                var bottomSheetView = LayoutInflater.Inflate(Resource.Layout.bottomsheet_attachment_index_add_options, null);
                var takePictureOption = bottomSheetView.FindViewById<TextView>(Resource.Id.attachment_index_take_picture);
                var openGalleryOption = bottomSheetView.FindViewById<TextView>(Resource.Id.attachment_index_open_gallery);
                var addFilesOption = bottomSheetView.FindViewById<TextView>(Resource.Id.attachment_index_add_files);
                _addAttachmentBottomSheet = new BottomSheetDialog(Context);
                _addAttachmentBottomSheet.SetContentView(bottomSheetView);

                takePictureOption.SetOnClickListener(new OnClickListener(tv =>
                {
                    _takePictureTapped.OnNext(this);
                }));

                openGalleryOption.SetOnClickListener(new OnClickListener(tv =>
                {
                    _openGalleryTapped.OnNext(this);
                }));

                addFilesOption.SetOnClickListener(new OnClickListener(tv =>
                {
                    _addFilesTapped.OnNext(this);
                }));
            }
            catch (Exception e)
            {
                Reporting.HandledException(e);
            }
        }

        /// <summary>
        /// Create is called before Show on every display; the IsShowing check stops it being shown
        /// twice.
        /// </summary>
        private void ShowAttachmentBottomSheet()
        {
            if (!_addAttachmentBottomSheet.IsShowing)
            {
                _addAttachmentBottomSheet.Create();
                _addAttachmentBottomSheet.Show();
            }
        }

        /// <summary>
        /// Called from OnPause and from each attachment action, so the sheet closes before another
        /// activity opens.
        /// </summary>
        private void HideAttachmentBottomSheet()
        {
            if (_addAttachmentBottomSheet.IsShowing)
            {
                _addAttachmentBottomSheet.Dismiss();
            }
        }

        /// <summary>
        /// Resolves the notes view through the view factory and pushes it. The as cast yields null
        /// if the factory returns another type.
        /// </summary>
        private void OpenNotesFragment(NotesParams notesParam) 
        {
            var fragment = ViewFactory.GetView<INotesView>(notesParam) as NotesEditFragment;
            NavigationHelper.Push(fragment, "notes_edit_view", "Notes");
        }

        /// <summary>
        /// Stores the map, routes taps to OnMapClick, enables the my-location layer only when fine
        /// location is granted, and starts in the collapsed mode with gestures off. OnMapReady then
        /// emits true.
        /// </summary>
        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap)
        {
            _map = googleMap;
            _map.SetOnMapClickListener(this);

            if (CheckLocationPermission())
            {
                _map.MyLocationEnabled = true;
            }

            // Gestures and zoom controls stay off until a tap expands the map, so a small map does
            // not take scroll gestures.
            ToggleMapControls(false);
            _map.UiSettings.CompassEnabled = true;
            _map.UiSettings.IndoorLevelPickerEnabled = true;
            _map.UiSettings.MapToolbarEnabled = false;
            _onMapReady.OnNext(true);
        }

        /// <summary>
        /// Switches zoom controls, zoom and scroll gestures and the my-location button together for
        /// the collapsed and expanded modes.
        /// </summary>
        private void ToggleMapControls(bool isEnabled)
        {
            _map.UiSettings.ZoomControlsEnabled = isEnabled;
            _map.UiSettings.ZoomGesturesEnabled = isEnabled;
            _map.UiSettings.ScrollGesturesEnabled = isEnabled;
            _map.UiSettings.MyLocationButtonEnabled = isEnabled;
        }

        /// <summary>
        /// Renders the tooltip layout with the given text into a bitmap for use as a marker icon.
        /// It returns null on failure, and the caller then uses the default marker.
        /// </summary>
        private Bitmap GetTextBitmap(string text)
        {
            try
            {
                var v = LayoutInflater.From(Context).Inflate(Resource.Layout.item_timeclock_map_tooltip_layout, null);
                var textView = v.FindViewById<TextView>(Resource.Id.timeclock_map_tooltip);
                textView.Text = text;

                // Zero measure specs are UNSPECIFIED, so the view reports its natural size and the
                // bitmap fits the text exactly.
                v.Measure(0, 0);
                var b = Bitmap.CreateBitmap(v.MeasuredWidth, v.MeasuredHeight, Bitmap.Config.Argb8888);
                var c = new Canvas(b);
                // Layout must follow Measure with the measured size, or Draw renders a zero-sized
                // view.
                v.Layout(0, 0, v.MeasuredWidth, v.MeasuredHeight);
                v.Draw(c);

                return b;
            }
            catch (Exception e)
            {
                Reporting.HandledException(e);
                return null;
            }
        }

        /// <summary>
        /// Replaces the map frame's child with a new SupportMapFragment and asks it for the map
        /// asynchronously; the answer comes through IOnMapReadyCallback.OnMapReady.
        /// </summary>
        private void SetupMap()
        {
            // The JavaCast calls convert between the Android bindings for the fragment types.
            AndroidX.Fragment.App.Fragment tmpFrag = SupportMapFragment.NewInstance().JavaCast<AndroidX.Fragment.App.Fragment>();
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.timeclock_map_frame, tmpFrag).Commit();
            _supMapFrag = tmpFrag.JavaCast<SupportMapFragment>();
            _supMapFrag.GetMapAsync(this);
        }

        /// <summary>
        /// Centres the map on the coordinates at ZoomLevel and adds a marker only when there is
        /// marker text. The marker is built on a worker task, and the map is changed on the UI
        /// thread.
        /// </summary>
        public void SetLocationOnMap(double latitude, double longitude, string markerText)
        {
            try
            {
                var latlngDefault = new LatLng(latitude, longitude);
                // Built before the task starts, so the camera move uses the same position as the
                // marker.
                var mapUpdate = CameraUpdateFactory.NewLatLngZoom(latlngDefault, ZoomLevel);

                Task.Run(() =>
                {
                    MarkerOptions markerOptions = new MarkerOptions();
                    var setMarker = false;
                    if (!string.IsNullOrEmpty(markerText))
                    {
                        Bitmap tooltipBitmap = GetTextBitmap(markerText);
                        // Text markers use the rendered tooltip bitmap, or the default pin if
                        // rendering failed.
                        var markerDefault = tooltipBitmap != null ? BitmapDescriptorFactory.FromBitmap(tooltipBitmap) : BitmapDescriptorFactory.DefaultMarker();
                        setMarker = true;
                        markerOptions.SetIcon(markerDefault);
                    }

                    markerOptions.SetPosition(latlngDefault);

                    // Marker options are passed to the UI thread because AddMarker and MoveCamera
                    // change the map view.
                    Activity.RunOnUiThread(() =>
                    {
                        _mapContainer.Visibility = ViewStates.Visible;
                        
                        // With empty marker text only the camera moves, and no marker is added.
                        if (setMarker)
                        {
                            _map.AddMarker(markerOptions);
                        }

                        _map.MoveCamera(mapUpdate);
                    });
                });
            }
            catch (Exception e)
            {
                Reporting.HandledException(e);
            }
        }

        /// <summary>
        /// Toggles on map taps by comparing the container height in pixels. At 480 dpi the normal
        /// size is 300 px: that is below 600 px, so the map expands. At 600 px it is not below 600
        /// but is above 300, so the map collapses.
        /// </summary>
        private void ToggleMapDimensions()
        {
            if (_mapContainer.LayoutParameters.Height < DpToPx(MapExpandedHeight))
            {
                SetMapDimensionsToExpanded();
                _timelineButton.Visibility = ViewStates.Gone;
            }
            else if (_mapContainer.LayoutParameters.Height > DpToPx(MapNormalHeight))
            {
                // The small timeline button is shown only with the collapsed map; expanding hides
                // it so it does not cover the larger map.
                SetMapDimensionsToDefault();
                _timelineButton.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Collapsed mode: the app bar gets no drag callback, the container is 100dp, and map
        /// controls are off.
        /// </summary>
        private void SetMapDimensionsToDefault()
        {
            SetScrollBehavior(false);
            _mapContainer.LayoutParameters.Height = DpToPx(MapNormalHeight);
            ToggleMapControls(false);
            _mapContainer.RequestLayout();
        }

        /// <summary>
        /// Expanded mode: the app bar gets MapDragBehaviorCallback, the container is 200dp, and
        /// zoom and scroll are on.
        /// </summary>
        private void SetMapDimensionsToExpanded()
        {
            SetScrollBehavior(true);
            _mapContainer.LayoutParameters.Height = DpToPx(MapExpandedHeight);
            ToggleMapControls(true);
            _mapContainer.RequestLayout();
        }

        /// <summary>
        /// Every map tap flips between the two sizes.
        /// </summary>
        public void OnMapClick(LatLng point)
        {
            ToggleMapDimensions();
        }

        /// <summary>
        /// Returns an existing map to its collapsed size on resume. Before the map is ready nothing
        /// changes, since ToggleMapControls needs _map.
        /// </summary>
        public override void OnResume()
        {
            if (_map != null)
                SetMapDimensionsToDefault();
            base.OnResume();
        }

        /// <summary>
        /// Posts through Activity without a null check, so it expects the fragment to be attached.
        /// </summary>
        public void ShowTimelineButton(bool show)
        {
            Activity.RunOnUiThread(() =>
            {
                _timelineButton.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>
        /// Installs a new AppBarLayout.Behavior each time. The drag callback is
        /// MapDragBehaviorCallback when setBehavior is true and null otherwise.
        /// </summary>
        private void SetScrollBehavior(bool setBehavior)
        {
            var param = (CoordinatorLayout.LayoutParams)_mapAppBarLayout.LayoutParameters;
            var behavior = new AppBarLayout.Behavior();
            behavior.SetDragCallback(setBehavior ? new MapDragBehaviorCallback() : null);
            param.Behavior = behavior;
        }

        /// <summary>
        /// Decides whether OnMapReady turns on the my-location layer.
        /// </summary>
        private bool CheckLocationPermission()
        {
            return ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted;
        }

        /// <summary>
        /// Converts dp to pixels using density dpi over the 160 dpi baseline, rounded. Example:
        /// 16dp at 440 dpi gives 16 * 2.75 = 44 px.
        /// </summary>
        private int DpToPx(int dp)
        {
            return (int)Math.Round(dp * ((int)Context.Resources.DisplayMetrics.DensityDpi / 160f), 0);
        }

        /// <summary>
        /// Measures the clock button's natural width with the given text. This also leaves that
        /// text on the button.
        /// </summary>
        private int MeasureTextWidth(string text)
        {
            _expandView.Text = text;
            _expandView.Measure(0, 0);
            return _expandView.MeasuredWidth;
        }
        #endregion
    }
}
