using System;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Work;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.TimeClock
{
    /// <summary>
    /// Shows an announcement image with an optional skip button. Taps on either are reported to the
    /// presenter.
    /// </summary>
    public class AnnouncementFragment : DrivenFragment, IAnnouncementView
    {
        #region Private Fields

        private readonly Subject<object> _skipButtonTapped = new Subject<object>();
        private readonly Subject<object> _announcementTapped = new Subject<object>();

        private ImageView _announcementImage;
        private Button _skipButton;

        #endregion

        #region Public Properties

        public IObservable<object> SkipButtonTapped => _skipButtonTapped;

        public IObservable<object> AnnouncementTapped => _announcementTapped;

        #endregion

        #region Overrides

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_announcement, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _announcementImage = view.FindViewById<ImageView>(Resource.Id.announcement_image);
            _skipButton = view.FindViewById<Button>(Resource.Id.announcement_skip_button);
            _skipButton.Text = LocalizedStrings.Skip;

            // Each listener emits the tapped view itself as the event value.
            _announcementImage.SetOnClickListener(new OnClickListener(v => _announcementTapped.OnNext(v)));
            _skipButton.SetOnClickListener(new OnClickListener(v => _skipButtonTapped.OnNext(v)));
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Long).Show(); });
        }

        #endregion

        #region IAnnouncementView

        public void SetupSkip(bool showSkip)
        {
            // Gone removes the button from layout, not just from sight.
            Activity?.RunOnUiThread(() => { _skipButton.Visibility = showSkip ? ViewStates.Visible : ViewStates.Gone; });
        }

        public void SetupAnnoucementImage(TaskParameter image)
        {
            // The FFImageLoading TaskParameter is started on the UI thread with the image view as
            // its target.
            Activity?.RunOnUiThread(() => { image.Into(_announcementImage); });
        }

        public void NavigateBack()
        {
            Activity?.RunOnUiThread(() => { NavigationHelper.Pop(); });
        }

        #endregion
    }
}
