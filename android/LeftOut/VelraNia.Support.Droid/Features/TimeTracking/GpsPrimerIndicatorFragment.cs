/*
 * Shows GPS acquisition progress through three layouts: obtaining, retry and success. The caller
 * switches their visibility with the Show methods, and the fragment starts with only the obtaining
 * layout shown. A tap on the retry button is pushed into RetryTappedSub, which the caller must set
 * before the user can tap it.
 */
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Features.TimeTracking
{
    public class GpsPrimerIndicatorFragment : Fragment
    {
        /// <summary>
        /// These fields are assigned in OnViewCreated and used by the Show methods, so those
        /// methods may only be called after the view has been created.
        /// </summary>
        private RelativeLayout _retryLayout;
        private RelativeLayout _obtainingGpsLayout;
        private RelativeLayout _successLayout;

        public Subject<object> RetryTappedSub { get; set; }

        public static GpsPrimerIndicatorFragment CreateInstance()
        {
            return new GpsPrimerIndicatorFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_gps_primer_indicator, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var retryButton = view.FindViewById<Button>(Resource.Id.gps_primer_retry_btn);
            _retryLayout = view.FindViewById<RelativeLayout>(Resource.Id.gps_primer_retry_layout);
            _obtainingGpsLayout = view.FindViewById<RelativeLayout>(Resource.Id.gps_primer_obtaining_layout);
            _successLayout = view.FindViewById<RelativeLayout>(Resource.Id.gps_primer_success_layout);

            retryButton.SetOnClickListener(new OnClickListener(v =>
            {
                // Emits the fragment itself, because the subject carries no data beyond the fact
                // of the tap.
                RetryTappedSub.OnNext(this);
            }));

            ShowObtainingGpsView(true);
            ShowRetryView(false);
            ShowSuccessView(false);
        }

        public void ShowRetryView(bool show)
        {
            // The layout is set to Gone rather than Invisible, so a hidden layout also gives up
            // its space.
            _retryLayout.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ShowObtainingGpsView(bool show)
        {
            _obtainingGpsLayout.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ShowSuccessView(bool show)
        {
            _successLayout.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
