/*
 * Bottom navigation bar for kiosk screens, with an exit button and an optional back button. The
 * back-button flag comes from a layout XML attribute read in OnInflate, is stored in Arguments,
 * and is applied in OnViewCreated. Setting ShowBackButton later re-lays out the bar. Back pops
 * navigation, and exit ends the session through the hosting KioskActivity.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class NavigationFragment : AndroidX.Fragment.App.Fragment, View.IOnClickListener
    {
        /// <summary>
        /// Arguments key that carries the showBackButton flag from inflation to view creation.
        /// </summary>
        public const string ShouldShowBackButtonKey = "should-show-back-btn";

        private AppCompatButton _backButton;
        private AppCompatButton _endButton;

        private bool _showBackBtn = false;
        public bool ShowBackButton
        {
            get => _showBackBtn;
            // The setter applies the change to the buttons immediately, so it relies on the view
            // already being created.
            set { SetShowBackBtn(value); }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.navigation_fragment, container, false);
        }

        /// <summary>
        /// Runs when the fragment is declared in a layout. The styled attribute defaults to false
        /// when it is absent.
        /// </summary>
        public override void OnInflate(Context context, IAttributeSet attrs, Bundle savedInstanceState)
        {
            base.OnInflate(context, attrs, savedInstanceState);

            var typedArray = Activity.ObtainStyledAttributes(attrs, Resource.Styleable.NavigationFragment);

            var arrowSet = typedArray.GetBoolean(Resource.Styleable.NavigationFragment_showBackButton, false);
            var args = new Bundle();
            args.PutBoolean(ShouldShowBackButtonKey, arrowSet);
            // Replaces any existing Arguments with a new bundle that holds only this flag.
            Arguments = args;
            // Cleanup
            typedArray.Recycle();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _backButton = view.FindViewById<AppCompatButton>(Resource.Id.navigation_fragment_back_button);
            _endButton = view.FindViewById<AppCompatButton>(Resource.Id.navigation_fragment_end_button);

            // Missing Arguments and a missing key both mean no back button.
            SetShowBackBtn(Arguments?.GetBoolean(ShouldShowBackButtonKey, false) ?? false);

            // The back button's listener is set inside SetShowBackBtn, and only while the button
            // is visible.
            _endButton.SetOnClickListener(this);

            _backButton.Text = LocalizedStrings.Back;

            _endButton.Text = LocalizedStrings.Exit;
        }

        void View.IOnClickListener.OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.navigation_fragment_back_button:
                    NavigationHelper.Pop();
                    break;
                case Resource.Id.navigation_fragment_end_button:
                    // This cast requires the host activity to be a KioskActivity.
                    var activity = (KioskActivity)Activity;
                    activity.EndSessionAndReturn();
                    break;
            }
        }

        private void SetShowBackBtn(bool isShowing)
        {
            _showBackBtn = isShowing;

            // When the back button is hidden it also loses its listener, and the exit button is
            // centered. When it is shown, the exit button moves to the end edge. New layout params
            // replace the old ones each time.
            if (!_showBackBtn)
            {
                _backButton.SetOnClickListener(null);
                _backButton.Visibility = ViewStates.Gone;
                RelativeLayout.LayoutParams parameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                parameters.AddRule(LayoutRules.CenterHorizontal);
                parameters.RemoveRule(LayoutRules.AlignParentEnd);
                _endButton.LayoutParameters = parameters;
            }
            else
            { 
                _backButton.SetOnClickListener(this);
                _backButton.Visibility = ViewStates.Visible;
                RelativeLayout.LayoutParams parameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                parameters.AddRule(LayoutRules.AlignParentEnd);
                parameters.RemoveRule(LayoutRules.CenterHorizontal); 
                _endButton.LayoutParameters = parameters;
            }
        }
    }
}
