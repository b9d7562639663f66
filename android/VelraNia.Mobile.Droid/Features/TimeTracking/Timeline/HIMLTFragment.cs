/*
 * Shows the HIMLT screen for the view contract: the header and body text set by callers, and a
 * back button whose taps come out through BackTapped. The support action bar is hidden while the
 * fragment is resumed and shown again when it stops. PopView removes the screen from navigation,
 * and OnError reports messages as a long toast.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking.Timeline;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    public class HIMLTFragment : DrivenFragment, IHIMLTView
    {
        //Views
        private TextView _titleTextView;
        private TextView _bodyTextView;
        private ActionBar _actionBar;

        //Subjects
        private Subject<object> _backTapSub = new Subject<object>();


        /// <summary>
        /// Each back tap emits the fragment itself.
        /// </summary>
        public IObservable<object> BackTapped => _backTapSub;

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Properties are injected before base.OnCreate runs.
            ServiceInjector.InjectProperties(this);

            base.OnCreate(savedInstanceState);
        }

        public override void OnStop()
        {
            // Undoes the hide done in OnResume; _actionBar must already have been assigned by
            // OnViewReady.
            _actionBar.Show();

            base.OnStop();
        }
        public override void OnResume()
        {
            _actionBar.Hide();

            base.OnResume();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_himlt_view, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            AppCompatActivity activity = Activity as AppCompatActivity;

            // Assumes the host activity is an AppCompatActivity with a support action bar.
            _actionBar = activity.SupportActionBar;

            ImageView backView = view.FindViewById<ImageView>(Resource.Id.himlt_back_button);
            _titleTextView = view.FindViewById<TextView>(Resource.Id.himlt_header_text_view);
            _bodyTextView = view.FindViewById<TextView>(Resource.Id.himlt_body_text);

            backView.SetOnClickListener(new OnClickListener(v =>
            {
                _backTapSub.OnNext(this);
            }));
        }

        public override void OnError(string message)
        {
            // Posted to the UI thread so callers may report errors from any thread; the text
            // setters below do the same.
            Activity.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Long).Show());
        }

        public void PopView()
        {
            // Pops exactly one navigation entry.
            NavigationHelper.Pop(1);
        }

        public void SetBodyText(string bodyText)
        {
            Activity.RunOnUiThread(() =>
            {
                _bodyTextView.Text = bodyText;
            });
        }

        public void SetHeadertext(string headerText)
        {
            Activity.RunOnUiThread(() =>
            {
                _titleTextView.Text = headerText;
            });
        }
    }
}
