/*
 * A fragment that renders a sync status as a status text with an optional leading icon, a progress
 * bar and a sync button. ShowStatusimage maps a SyncStatus to one of three private setters. Each
 * setter toggles the progress bar, moves the text between centred and start-aligned inside its
 * RelativeLayout parent, and swaps the icon. Button taps go into the SyncButtonTapped subject,
 * which the host assigns. No public method switches threads, so callers must invoke them on the UI
 * thread after OnViewCreated has run.
 */
using System.Reactive.Subjects;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.UI.TimeTracking.TimeContainer.View;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.SyncIndicator
{
    public class SyncIndicatorFragment : Fragment
    {
        /// <summary>
        /// Supplied by the host rather than created here, so taps surface on the host's own stream.
        /// It must be set before the button is tapped, because the click handler calls it directly.
        /// </summary>
        public Subject<object> SyncButtonTapped { get; set; }
        
        private TextView _syncStatusText;
        private ProgressBar _progressBar;
        private Button _syncButton;
        /// <summary>
        /// The cached layout params of the status text. Each state setter mutates this same object
        /// and then reassigns it, so the parent lays the text out again with the changed rules.
        /// </summary>
        private RelativeLayout.LayoutParams _syncTextParams;

        public static SyncIndicatorFragment CreateInstance()
        {
            return new SyncIndicatorFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_sync_indicator, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this._syncStatusText = view.FindViewById<TextView>(Resource.Id.sync_indicator_text);
            this._syncButton = view.FindViewById<Button>(Resource.Id.sync_indicator_sync_button);
            this._progressBar = view.FindViewById<ProgressBar>(Resource.Id.sync_indicator_syncing_progress);
            // The cast assumes the status text's parent is a RelativeLayout, since the alignment
            // rules applied later only mean something there.
            this._syncTextParams = (RelativeLayout.LayoutParams) _syncStatusText.LayoutParameters;

            _syncButton.SetOnClickListener(new OnClickListener( v =>
            {
                SyncButtonTapped.OnNext(this);
            }));
        }

        public void ShowStatusimage(SyncStatus syncStatus)
        {
            // Any status not matched below leaves the display unchanged.
            switch (syncStatus)
            {
                case SyncStatus.Synced:
                    SetSyncedState();
                    break;
                case SyncStatus.Syncing:
                    SetSyncingState();
                    break;
                case SyncStatus.Unsync:
                    SetUnsyncedState();
                    break;
            }
        }

        public void ShowStatusText(string status)
        {
            _syncStatusText.Text = status;
        }

        public void ShowSyncBtn(bool show)
        {
            if (show)
            {
                _syncButton.Visibility = ViewStates.Visible;
            }
            else
            {
                _syncButton.Visibility = ViewStates.Gone;
            }
        }

        private void SetUnsyncedState()
        {   
            _progressBar.Visibility = ViewStates.Gone;
            // The opposite rule is removed first so the centred and start-aligned placements never
            // apply together. The unsynced text sits at the start edge with an error icon.
            _syncTextParams.RemoveRule(LayoutRules.CenterHorizontal);
            _syncTextParams.AddRule(LayoutRules.AlignParentStart);
            // Context is null once the fragment is detached. The icon argument is then null and no
            // icon is drawn.
            _syncStatusText.SetCompoundDrawablesWithIntrinsicBounds(Context?.GetDrawable(Resource.Drawable.ic_error_custom_red_24dp), null, null, null);
            _syncStatusText.LayoutParameters = _syncTextParams;
        }

        private void SetSyncingState()
        {
            _progressBar.Visibility = ViewStates.Visible;
            _syncTextParams.RemoveRule(LayoutRules.AlignParentStart);
            // Syncing centres the text and clears the icon while the progress bar is visible.
            _syncTextParams.AddRule(Android.Widget.LayoutRules.CenterHorizontal);          
            _syncStatusText.SetCompoundDrawablesWithIntrinsicBounds(null, null, null, null);
            _syncStatusText.LayoutParameters = _syncTextParams;
        }

        /// <summary>
        /// Synced centres the text like syncing, but it hides the progress bar and shows the done
        /// icon.
        /// </summary>
        private void SetSyncedState()
        {
            _progressBar.Visibility = ViewStates.Gone;
            _syncTextParams.RemoveRule(Android.Widget.LayoutRules.AlignParentStart);
            _syncTextParams.AddRule(Android.Widget.LayoutRules.CenterHorizontal);
            _syncStatusText.SetCompoundDrawablesWithIntrinsicBounds(Context?.GetDrawable(Resource.Drawable.ic_done_custom_green_24dp), null, null, null);
            _syncStatusText.LayoutParameters = _syncTextParams;
        }
    }
}
