/*
 * Edits two email notification preferences, one for followed items and one for tagged items, each
 * chosen from a spinner. LoadPickerData stores the view model and fills both spinners from its
 * PositionMap. The save button then turns the chosen spinner positions back into notification
 * types on that same view model and emits it through SaveButtonTapped. Saving therefore depends on
 * LoadPickerData having run first. All view updates are marshalled to the UI thread and are
 * skipped when the fragment has no Activity.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI.Settings.EmailSettings;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;

namespace VelraNia.Mobile.Droid.Features.Notifications
{
    public class EmailSettingsFragment : DrivenFragment, IEmailSettingsView
    {
        private readonly Subject<EmailSettingsViewModel> _saveTapSub = new Subject<EmailSettingsViewModel>();
        
        private Spinner _followedSpinner;
        private Spinner _taggedSpinner;
        private TextView _followTitle;
        private TextView _followDesc;
        private TextView _taggedTitle;
        private TextView _taggedDesc;
        /// <summary>
        /// Set only by LoadPickerData; the save handler and the spinners both rely on it to
        /// translate between positions and notification types.
        /// </summary>
        private EmailSettingsViewModel _viewModel;
        private ProgressBar _progressBar;

        public IObservable<EmailSettingsViewModel> SaveButtonTapped => _saveTapSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_email_settings, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            var saveButton = view.FindViewById<Button>(Resource.Id.email_settings_save_button);
            _followTitle = view.FindViewById<TextView>(Resource.Id.email_settings_followed_title);
            _followDesc = view.FindViewById<TextView>(Resource.Id.email_settings_followed_desc);
            _taggedTitle = view.FindViewById<TextView>(Resource.Id.email_settings_tagged_title);
            _taggedDesc = view.FindViewById<TextView>(Resource.Id.email_settings_tagged_desc);
            
            _followedSpinner = view.FindViewById<Spinner>(Resource.Id.email_settings_followed_options_spinner);
            _taggedSpinner = view.FindViewById<Spinner>(Resource.Id.email_settings_tagged_options_spinner);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.email_settings_progress_bar);

            saveButton.SetOnClickListener(new OnClickListener(v =>
            {
                // Taps before the picker data has loaded are ignored, so nothing is emitted.
                if (_viewModel != null)
                {
                    // The spinner position is used directly as a PositionMap key. Each key must
                    // equal the index of its description in the adapter list: with {0: Never, 1:
                    // Daily}, picking row 1 saves Daily's NotificationType.
                    _viewModel.FollowedSelection =
                        _viewModel.PositionMap[_followedSpinner.SelectedItemPosition].NotificationType;
                    _viewModel.TaggedSelection =
                        _viewModel.PositionMap[_taggedSpinner.SelectedItemPosition].NotificationType;

                    // The same view model instance is emitted each time, after being changed in
                    // place with the current selections.
                    _saveTapSub.OnNext(this._viewModel);
                }
            }));
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Long).Show(); });
        }

        public void SetLabels(EmailSettingsViewModel viewModel)
        {
            Activity?.RunOnUiThread(() =>
            {
                _taggedTitle.Text = viewModel.TaggedTitle;
                _taggedDesc.Text = viewModel.TaggedDescription;
                _followTitle.Text = viewModel.FollowTitle;
                _followDesc.Text = viewModel.FollowDescription;
            });
        }

        public void LoadPickerData(EmailSettingsViewModel viewModel)
        {
            Activity?.RunOnUiThread(() =>
            {
                _viewModel = viewModel;
                // Both spinners show the same options, taken in the order PositionMap enumerates
                // its values; that order must match the keys for selection and saving to agree.
                var displayList = viewModel.PositionMap.Values.Select(a => a.Description).ToList();

                // Each spinner gets its own adapter, although both adapters wrap the same list.
                var taggedAdapter =
                    new ArrayAdapter<string>(Context, Resource.Layout.item_email_settings_spinner_text,
                        displayList);

                var followingAdapter =
                    new ArrayAdapter<string>(Context, Resource.Layout.item_email_settings_spinner_text,
                        displayList);
                
                taggedAdapter.SetDropDownViewResource(Resource.Layout.item_email_settings_spinner_text);
                followingAdapter.SetDropDownViewResource(Resource.Layout.item_email_settings_spinner_text);
                
                _followedSpinner.Adapter = followingAdapter;
                _taggedSpinner.Adapter = taggedAdapter;

                _taggedSpinner.Prompt = viewModel.TaggedDescription;
                _followedSpinner.Prompt = viewModel.FollowDescription;

                // Preselects the saved choice for each spinner by finding the entry whose
                // NotificationType matches. If no entry matches, the spinner keeps its default
                // position.
                foreach (var positionAndSetting in viewModel.PositionMap)
                {
                    if (viewModel.FollowedSelection == positionAndSetting.Value.NotificationType)
                    {
                        _followedSpinner.SetSelection(positionAndSetting.Key);
                    }
                    if (viewModel.TaggedSelection == positionAndSetting.Value.NotificationType)
                    {
                        _taggedSpinner.SetSelection(positionAndSetting.Key);
                    }
                }
                taggedAdapter.NotifyDataSetChanged();
                followingAdapter.NotifyDataSetChanged();
            });
        }

        public void ShowAlert(string title, string message)
        {
            Activity?.RunOnUiThread(
                () => global::VelraNia.Mobile.Droid.Common.Dialogs.SimpleAlert(Context, title, message, "Ok").Show());
        }

        public void ShowLoading(string text)
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Gone;
            });
        }
    }
}
