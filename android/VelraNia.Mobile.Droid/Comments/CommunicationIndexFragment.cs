/*
 * Hosts a tabbed communication screen. SetViewData builds tabs from the model's TabMapping, shows
 * one child fragment per tab inside a container, and creates or reuses action buttons whose
 * visibility and style follow the selected tab. User actions are pushed out through Rx subjects
 * that callers subscribe to: tab taps, button taps, attachment choices, picked files and
 * permission results. Callers in turn invoke methods such as TakePicture, AddFiles or OpenGallery.
 * _currentPage is shared state: tab selection, SelectTab and SelectChildViewElement set it, and
 * SetCurrentItem and ToggleButtons read it. Activity result launchers are registered in
 * OnCreateView and the attachment bottom sheet is built in OnViewReady, so both must happen before
 * any attachment method is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Text;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using VelraNia.Mobile.Views;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Tabs;
using Java.Lang;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Droid.Helpers;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommunicationIndexFragment : DrivenFragment, ICommunicationIndexView, IQuoteCommunicationIndexView,
        TabLayout.IOnTabSelectedListener, ViewPager.IOnPageChangeListener
    {
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IDialogsFactory _dialogsFactory { get; set; }
        [Inject] private IStorageUtils _storageUtils { get; set; }
        private FrameLayout _communicationView;
        private TabLayout _tabsControl;
        private ViewGroup _buttonsContainer;
        private LinearLayout _buttonsLayout;
        private BottomSheetDialog _addAttachmentBottomSheet;
        /// <summary>
        /// Model set by SetViewData; while it is null, every tab, button and page method returns
        /// without touching the UI.
        /// </summary>
        private ICommunicationIndexViewsModel _data;
        /// <summary>
        /// Key into _data.TabMapping for the shown tab, not necessarily the TabLayout position.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Pending selection saved by SelectChildViewElement when no views are loaded yet;
        /// SetViewData replays it and then clears both fields.
        /// </summary>
        private Type _selectedType;
        private object _selectedRecord;
        /// <summary>
        /// Camera output file and URI captured in TakePicture and read back in
        /// OnTakePictureCallback, so a picture result is only meaningful after TakePicture has run.
        /// </summary>
        private Java.IO.File _file;
        private Android.Net.Uri _cameraOutputUri;
        /// <summary>
        /// Stored by SetTabControlBackgroundColor and applied in OnViewReady, so it has to be set
        /// before the view is ready to take effect.
        /// </summary>
        private Android.Graphics.Color? tabBackgroundColor;

        /// <summary>
        /// Each subject is fed from UI callbacks and exposed read-only through the matching
        /// IObservable property below.
        /// </summary>
        private readonly Subject<int> _onTabTapped = new Subject<int>();
        private readonly Subject<string> _onButtonTapped = new Subject<string>();
        private readonly Subject<int> _onViewHorizontallyScrolled = new Subject<int>();
        private readonly Subject<object> _takePicTapSub = new Subject<object>();
        private readonly Subject<object> _addFilesTapSub = new Subject<object>();
        private readonly Subject<object> _openGalleryTapSub = new Subject<object>();
        private readonly Subject<IEnumerable<FileSelectionResult>> _onAttachmentAddedSub = new Subject<IEnumerable<FileSelectionResult>>();
        private readonly Subject<bool> _permStatusResSub = new Subject<bool>();

        /// <summary>
        /// Child fragments already added to ChildFragmentManager, keyed by the tag built in
        /// SetCurrentItem, so revisiting a tab shows the existing fragment instead of adding
        /// another.
        /// </summary>
        private readonly Dictionary<string, AndroidX.Fragment.App.Fragment> _childFragDictionary = new Dictionary<string, AndroidX.Fragment.App.Fragment>();
        /// <summary>
        /// Set once SetButtonView supplies an external button container; after that ToggleButtons
        /// stops resizing the communication view and the built-in buttons layout.
        /// </summary>
        private bool _customView;

        public IObservable<int> OnTabTapped => _onTabTapped;
        public IObservable<string> OnButtonTapped => _onButtonTapped;
        public IObservable<int> OnViewHorizontallyScrolled => _onViewHorizontallyScrolled;

        public IObservable<object> TakePictureTapped => _takePicTapSub;
        public IObservable<object> AddFilesTapped => _addFilesTapSub;
        public IObservable<object> OpenGalleryTapped => _openGalleryTapSub;
        public IObservable<IEnumerable<FileSelectionResult>> OnAttachmentAdded => _onAttachmentAddedSub;
        public IObservable<bool> PermissionStatusResult => _permStatusResSub;

        private AndroidX.Activity.Result.ActivityResultLauncher _multiplePermissionActivityResultLauncher;
        private AndroidX.Activity.Result.ActivityResultLauncher _uploadFileActivityResultLauncher;
        private AndroidX.Activity.Result.ActivityResultLauncher _takePictureActivityResultLauncher;

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Fills the [Inject] properties before the base OnCreate runs, so the reporting,
            // dialog and storage services are set before later lifecycle callbacks use them.
            this.InjectProperties();
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The launchers are registered again on each view creation; each routes its result to
            // the matching callback below.
            _multiplePermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnMultiplePermissionCallback);
            _uploadFileActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnUploadFileCallback);
            _takePictureActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnTakePictureCallback);
            return inflater.Inflate(Resource.Layout.fragment_communication_index, container, false);
        }

        /// <summary>
        /// Handles the camera result. On any result other than OK, the URI prepared by TakePicture
        /// is deleted so no empty entry is left behind. On success, the URI is refreshed from the
        /// file through Utils.ScanMediaFromFileIfOldVersion and emitted as a single attachment.
        /// </summary>
        private void OnTakePictureCallback(object sender, ActivityResult activityResult)
        {
            try
            {
                HideAttachmentBottomSheet();
                if (activityResult.ResultCode != (int)Result.Ok)
                {
                    Utils.DeleteUri(Context, _cameraOutputUri);
                    return;
                }
                _cameraOutputUri = Utils.ScanMediaFromFileIfOldVersion(Context, _file, _cameraOutputUri);
                _onAttachmentAddedSub.OnNext(new[] { Utils.GetFileFromUri(_cameraOutputUri, _storageUtils) });
            }
            catch (System.Exception ex)
            {
                // Failures are reported and swallowed, so OnAttachmentAdded simply does not emit.
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Handles results of both AddFiles and OpenGallery, which share this launcher. A cancelled
        /// picker emits nothing; otherwise all files found in the result intent are emitted in one
        /// batch.
        /// </summary>
        private void OnUploadFileCallback(object sender, ActivityResult activityResult)
        {
            if (activityResult.ResultCode != (int)Result.Ok)
                return;
            var files = Utils.GetFilesFromIntent(activityResult.Data, _storageUtils);
            _onAttachmentAddedSub.OnNext(files);
        }

        /// <summary>
        /// Emits true only when at least one permission came back and every one was granted. For
        /// example, camera granted and storage denied gives false, and an empty result also gives
        /// false.
        /// </summary>
        private void OnMultiplePermissionCallback(object sender, Dictionary<string, bool> results)
        {
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                this.Activity.RunOnUiThread(() =>
                {
                    _permStatusResSub.OnNext(true);
                });
            }
            else
            {
                this.Activity.RunOnUiThread(() =>
                {
                    _permStatusResSub.OnNext(false);
                });
            }
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            _communicationView = view.FindViewById<FrameLayout>(Resource.Id.container);
            _tabsControl = view.FindViewById<TabLayout>(Resource.Id.tabsControl);
            _buttonsContainer = view.FindViewById<ViewGroup>(Resource.Id.buttonsContainer);
            _buttonsLayout = view.FindViewById<LinearLayout>(Resource.Id.buttonsLayout);
            // This fragment is its own tab listener, so tab taps reach OnTabSelected and
            // OnTabReselected below.
            _tabsControl.AddOnTabSelectedListener(this);
            if (this.tabBackgroundColor != null)
                _tabsControl.SetBackgroundColor(this.tabBackgroundColor.Value);
            // Builds the attachment bottom sheet here; ShowAttachmentBottomSheet has no null check
            // and relies on this having run.
            SetupAddAttachmentBottomSheet();
        }

        public void SetTabControlBackgroundColor(Android.Graphics.Color color)
        {
            this.tabBackgroundColor = color;
        }

        /// <summary>
        /// Switches to the first child view whose runtime type equals type and asks it to select
        /// record. The page index used is that view's position in _data.Views, and SetCurrentItem
        /// treats it as a TabMapping key. Returns false when no view matches or the match is not an
        /// ICommunicationChildView. When views are not loaded yet, the request is stored and
        /// replayed by SetViewData.
        /// </summary>
        public bool SelectChildViewElement(Type type, object record)
        {
            if (_data?.Views != null)
            {
                var i = 0;
                foreach (var childView in _data.Views)
                {
                    if (type == childView.GetType())
                    {
                        if (childView is ICommunicationChildView communicationChildView)
                        {
                            _currentPage = i;
                            SetCurrentItem(_currentPage);
                            communicationChildView.SelectElement(record);
                            return true;
                        }
                    }
                    i++;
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
        /// Selects the tab only if idx is an existing TabMapping key. It then shows its fragment
        /// and refreshes the buttons; otherwise it returns false and nothing changes.
        /// </summary>
        public bool SelectTab(int idx)
        {
            if (_data != null)
                foreach (var tab in _data.TabMapping.Keys)
                {
                    if (tab != idx) continue;
                    _currentPage = tab;
                    SetCurrentItem(_currentPage);
                    ToggleButtons();
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Rebuilds the tabs from TabMapping, using each key as the tab position. The last tab
        /// flagged IsSelected becomes _currentPage; if none is flagged, the previous _currentPage
        /// is shown. Then buttons are synchronised with _data.Buttons by text: a missing one is
        /// created hidden, an existing one only gets a new click listener. Always returns true, and
        /// a null model just clears _data.
        /// </summary>
        public bool SetViewData(ICommunicationIndexViewsModel data)
        {
            _data = data;
            if (_data != null)
            {
                _tabsControl.RemoveAllTabs();
                foreach (var (key, communicationTab) in _data.TabMapping)
                {
                    _tabsControl.AddTab(_tabsControl.NewTab().SetText(communicationTab.Name), key, communicationTab.IsSelected);
                    if (communicationTab.IsSelected)
                    {
                        _currentPage = key;
                    }
                }
                SetCurrentItem(_currentPage);
                // Sizes are read as pixel values; the same dimension, font and colour resources
                // are applied again in ToggleButtons, which restyles buttons per tab.
                var margin = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.communication_button_margin);
                var buttonLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                buttonLp.SetMargins(margin, margin, margin, margin);
                var buttonMinHeight = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.submit_btn_height);
                var buttonPadding = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.pad);
                var buttonFonts = ResourcesCompat.GetFont(Context, Resource.Font.avenir);
                var buttonFontSize = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.communication_buttons_font_size);
                var unselectedColor = Utils.GetResourceColor(Context, Resource.Color.white);
                // Existing buttons are indexed by their text, so the container must hold at most
                // one button per text, because Dictionary.Add throws on a repeated key.
                var buttonsList = new Dictionary<string, Button>();
                for (var i = 0; i < _buttonsContainer.ChildCount; i++)
                {
                    if (_buttonsContainer.GetChildAt(i) is Button child)
                    {
                        buttonsList.Add(child.Text, child);
                    }
                }
                foreach (var button in _data.Buttons)
                {
                    if (!buttonsList.ContainsKey(button.Text))
                    {
                        // New buttons start Gone; ToggleButtons decides which ones the current tab
                        // shows.
                        var b = new Button(Context)
                        {
                            Text = button.Text,
                            Visibility = ViewStates.Gone,
                            Typeface = buttonFonts,
                            LayoutParameters = buttonLp
                        };
                        b.SetMinHeight(buttonMinHeight);
                        b.SetPadding(buttonPadding, 0, buttonPadding, 0);
                        b.SetTextSize(ComplexUnitType.Px, buttonFontSize);
                        b.SetTextColor(unselectedColor);
                        b.SetBackgroundResource(Resource.Drawable.primary_gray_button);
                        if ("plus".Equals(button.IconText))
                        {
                            b.SetCompoundDrawablesWithIntrinsicBounds(Resource.Drawable.add_cell_active, 0, 0, 0);
                        }

                        // The handler emits the button's current text, which is also how
                        // ToggleButtons and ButtonMapping identify buttons.
                        b.SetOnClickListener(new OnClickListener(view =>
                        {
                            if (view is Button btn)
                            {
                                _onButtonTapped.OnNext(btn.Text);
                            }
                        }));
                        _buttonsContainer.AddView(b, buttonLp);
                    }
                    else
                    {
                        var b = buttonsList[button.Text];
                        b.SetOnClickListener(new OnClickListener(view =>
                        {
                            if (view is Button btn)
                            {
                                _onButtonTapped.OnNext(btn.Text);
                            }
                        }));
                    }
                }
                // Visibility is applied before the pending selection is replayed, and
                // SelectChildViewElement may move to another page afterwards.
                ToggleButtons();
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
        /// Hides every visible child fragment whose tag differs from the target, dismissing its
        /// keyboard first when it is a communication child view. It then adds the tab's fragment on
        /// first visit or shows the cached one. The tag combines the key with the parent's and this
        /// fragment's tags: key 2, parent tag "P" and own tag "C" give "2_P_C", so the same key
        /// under different hosts yields separate entries.
        /// </summary>
        private void SetCurrentItem(int currentItem)
        {
            if (_data != null)
            {
                var childTag = $"{currentItem}_{this.ParentFragment.Tag}_{this.Tag}";
                var visibleChildFrags = ChildFragmentManager.Fragments.Where(a => a.IsVisible && a.Tag != childTag);
                if (!visibleChildFrags.IsNullOrEmpty())
                {
                    foreach (var fragment in visibleChildFrags)
                    {
                        if (fragment is ICommunicationChildView frag)
                        {
                            frag.DismissKeyboard();
                        }
                        ChildFragmentManager.BeginTransaction().Hide(fragment).AddToBackStack(fragment.Tag.ToString()).Commit();
                    }
                }
                // Indexing TabMapping throws KeyNotFoundException when currentItem is not a key,
                // so callers must pass a valid key.
                var nextFrag = _data.TabMapping[currentItem].View as AndroidX.Fragment.App.Fragment;
                if (!_childFragDictionary.ContainsKey(childTag))
                {
                    // RetainInstance keeps the child fragment object across configuration changes,
                    // matching the cached reference in _childFragDictionary.
                    nextFrag.RetainInstance = true;
                    _childFragDictionary.Add(childTag, nextFrag);
                    ChildFragmentManager.BeginTransaction().Add(Resource.Id.container, nextFrag, childTag).AddToBackStack(childTag).Commit();
                }
                else
                {
                    ChildFragmentManager.BeginTransaction().Show(_childFragDictionary[childTag]).Commit();
                }
            }
        }

        /// <summary>
        /// Moves button handling into an externally supplied ViewGroup: the built-in buttons layout
        /// is collapsed and hidden, and the communication view fills its parent with no margins.
        /// Anything that is not a ViewGroup is ignored, and the method returns true either way.
        /// Buttons already created stay in the old container; only later SetViewData and
        /// ToggleButtons calls use the new one.
        /// </summary>
        public bool SetButtonView(object buttonObject)
        {
            if (buttonObject is ViewGroup buttonContainer)
            {
                _buttonsContainer = buttonContainer;
                _customView = true;
                _buttonsLayout.LayoutParameters.Height = 0;
                _buttonsLayout.Visibility = ViewStates.Gone;
                RelativeLayout.LayoutParams communicationViewLp =
                    new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                communicationViewLp.SetMargins(0, 0, 0, 0);
                _communicationView.LayoutParameters = communicationViewLp;
            }

            return true;
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        public void NavigateToView(IView view, string tag, string title)
        {
            // Pushes the given view as a DrivenFragment; a view of any other type reaches the
            // helper as null.
            Navigation.NavigationHelper.Push(view as DrivenFragment, tag, title, null, true);
        }

        void ViewPager.IOnPageChangeListener.OnPageScrollStateChanged(int state)
        {
        }

        void ViewPager.IOnPageChangeListener.OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        /// <summary>
        /// Keeps _currentPage and the buttons in step with a pager swipe and reports the new
        /// position.
        /// </summary>
        void ViewPager.IOnPageChangeListener.OnPageSelected(int position)
        {
            _currentPage = position;
            ToggleButtons();
            _onViewHorizontallyScrolled.OnNext(position);
        }

        /// <summary>
        /// Re-tapping the current tab only reports the position; the page and buttons stay as they
        /// are.
        /// </summary>
        void TabLayout.IOnTabSelectedListener.OnTabReselected(TabLayout.Tab tab)
        {
            _onTabTapped.OnNext(tab.Position);
        }

        /// <summary>
        /// Maps the tapped tab to a page key by matching its text against _data.Tabs; the last
        /// match wins, and with no match the previous page stays. The buttons are toggled before
        /// the page switches, and the emitted value is the TabLayout position, not the key.
        /// </summary>
        void TabLayout.IOnTabSelectedListener.OnTabSelected(TabLayout.Tab tab)
        {
            if (_data != null)
            {
                foreach (var (text, key) in _data.Tabs)
                {
                    if (text == tab.Text)
                    {
                        _currentPage = key;
                    }
                }
            }
            ToggleButtons();
            SetCurrentItem(_currentPage);
            _onTabTapped.OnNext(tab.Position);
        }

        void TabLayout.IOnTabSelectedListener.OnTabUnselected(TabLayout.Tab tab)
        {
        }

        /// <summary>
        /// Shows the buttons that ButtonMapping lists for the current tab's title and hides the
        /// other model buttons. Styling runs in container order: until counter becomes non-zero,
        /// model buttons get the filled white-text style, and later ones get the bordered grey
        /// style. counter rises on the first visible model button and on every child Button that is
        /// not in the model. So with two visible model buttons A then B, A is filled and B
        /// outlined.
        /// </summary>
        private void ToggleButtons()
        {
            if (_data != null)
            {
                // Stays empty when no tab key equals _currentPage, and then no ButtonMapping entry
                // matches unless its title is empty.
                var tabText = string.Empty;
                foreach (var (text, key) in _data.Tabs)
                {
                    if (key == _currentPage)
                    {
                        tabText = text;
                    }
                }
                var margin = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.communication_button_margin);
                var buttonLp = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                buttonLp.SetMargins(margin, margin, margin, margin);
                var buttonPadding = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.pad);
                var buttonMinHeight = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.submit_btn_height);
                var buttonFonts = ResourcesCompat.GetFont(Context, Resource.Font.avenir);
                var buttonFontSize = Utils.GetResourceDimensionPixelSize(Context, Resource.Dimension.communication_buttons_font_size);
                // ToDictionary throws on duplicate button texts, so _data.Buttons must have unique
                // texts.
                var buttons = _data.Buttons.Select(a => a.Text).ToHashSet();
                var buttonIcons = _data.Buttons.ToDictionary(a => a.Text, a => a.IconText);
                int counter = 0;
                foreach (var element in _data.ButtonMapping)
                {
                    var (viewTitle, textButtons) = element;
                    if (tabText != viewTitle)
                        continue;

                    for (var i = 0; i < _buttonsContainer.ChildCount; i++)
                    {
                        if (_buttonsContainer.GetChildAt(i) is Button child)
                        {
                            if (buttons.Contains(child.Text))
                            {
                                child.Visibility =
                                    textButtons.Contains(child.Text) ? ViewStates.Visible : ViewStates.Gone;
                                var iconType = buttonIcons.TryGetValue(child.Text, out var icon) ? icon : string.Empty;
                                if (counter == 0)
                                {
                                    if ("plus".Equals(iconType))
                                    {
                                        child.SetCompoundDrawablesWithIntrinsicBounds(
                                            Resource.Drawable.add_cell_active, 0, 0, 0);
                                    }
                                    child.SetTextColor(Utils.GetResourceColor(Context, Resource.Color.white));
                                    child.SetBackgroundResource(Resource.Drawable.primary_gray_button);
                                    child.BackgroundTintList =
                                        AndroidX.Core.Content.ContextCompat.GetColorStateList(child.Context,
                                            Resource.Color.primary_gray_300);
                                }
                                else
                                {
                                    if ("plus".Equals(iconType))
                                    {
                                        child.SetCompoundDrawablesWithIntrinsicBounds(
                                            Resource.Drawable.plus_new_gray_37_small, 0, 0, 0);
                                    }
                                    child.SetTextColor(Utils.GetResourceColor(Context, Resource.Color.primary_gray_300));
                                    child.SetBackgroundResource(Resource.Drawable.primary_gray_border_button);
                                    child.BackgroundTintList =
                                        AndroidX.Core.Content.ContextCompat.GetColorStateList(child.Context,
                                            Resource.Color.white);
                                }

                                child.SetMinHeight(buttonMinHeight);
                                child.LayoutParameters = buttonLp;
                                child.SetPadding(buttonPadding, 0, buttonPadding, 0);
                                child.Typeface = buttonFonts;
                                child.SetTextSize(ComplexUnitType.Px, buttonFontSize);
                                if (child.Visibility == ViewStates.Visible && counter == 0)
                                {
                                    counter++;
                                }

                            }
                            else
                            {
                                counter++;
                            }
                        }
                    }
                }
                // When built-in buttons are used, an 80 dp bottom margin keeps content clear of
                // the buttons bar while any button counted, and the bar is hidden when counter
                // stays 0.
                if (!_customView)
                {
                    RelativeLayout.LayoutParams communicationViewLp =
                        new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    communicationViewLp.SetMargins(0, 0, 0, counter > 0 ? Utils.DpToPx(Context, 80) : 0);
                    _communicationView.LayoutParameters = communicationViewLp;
                    _buttonsLayout.Visibility = counter > 0 ? ViewStates.Visible : ViewStates.Gone;
                }

            }
        }

        /// <summary>
        /// Marshals onto the UI thread, so callers on background threads can open the attachment
        /// choices.
        /// </summary>
        public void OpenDialogToChooseAttachmentOption()
        {
            this.Activity.RunOnUiThread(() =>
            {
                ShowAttachmentBottomSheet();
            });
        }

        /// <summary>
        /// Prepares a camera intent whose "output_file" and "output" extras carry the target file
        /// and URI, keeps both for OnTakePictureCallback, and launches the camera. Errors are
        /// reported rather than thrown, and the returned task is already complete, so awaiting it
        /// does not wait for the photo.
        /// </summary>
        public Task TakePicture()
        {
            try
            {
                HideAttachmentBottomSheet();
                var intent = Utils.GetIntentWithFileForOpenCamera(Context);
                _file = (Java.IO.File)IntentHelper.GetSerializableExtraCompat(intent, "output_file", Class.FromType(typeof(Java.IO.File)));
                _cameraOutputUri = (Android.Net.Uri)IntentHelper.GetParcelableExtraCompat(intent, "output", Class.FromType(typeof(Android.Net.Uri)));
                _takePictureActivityResultLauncher.Launch(intent);
            }
            catch (System.Exception ex)
            {
                _reportingService.HandledException(ex);
            }
            return Task.CompletedTask;
        }

        public void ShowLoading(string message)
        {
            this.Activity.RunOnUiThread(() =>
            {
                _dialogsFactory.GetDialogs().ShowLoading(message);
            });
        }

        /// <summary>
        /// Opens the system content picker for openable files of any MIME type, allowing several at
        /// once; results arrive in OnUploadFileCallback.
        /// </summary>
        public void AddFiles()
        {
            HideAttachmentBottomSheet();
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            _uploadFileActivityResultLauncher.Launch(intent);
        }

        public void HideLoading()
        {
            this.Activity.RunOnUiThread(() =>
            {
                _dialogsFactory.GetDialogs().HideLoading();
            });
        }

        /// <summary>
        /// Picks images from external media storage with multiple selection allowed; results share
        /// OnUploadFileCallback with AddFiles. The task completes immediately, before the picker
        /// result.
        /// </summary>
        public Task OpenGallery()
        {
            Activity.RunOnUiThread(() =>
            {
                HideAttachmentBottomSheet();
                Intent imageIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
                imageIntent.PutExtra(Intent.ExtraAllowMultiple, true);
                _uploadFileActivityResultLauncher.Launch(imageIntent);
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Requests only the camera and external file permissions that are still missing. When none
        /// are missing nothing is launched, so PermissionStatusResult does not emit;
        /// CheckPermissions covers that case.
        /// </summary>
        public void AskPermissionsRequired()
        {
            var missingPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context, Android.Manifest.Permission.Camera);
            if (!missingPermissions.IsNullOrEmpty())
            {
                _multiplePermissionActivityResultLauncher.Launch(missingPermissions.ToArray());
            }
        }

        /// <summary>
        /// Emits synchronously on the calling thread: true when no permission is missing, unlike
        /// the permission callback, which posts to the UI thread.
        /// </summary>
        public void CheckPermissions()
        {
            var missingPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context, Android.Manifest.Permission.Camera);
            _permStatusResSub.OnNext(missingPermissions.IsNullOrEmpty());
        }

        public void OnErrorWithHeader(string noNetworkHeader, string noNetworkBody)
        {
            Activity.RunOnUiThread(() =>
            {
                var alert = Dialogs.SimpleAlert(Context, noNetworkHeader, noNetworkBody);
                alert.Show();
            });
        }

        /// <summary>
        /// Returns early when the sheet is already showing, so repeated taps do not stack dialogs.
        /// </summary>
        private void ShowAttachmentBottomSheet()
        {
            if (_addAttachmentBottomSheet.IsShowing)
            {
                return;
            }
            _addAttachmentBottomSheet.Create();
            _addAttachmentBottomSheet.Show();
        }

        /// <summary>
        /// Null-safe because the sheet may not exist yet or may have failed to build.
        /// </summary>
        private void HideAttachmentBottomSheet()
        {
            if (_addAttachmentBottomSheet != null)
            {
                if (_addAttachmentBottomSheet.IsShowing)
                    _addAttachmentBottomSheet.Dismiss();
            }
        }

        /// <summary>
        /// Inflates the sheet with no parent and wires its three options to the tap subjects. Each
        /// tap emits this fragment as the value, and choosing an option does not close the sheet;
        /// the attachment methods hide it themselves. Failures are reported, leaving the sheet
        /// unset.
        /// </summary>
        private void SetupAddAttachmentBottomSheet()
        {
            try
            {
                var parentView = base.LayoutInflater.Inflate(Resource.Layout.attach_image_bottomsheet_layout, null);
                var takePictureText = parentView.FindViewById<TextView>(Resource.Id.take_picture_dialog_text);
                var openGalleryText = parentView.FindViewById<TextView>(Resource.Id.open_gallery_dialog_text);
                var addFilesText = parentView.FindViewById<TextView>(Resource.Id.add_files_dialog_text);
                _addAttachmentBottomSheet = new BottomSheetDialog(Context);
                _addAttachmentBottomSheet.SetContentView(parentView);
                takePictureText.SetOnClickListener(new OnClickListener(tv =>
                {
                    _takePicTapSub.OnNext(this);
                }));
                openGalleryText.SetOnClickListener(new OnClickListener(tv =>
                {
                    _openGalleryTapSub.OnNext(this);
                }));
                addFilesText.SetOnClickListener(new OnClickListener(tv =>
                {
                    _addFilesTapSub.OnNext(this);
                }));
                takePictureText.Text = LocalizedStrings.TakePicture;
                openGalleryText.Text = LocalizedStrings.OpenGallery;
                addFilesText.Text = LocalizedStrings.AddFiles;
            }
            catch (System.Exception ex)
            {
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// The sheet is dismissed before it is disposed, so no window is left showing a disposed
        /// dialog.
        /// </summary>
        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            HideAttachmentBottomSheet();
            _addAttachmentBottomSheet?.Dispose();
        }
    }
}
