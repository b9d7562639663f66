/*
 * Shows a static help screen for the time-tracking actions, filled in by a presenter through the
 * IHelpView setters. OnViewReady finds the title and the five help labels and wires the done
 * button to pop the screen. Each setter posts its update to the UI thread and relies on those
 * views having been found first. Each help label is drawn as a bold label prefix followed by plain
 * help text. The support action bar is hidden while the screen is resumed and shown again on
 * pause, and HelpViewModule registers the fragment with Autofac as IHelpView.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Autofac;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Droid.Services;
using VelraNia.Mobile.UI.TimeTracking.Help;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Help
{
    public class HelpViewFragment : DrivenFragment, IHelpView
    {
        private TextView _title;
        private TextView _searchHelpText;
        private TextView _clock_in_help_text;
        private TextView _take_break_help_text;
        private TextView _switch_help_text;
        private TextView _clock_out_help_text;
        private ActionBar _actionBar;

        public override void OnCreate(Bundle savedInstanceState)
        {
            VelraNia
                .Mobile
                .Services
                .ServiceInjector
                .InjectProperties(this);
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Help_View_Fragment, container, false);
            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // The host must be an AppCompatActivity, and the action bar captured here is the one
            // that OnResume hides and OnPause restores.
            var activity = (Activity as AppCompatActivity);
            _actionBar = activity.SupportActionBar;
            var doneButton = view.FindViewById<TextView>(Resource.Id.help_done_button);
            _title = view.FindViewById<TextView>(Resource.Id.title_help_bar);
            _searchHelpText = view.FindViewById<TextView>(Resource.Id.help_search_label);
            _clock_in_help_text = view.FindViewById<TextView>(Resource.Id.help_clock_in_label);
            _take_break_help_text = view.FindViewById<TextView>(Resource.Id.help_take_break_label);
            _switch_help_text = view.FindViewById<TextView>(Resource.Id.help_switch_label);
            _clock_out_help_text = view.FindViewById<TextView>(Resource.Id.help_clock_out_label);

            doneButton.SetOnClickListener(new OnClickListener(v =>
            {
                NavigationHelper.Pop();
            }));

            base.OnViewReady(view, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            // The bar is hidden only after base.OnResume, and OnPause shows it again so the next
            // screen gets it back; this relies on OnViewReady having set _actionBar before
            // OnResume runs.
            _actionBar.Hide();
        }

        public override void OnPause()
        {
            _actionBar.Show();
            base.OnPause();
        }

        public override void OnError(string message)
        {
            // The toast is posted to the UI thread so this method can be called from any thread.
            Activity.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Long).Show(); });
        }

        /// <summary>
        /// Every setter follows this pattern: the update is posted to the UI thread, the text is
        /// built with a bold label by GetSpannableStringBuilder, and BufferType.Spannable keeps
        /// that styling in the TextView.
        /// </summary>
        public void SetClockInLabelHelpText(string labelText, string helpText)
        {
            Activity.RunOnUiThread(() =>
            {
                _clock_in_help_text.SetText(GetSpannableStringBuilder(labelText, helpText),
                    TextView.BufferType.Spannable);
            });
        }

        public void SetClockOutLabelHelpText(string labelText, string helpText)
        {
            Activity.RunOnUiThread(() =>
            {
                _clock_out_help_text.SetText(GetSpannableStringBuilder(labelText, helpText),
                    TextView.BufferType.Spannable);
            });
        }

        public void SetSearchLabelHelpText(string labelText, string helpText)
        {
            Activity.RunOnUiThread(() =>
            {
                _searchHelpText.SetText(GetSpannableStringBuilder(labelText, helpText), TextView.BufferType.Spannable);
            });
        }

        public void SetSwitchLabelHelpText(string labelText, string helpText)
        {
            Activity.RunOnUiThread(() =>
            {
                _switch_help_text.SetText(GetSpannableStringBuilder(labelText, helpText), TextView.BufferType.Spannable);
            });
        }

        public void SetTakeBreakLabelHelpText(string labelText, string helpText)
        {
            Activity.RunOnUiThread(() =>
            {
                _take_break_help_text.SetText(GetSpannableStringBuilder(labelText, helpText),
                    TextView.BufferType.Spannable);
            });
        }

        public void SetTitle(string title)
        {
            Activity.RunOnUiThread(() => { _title.Text = title; });
        }

        /// <summary>
        /// Appends helpText to labelText and bolds the label range. For example, label "Clock In: "
        /// (10 chars) and help "starts your shift" (17 chars) give a 27-char string bold over
        /// 0..10. When helpText is empty, labelEndIndex equals the full length and fails the check,
        /// so no bold is applied. ExclusiveExclusive keeps text inserted at either edge of the span
        /// out of the bold.
        /// </summary>
        private SpannableStringBuilder GetSpannableStringBuilder(string labelText, string helpText)
        {
            var helpTextOut = labelText + helpText;
            var ssb = new SpannableStringBuilder(helpTextOut);
            var labelStartIndex = helpTextOut.IndexOf(labelText);
            var labelEndIndex = labelStartIndex + labelText.Length;

            if (labelStartIndex >= 0 && labelEndIndex < helpTextOut.Length)
            {
                ssb.SetSpan(new StyleSpan(TypefaceStyle.Bold), labelStartIndex, labelEndIndex, SpanTypes.ExclusiveExclusive);

            }
            return ssb;
        }
    }

    /// <summary>
    /// With Autofac's default lifetime each resolve builds a new fragment, and ExternallyOwned
    /// keeps the container from disposing it.
    /// </summary>
    public class HelpViewModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new HelpViewFragment()).As<IHelpView>().ExternallyOwned();
        }
    }
}
