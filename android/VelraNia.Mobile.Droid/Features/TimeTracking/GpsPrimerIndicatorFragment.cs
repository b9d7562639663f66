/*
 * Shows a GPS status panel with three sections (obtaining a fix, failed with a retry button,
 * success), sets their labels from localized strings, and forwards retry taps to a subject
 * supplied by the host. The layout fields are assigned only in OnViewCreated, so the Show methods
 * must not be called before the view exists. The host switches sections by calling the Show
 * methods and must assign RetryTappedSub before the user can tap retry.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using VelraNia.Mobile.Droid.Common;
using AndroidX.Fragment.App;
using System.Reactive.Subjects;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
  public class GpsPrimerIndicatorFragment : Fragment
  {
    /// <summary>
    /// Not created by this fragment; if it is still null when the retry button is tapped, the
    /// OnNext call throws.
    /// </summary>
    public Subject<object> RetryTappedSub { get; set; }

    private LinearLayout _obtainingGpsLayout;
    private RelativeLayout _retryLayout;
    private LinearLayout _successLayout;

    public static GpsPrimerIndicatorFragment CreateInstance()
    {
      var fragment = new GpsPrimerIndicatorFragment();
      return fragment;
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      var view = inflater.Inflate(Resource.Layout.GpsIndicatorView, container, false);
      return view;
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
      _obtainingGpsLayout = view.FindViewById<LinearLayout>(Resource.Id.obtaining_gps_layout);

      _retryLayout = view.FindViewById<RelativeLayout>(Resource.Id.retry_layout);
      Button retryButton = view.FindViewById<Button>(Resource.Id.GpsDispersionRetryButton);
      // The emitted value is the fragment itself, not the clicked view, so subscribers know which
      // indicator raised the retry.
      retryButton.SetOnClickListener(new OnClickListener(v =>
      {
        RetryTappedSub.OnNext(this);
      }));

      _successLayout = view.FindViewById<LinearLayout>(Resource.Id.success_layout);

      // Starts in the obtaining state: only the obtaining section is visible until the host
      // switches it.
      ShowObtainingGpsView(true);
      ShowRetryView(false);
      ShowSuccessView(false);

      TextView textView1 = view.FindViewById<TextView>(Resource.Id.GpsDispersionTextView);
      textView1.Text = UI.LocalizedStrings.ObtainingGpsLocation;

      TextView textView2 = view.FindViewById<TextView>(Resource.Id.gps_failure);
      textView2.Text = UI.LocalizedStrings.FailedToGetGpsLocation;

      retryButton.Text = UI.LocalizedStrings.Retry;

      TextView textView3 = view.FindViewById<TextView>(Resource.Id.success);
      textView3.Text = UI.LocalizedStrings.Success;
    }

    public void ShowRetryView(bool show)
    {
      // Gone rather than Invisible, so hidden sections take no layout space and the visible one is
      // not pushed aside by empty gaps.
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
