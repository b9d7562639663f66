/*
 * Shows a help screen whose title and five help lines are filled in by a presenter through
 * IHelpView, each line rendered as a bold label followed by plain help text. An Autofac module
 * registers the fragment as IHelpView. While the screen is resumed it hides the host activity's
 * action bar and shows it again on pause, so OnViewReady must have cached that bar first. Every
 * setter posts its change to the UI thread, so callers may use any thread, but the views must
 * already have been looked up in OnViewReady.
 */
using System;
using System.Reactive.Linq;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking.Help;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using AndroidX.AppCompat.App;
using Autofac;

namespace VelraNia.Support.Droid.Features.TimeTracking.Help
{
    public class HelpViewModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned tells Autofac not to dispose the resolved fragments when their
            // lifetime scope ends.
            builder.RegisterType<HelpViewFragment>().As<IHelpView>().ExternallyOwned();
        }
    }

    public class HelpViewFragment : DrivenFragment, IHelpView
    {
        private TextView _title;
        private TextView _searchHelpText;
        private TextView _clock_in_help_text;
        private TextView _take_break_help_text;
        private TextView _switch_help_text;
        private TextView _clock_out_help_text;
        private ActionBar _actionBar;

        [Inject]
        public IActivityNavigation Navigation { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Injection runs before base.OnCreate, so the Navigation property is set before the
            // base lifecycle runs and before the back button can use it.
            ServiceInjector.InjectProperties(this);
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_help, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // The host must be an AppCompatActivity; with any other host the cast gives null and
            // reading SupportActionBar throws.
            var parentActivity = Activity as AppCompatActivity;
            _actionBar = parentActivity.SupportActionBar;

            var backBtn = view.FindViewById<ImageView>(Resource.Id.help_back_button);
            _title = view.FindViewById<TextView>(Resource.Id.help_title);
            _searchHelpText = view.FindViewById<TextView>(Resource.Id.help_search);
            _clock_in_help_text = view.FindViewById<TextView>(Resource.Id.help_clock_in);
            _take_break_help_text = view.FindViewById<TextView>(Resource.Id.help_take_break);
            _switch_help_text = view.FindViewById<TextView>(Resource.Id.help_switch);
            _clock_out_help_text = view.FindViewById<TextView>(Resource.Id.help_clock_out);

            // Back pops a single level through the injected navigation.
            backBtn.SetOnClickListener(new OnClickListener(v => { Navigation.Pop(1); }));

            base.OnViewReady(view, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Hidden here and shown again in OnPause, so the bar is back whenever another screen
            // takes over.
            _actionBar.Hide();
        }

        public override void OnPause()
        {
            _actionBar.Show();
            base.OnPause();
        }

        public override void OnError(string message)
        {
            this.Activity.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Long).Show(); });
        }

        /*
         * Implement IHelpView
         */
        public void SetClockInLabelHelpText(string labelText, string helpText)
        {
            // Posted to the UI thread so the setter works when called off the UI thread; every
            // setter below follows the same pattern.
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


        /*
         * Private methods
         */
        private SpannableStringBuilder GetSpannableStringBuilder(string labelText, string helpText)
        {
            // Builds label plus help text and bolds only the label. Example: label "Clock in: "
            // (10 chars) and help "Starts your shift" give start 0 and end 10, so characters 0 to
            // 9 are bold. The label is found at index 0 because it starts the string; when
            // helpText is empty, end equals the length, the check fails and nothing is bolded.
            var currentText = labelText + helpText;
            var sb = new SpannableStringBuilder(currentText);

            var start = currentText.IndexOf(labelText);
            var end = start + labelText.Length;

            if (start >= 0 && end < currentText.Length)
            {
                // ExclusiveExclusive keeps the bold from spreading to text later inserted at
                // either edge of the label.
                sb.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), start, end,
                    SpanTypes.ExclusiveExclusive);
            }

            return sb;
        }
    }
}
