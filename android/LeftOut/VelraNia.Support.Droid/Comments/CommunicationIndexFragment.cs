/*
 * Hosts a tabbed set of communication child fragments and a row of action buttons as a passive
 * view. User input leaves through Rx subjects exposed as observables, while a driver pushes state
 * in through SetViewData, SelectTab and SelectChildViewElement. SetViewData builds the tabs, shows
 * the chosen child through SetCurrentItem and creates or rewires buttons. ToggleButtons then shows
 * only the buttons mapped to the current tab's name. Attachment options in a bottom sheet emit
 * taps; the driver calls TakePicture, OpenGallery or AddFiles, and OnActivityResult matches each
 * result by request code and emits the picked files on OnAttachmentAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Tabs;
using Java.IO;
using Serilog;
using Fragment = AndroidX.Fragment.App.Fragment;
using IView = VelraNia.Mobile.Views.IView;

namespace VelraNia.Support.Droid.Comments
{
    public class CommunicationIndexFragment : DrivenFragment, ICommunicationIndexView, TabLayout.IOnTabSelectedListener,
        ViewPager.IOnPageChangeListener
    {
        /// <summary>
        /// Request codes tell OnActivityResult which launched activity a result belongs to, so they
        /// must stay distinct; the permission code goes to RequestPermissions.
        /// </summary>
        private const int RequestPermissionRequestCode = 1101;
        private const int TakePictureRequestCode       = 1102;
        private const int UploadFileRequestCode        = 1103;
        private const int OpenGalleryRequestCode       = 1104;
        
        
        private TabLayout _tabsControl;
        private ViewGroup _buttonsContainer;
        private LinearLayout _buttonsLayout;
        private BottomSheetDialog _addAttachmentBottomSheet;

        /// <summary>
        /// Each subject is fed from a UI callback and exposed below only as an IObservable, so
        /// subscribers can listen but cannot push values.
        /// </summary>
        private readonly Subject<int> _onTabTapped = new Subject<int>();
        private readonly Subject<string> _onButtonTapped = new Subject<string>();
        private readonly Subject<int> _onViewHorizontallyScrolled = new Subject<int>();
        private readonly Subject<Object> _takePicTapSub = new Subject<Object>();
        private readonly Subject<Object> _addFilesTapSub = new Subject<Object>();
        private readonly Subject<Object> _openGalleryTapSub = new Subject<Object>();
        private readonly Subject<IEnumerable<FileSelectionResult>> _onAttachmentAddedSub = new Subject<IEnumerable<FileSelectionResult>>();
        private readonly Subject<bool> _permStatusResSub = new Subject<bool>();
  
        /// <summary>
        /// Model from the latest SetViewData call; while it is null, most methods below do nothing.
        /// </summary>
        private ICommunicationIndexViewsModel _data;
        /// <summary>
        /// Used both as a TabMapping key in SetCurrentItem and as an index matched against Tabs in
        /// ToggleButtons.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Caches child fragments by the tag built in SetCurrentItem, so each tab's fragment is
        /// added once and afterwards only shown or hidden.
        /// </summary>
        private Dictionary<string, Fragment> _childFragDictionary = new Dictionary<string, Fragment>();
        /// <summary>
        /// A selection requested before any data arrived is parked here and replayed, then cleared,
        /// at the end of SetViewData.
        /// </summary>
        private Type _selectedType;
        private Object _selectedRecord;
        
        /// <summary>
        /// Camera target saved by TakePicture and read back by AttachCameraResult when the camera
        /// returns.
        /// </summary>
        private File _file;
        private Android.Net.Uri _cameraOutputUri;
        
        [Inject] private IAndroidNavigationFactory _navigationFactory { get; set; }
        [Inject] private ReportingService Reporting { get; set; }
        [Inject]  private IDialogsFactory DialogsFactory { get; set; }


        /// <summary>
        /// Last item passed to SetCurrentItem; GetEnterAnimation compares against it.
        /// </summary>
        private int _prevItem;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // Injection runs before base.OnCreate, so the [Inject] members are already set when
            // base lifecycle code runs.
            this.InjectProperties();
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_communication_index, container, false);

            return view;
        }

        /// <summary>
        /// Registering as tab listener routes taps to OnTabSelected and OnTabReselected; the bottom
        /// sheet is built once here, and the show and hide helpers depend on it.
        /// </summary>
        protected override void OnViewReady(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _tabsControl = view.FindViewById<TabLayout>(Resource.Id.communication_tabs);
            _buttonsContainer = view.FindViewById<ViewGroup>(Resource.Id.communication_buttons_container);
            _buttonsLayout = view.FindViewById<LinearLayout>(Resource.Id.communication_buttons_layout);
            _tabsControl.AddOnTabSelectedListener(this);
            
            SetupAddAttachmentBottomSheet();
        }

        public IObservable<int> OnTabTapped => _onTabTapped;

        public IObservable<string> OnButtonTapped => _onButtonTapped;

        public IObservable<int> OnViewHorizontallyScrolled => _onViewHorizontallyScrolled;
        public IObservable<object> TakePictureTapped => _takePicTapSub;
        public IObservable<object> AddFilesTapped => _addFilesTapSub;
        public IObservable<object> OpenGalleryTapped => _openGalleryTapSub;

        public IObservable<IEnumerable<FileSelectionResult>> OnAttachmentAdded =>
            _onAttachmentAddedSub;

        public IObservable<bool> PermissionStatusResult => _permStatusResSub;

        /// <summary>
        /// Camera results are handled apart because the camera writes to a URI chosen beforehand;
        /// upload and gallery read files from the result intent. Cancelled picks emit nothing, and
        /// unknown codes are ignored.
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
                    if (resultCode == (int) Result.Ok)
                    {
                        var files = Utils.GetFilesFromIntent(data);

                        _onAttachmentAddedSub.OnNext(files);
                    }

                    break;
            }
        }

        /// <summary>
        /// Walks Views counting positions; the first view whose runtime type equals type exactly
        /// and that implements ICommunicationChildView becomes the current page and receives the
        /// record. Example: Views [A, B, C] with type B gives page 1. Without data the request is
        /// stored and false is returned.
        /// </summary>
        public bool SelectChildViewElement(Type type, object record)
        {
            if (_data?.Views != null)
            {
                int idx = 0;

                foreach (var view in _data.Views)
                {
                    if (type == view.GetType())
                    {
                        if (view is ICommunicationChildView childView)
                        {
                            _currentPage = idx;

                            SetCurrentItem(_currentPage);

                            childView.SelectElement(record);

                            return true;
                        }
                    }

                    idx++;
                }
            }
            else
            {
                _selectedType = type;
                _selectedRecord = record;
            }

            return false;
        }

        /// <summary>
        /// Succeeds only when idx is a TabMapping key; the loop amounts to a key lookup. It then
        /// shows that child and refreshes the buttons.
        /// </summary>
        public bool SelectTab(int idx)
        {
            if (_data != null)
            {
                foreach (var key in _data.TabMapping.Keys)
                {
                    if (key == idx)
                    {
                        _currentPage = key;

                        SetCurrentItem(_currentPage);

                        ToggleButtons();

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// With null data only the field is cleared and nothing is rebuilt. Tabs are re-added at
        /// their key positions; the last entry marked IsSelected becomes current, and if none is
        /// marked, the previous _currentPage is kept. The result is always true.
        /// </summary>
        public bool SetViewData(ICommunicationIndexViewsModel data)
        {
            _data = data;

            if (_data != null)
            {
                // Clearing first keeps repeated calls from stacking duplicate tabs.
                _tabsControl.RemoveAllTabs();

                foreach (var (key, value) in _data.TabMapping)
                {
                    var idx = key;
                    var comm = value;

                    _tabsControl.AddTab(_tabsControl.NewTab().SetText(comm.Name), idx, comm.IsSelected);

                    if (comm.IsSelected)
                    {
                        _currentPage = idx;
                    }
                }

                SetCurrentItem(_currentPage);
                
                var vMargins = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.spacing_large);

                var hPadding = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.spacing_extralarge);

                // Shared by every new button: wrap width, match height, and the large spacing as
                // margin on all four sides.
                var layoutParams = new LinearLayout.LayoutParams(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.MatchParent);

                layoutParams.SetMargins(vMargins, vMargins, vMargins, vMargins);

                // Existing buttons are keyed by their text, so repeated calls reuse them instead
                // of adding duplicates; Add throws if two children share a text.
                var currentButtons = new Dictionary<string, Button>();

                for (var c = 0; c < _buttonsContainer.ChildCount; c++)
                {
                    if (_buttonsContainer.GetChildAt(c) is Button btn)
                    {
                        currentButtons.Add(btn.Text, btn);
                    }
                }

                foreach (var button in _data.Buttons)
                {
                    if (!currentButtons.ContainsKey(button.Text))
                    {
                        // New buttons start Gone and ToggleButtons decides their visibility; their
                        // default look matches the first-button styling there.
                        var tmp = new Button(Context)
                        {
                                Text = button.Text,
                                Visibility = ViewStates.Gone
                        };
                        
                        tmp.SetTextColor(Utils.GetResourceColor(Context, Resource.Color.secondary));
                        tmp.BackgroundTintList = ContextCompat.GetColorStateList(Context, Resource.Color.primary);
                        tmp.SetBackgroundResource(Resource.Drawable.rounded_corners_extralarge);
                        tmp.SetPadding(hPadding, 0, hPadding, 0);

                        if ("plus".Equals(button.IconText))
                        {
                            tmp.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_add_white_24dp, 0, 0, 0);
                        }

                        // The button text, not a position, is emitted, so text is the identity
                        // subscribers see.
                        tmp.SetOnClickListener(new OnClickListener(view =>
                        {
                            if (view is Button b)
                            {
                                _onButtonTapped.OnNext(b.Text);
                            }
                        }));

                        _buttonsContainer.AddView(tmp, layoutParams);
                    }
                    else
                    {
                        // Reused buttons get a fresh listener; a view keeps only one click
                        // listener, so this replaces the old one.
                        currentButtons[button.Text]
                            .SetOnClickListener(new OnClickListener(view =>
                            {
                                if (view is Button b)
                                {
                                    _onButtonTapped.OnNext(b.Text);
                                }
                            }));
                    }
                }

                ToggleButtons();

                // Replays a parked selection now that Views exist; both values must be non-null,
                // and clearing them makes the replay happen once.
                if (_selectedType != null && _selectedRecord != null)
                {
                    SelectChildViewElement(_selectedType, _selectedRecord);

                    _selectedType = null;
                    _selectedRecord = null;
                }
            }

            return true;
        }

        /// <summary>
        /// The tag joins item, parent tag and own tag, e.g. item 2, parent "main", tag "comm" gives
        /// "2_main_comm". Every other visible child is hidden in its own back-stack transaction,
        /// then the target is added the first time or shown from the cache.
        /// </summary>
        private void SetCurrentItem(int currentItem)
        {
            if (_data != null)
            {
                var childTag = $"{currentItem}_{ParentFragment.Tag}_{Tag}";

                var oldFragments = ChildFragmentManager.Fragments.Where(a => 
                        a.IsVisible && 
                        a.Tag != childTag)
                    .ToList();

                if (!oldFragments.IsNullOrEmpty())
                {
                    foreach (var oldFragment in oldFragments)
                    {
                        ChildFragmentManager
                            .BeginTransaction()
                            .Hide(oldFragment)
                            .AddToBackStack(oldFragment.Tag.ToString())
                            .Commit();
                    }
                }

                var newFragment = _data.TabMapping[currentItem].View as Fragment;

                if (!_childFragDictionary.ContainsKey(childTag))
                {
                    // RetainInstance keeps the cached child object across configuration changes,
                    // so the dictionary entry keeps pointing at the live fragment.
                    newFragment.RetainInstance = true;

                    _childFragDictionary.Add(childTag, newFragment);

                    ChildFragmentManager
                        .BeginTransaction()
                        .Add(Resource.Id.communication_views, newFragment, childTag)
                        .AddToBackStack(childTag)
                        .Commit();
                }
                else
                {
                    ChildFragmentManager
                        .BeginTransaction()
                        .Show(_childFragDictionary[childTag])
                        .Commit();
                }
                
                
                // Recorded for GetEnterAnimation.
                _prevItem = currentItem;
            }
        }

        /// <summary>
        /// Moving to a higher item enters from the right; lower or equal enters from the left.
        /// Example: previous 1, current 3 gives enter_from_right.
        /// </summary>
        private int GetEnterAnimation(int currentItem)
        {
            if (_prevItem < currentItem)
            {
                return Resource.Animation.enter_from_right;
            }

            return Resource.Animation.enter_from_left;
        }

        /// <summary>
        /// A ViewGroup replaces the button container for later SetViewData and ToggleButtons calls,
        /// and the built-in layout collapses to zero height and hides. Buttons built earlier stay
        /// in the old container, other objects are ignored, and the result is always true.
        /// </summary>
        public bool SetButtonView(object buttonObject)
        {
            if (buttonObject is ViewGroup viewGroup)
            {
                _buttonsContainer = viewGroup;
                _buttonsLayout.LayoutParameters.Height = 0;
                _buttonsLayout.Visibility = ViewStates.Gone;
            }

            return true;
        }

        /// <summary>
        /// Marshalled to the UI thread; with no Activity attached, nothing is shown.
        /// </summary>
        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        /// <summary>
        /// The view reaches Push as null if it is not a DrivenFragment; with no navigation
        /// available nothing happens.
        /// </summary>
        public void NavigateToView(IView view, string tag, string title)
        {
            _navigationFactory.GetNavigation()?.Push(view as DrivenFragment, tag, title);
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        /// <summary>
        /// Pager position becomes the current page before the buttons refresh and the position is
        /// emitted.
        /// </summary>
        public void OnPageSelected(int position)
        {
            _currentPage = position;

            ToggleButtons();

            _onViewHorizontallyScrolled.OnNext(position);
        }
        
        /// <summary>
        /// A reselect only emits the position and leaves the shown child as it is.
        /// </summary>
        public void OnTabReselected(TabLayout.Tab tab)
        {
            _onTabTapped.OnNext(tab.Position);
        }

        /// <summary>
        /// Tab text is matched against Tabs to find the page index, and with no match the previous
        /// page stays. The emitted value is the tab position, not the mapped index.
        /// </summary>
        public void OnTabSelected(TabLayout.Tab tab)
        {
            if (_data != null)
            {
                foreach (var (text, idx) in _data.Tabs)
                {
                    if (text == tab.Text)
                    {
                        _currentPage = idx;
                    }
                }
            }

            ToggleButtons();

            SetCurrentItem(_currentPage);

            _onTabTapped.OnNext(tab.Position);
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {
        }

        /// <summary>
        /// The current tab name comes from Tabs, the last match winning and staying empty if none
        /// matches. For each ButtonMapping entry with that name, model buttons are shown only if
        /// listed. The first Button child, visible or not, gets primary background and white icon;
        /// later ones get inverted colours. Example: [Add, Reply] with only Reply listed hides Add
        /// and styles Reply inverted.
        /// </summary>
        private void ToggleButtons()
        {
            if (_data != null)
            {
                var currentThread = string.Empty;

                foreach (var (name, idx) in _data.Tabs)
                {
                    if (idx == _currentPage)
                    {
                        currentThread = name;
                    }
                }

                var buttonTexts = _data.Buttons.Select(a => a.Text).ToHashSet();

                // IconText chooses the icon, with "plus" adding the add icon; ToDictionary throws
                // on duplicate button texts.
                var buttonColors = _data.Buttons.ToDictionary(a => a.Text, a => a.IconText);

                var firstVisibleSet = false;

                foreach (var (mappingText, buttonTextStrings) in _data.ButtonMapping)
                {
                    if (currentThread == mappingText)
                    {
                        for (var c = 0; c < _buttonsContainer.ChildCount; c++)
                        {
                            if (_buttonsContainer.GetChildAt(c) is Button btn)
                            {
                                if (buttonTexts.Contains(btn.Text))
                                {
                                    btn.Visibility = buttonTextStrings.Contains(btn.Text)
                                        ? ViewStates.Visible
                                        : ViewStates.Gone;

                                    var color = buttonColors.ContainsKey(btn.Text) ? buttonColors[btn.Text] : string.Empty;

                                    if (firstVisibleSet)
                                    {
                                        if ("plus".Equals(color))
                                        {
                                            btn.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_add_blue_dark_24dp, 0, 0, 0);
                                        }
                                        btn.SetTextColor(Utils.GetResourceColor(Context, Resource.Color.primary));
                                        btn.BackgroundTintList = ContextCompat.GetColorStateList(Context, Resource.Color.secondary);
                                    }
                                    else
                                    {
                                        if ("plus".Equals(color))
                                        {
                                            btn.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.ic_add_white_24dp, 0, 0, 0);
                                        }
                                        btn.SetTextColor(Utils.GetResourceColor(Context, Resource.Color.secondary));
                                        btn.BackgroundTintList = ContextCompat.GetColorStateList(Context, Resource.Color.primary);
                                    }
                                }

                                firstVisibleSet = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The sheet is shown on the UI thread, and its options feed the three tap subjects.
        /// </summary>
        public void OpenDialogToChooseAttachmentOption()
        {
            Activity.RunOnUiThread(() =>
            {
                ShowAttachmentBottomSheet();
            });
        }

        /// <summary>
        /// The camera intent from Utils carries its output file and URI as extras, which are kept
        /// for AttachCameraResult. Failures are reported rather than thrown, and the task is
        /// already complete on return.
        /// </summary>
        public Task TakePicture()
        {
            try { 
                HideAttachmentBottomSheet();

                var cameraIntent = Utils.GetIntentWithFileForOpenCamera(Context);

                _file = (File) cameraIntent.GetSerializableExtra("output_file");
                _cameraOutputUri = (Android.Net.Uri) cameraIntent.GetParcelableExtra("output");

                StartActivityForResult(cameraIntent, TakePictureRequestCode);
            } 
            catch (Exception ex)
            {
                Reporting.HandledException(ex);
            }
            
            return Task.CompletedTask;
        }

        public void ShowLoading(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                DialogsFactory.GetDialogs().ShowLoading(message);
            });
        }

        /// <summary>
        /// Any MIME type, openable documents only, with multiple selection allowed; the chooser
        /// result arrives under UploadFileRequestCode.
        /// </summary>
        public void AddFiles()
        {
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*")
                .AddCategory(Intent.CategoryOpenable)
                .PutExtra(Intent.ExtraAllowMultiple, true);

            StartActivityForResult(Intent.CreateChooser(intent, "Select a File"), UploadFileRequestCode);
        }

        public void HideLoading()
        {
            Activity.RunOnUiThread(() => { DialogsFactory.GetDialogs().HideLoading(); });
        }

        /// <summary>
        /// The launch is posted to the UI thread, so the completed task may return before the
        /// gallery opens.
        /// </summary>
        public Task OpenGallery()
        {
            Activity.RunOnUiThread(() =>
            {
                HideAttachmentBottomSheet();
                var intent = new Intent(Intent.ActionPick,
                    MediaStore.Images.Media.ExternalContentUri);
                intent.PutExtra(Intent.ExtraAllowMultiple, true);

                StartActivityForResult(intent, OpenGalleryRequestCode);    
            });
            
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// The outcome arrives through the fragment's permission result callback, not from this
        /// method.
        /// </summary>
        public void AskPermissionsRequired()
        {
            var permissions = new[]
            {
                Android.Manifest.Permission.Camera,
                Android.Manifest.Permission.WriteExternalStorage,
                Android.Manifest.Permission.ReadExternalStorage
            };
            RequestPermissions(permissions, RequestPermissionRequestCode);
        }

        /// <summary>
        /// Write storage counts as granted from Android 11 and read storage from Android 13, so on
        /// 13 and above only the camera decides. Exactly one value is emitted per call.
        /// </summary>
        public void CheckPermissions()
        {
            var writeExternalStoragePermission = Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.R ? Permission.Granted : ContextCompat.CheckSelfPermission(
                Context,
                Android.Manifest.Permission.WriteExternalStorage);
            
            var readExternalStoragePermission = Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Tiramisu ? Permission.Granted : ContextCompat.CheckSelfPermission(
                Context,
                Android.Manifest.Permission.ReadExternalStorage);

            var cameraPermission =
                ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.Camera);

            if (writeExternalStoragePermission == Permission.Granted &&
                readExternalStoragePermission == Permission.Granted &&
                cameraPermission == Permission.Granted)
            {
                _permStatusResSub.OnNext(true);
                return;
            }
            
            _permStatusResSub.OnNext(false);
        }

        public void OnErrorWithHeader(string header, string body)
        {
            Activity.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, header, body, "Ok")
                    .Show();
            });
        }
        
        /// <summary>
        /// The guard keeps a visible sheet from being created and shown again.
        /// </summary>
        private void ShowAttachmentBottomSheet()
        {
            if(!_addAttachmentBottomSheet.IsShowing)
            {   
                _addAttachmentBottomSheet.Create();
                _addAttachmentBottomSheet.Show();
            }
        }

        private void HideAttachmentBottomSheet()
        {
            if (_addAttachmentBottomSheet.IsShowing)
            {
                _addAttachmentBottomSheet.Dismiss();
            }
        }
        
        /// <summary>
        /// Each option emits this fragment as its payload; the subscriber then calls the matching
        /// method. Setup failures are reported, not thrown.
        /// </summary>
        private void SetupAddAttachmentBottomSheet()
        {
            try
            {
                var sheetView = LayoutInflater.Inflate(Resource.Layout.bottomsheet_attachment_index_add_options, null);

                var takePictureView =
                    sheetView.FindViewById<TextView>(Resource.Id.attachment_index_take_picture);
                var openGalleryView =
                    sheetView.FindViewById<TextView>(Resource.Id.attachment_index_open_gallery);
                var addFilesView =
                    sheetView.FindViewById<TextView>(Resource.Id.attachment_index_add_files);

                _addAttachmentBottomSheet = new BottomSheetDialog(Context);
                _addAttachmentBottomSheet.SetContentView(sheetView);

                takePictureView.SetOnClickListener(new OnClickListener(tv =>
                    {
                        _takePicTapSub.OnNext(this);
                    })
                );
                
                openGalleryView.SetOnClickListener(new OnClickListener(tv =>
                    {
                        _openGalleryTapSub.OnNext(this);
                    })
                );
                
                addFilesView.SetOnClickListener(new OnClickListener(tv =>
                    {
                        _addFilesTapSub.OnNext(this);
                    })
                );
                
            }
            catch (Exception ex)
            {
                Reporting.HandledException(ex);
            }
        }
        
        /// <summary>
        /// On cancel the pre-created output is deleted so no empty entry remains. On success Utils
        /// may swap the URI after a media scan on older versions, and a one-item list is emitted.
        /// </summary>
        private void AttachCameraResult(int resultCode)
        {
            try
            { 
                HideAttachmentBottomSheet();

                if (resultCode != (int) Result.Ok)
                {
                    Utils.DeleteUri(Context, _cameraOutputUri);
                    return;
                }

                _cameraOutputUri = Utils.ScanMediaFromFileIfOldVersion(Context, _file, _cameraOutputUri);

                var attachmentResult = new List<FileSelectionResult>()
                {
                    Utils.GetFileFromUri(_cameraOutputUri)
                };
                
                _onAttachmentAddedSub.OnNext(attachmentResult);
            }
            catch (Exception ex)
            {
                Reporting.HandledException(ex);
            }
        }
    }
}
