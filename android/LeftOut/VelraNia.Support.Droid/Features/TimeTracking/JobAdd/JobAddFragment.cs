/*
 * Collects a new job's name, number and optional address and hands them to a presenter through
 * IJobTaskAddView<JobModel> as observable streams. Typing in the name field feeds NameTextChanged,
 * and tapping the toolbar save item builds a JobModel and pushes it on SaveTapped. The save item
 * starts hidden; the presenter decides when it appears through ShowSaveButton, which therefore
 * needs OnCreateOptionsMenu to have run. Every presenter-facing method posts its work to the UI
 * thread.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

namespace VelraNia.Support.Droid.Features.TimeTracking.JobAdd
{
    public class JobAddFragment : DrivenFragment, IJobTaskAddView<JobModel>
    {
        /// <summary>
        /// Subjects back the public observables; the presenter subscribes to those read-only views
        /// while the fragment pushes values in.
        /// </summary>
        private readonly Subject<object> _cancelTapSub = new Subject<object>();
        private readonly Subject<JobModel> _saveTapSub = new Subject<JobModel>();
        private readonly Subject<string> _jobNameChangedSub = new Subject<string>();

        private EditText _name;
        private EditText _number;

        private EditText _street;
        private EditText _city;
        private EditText _state;
        private EditText _postal;
        private EditText _country;

        private IMenuItem _saveButton;
        private ProgressBar _progressBar;

        public IObservable<object> CancelTapped => _cancelTapSub;
        public IObservable<JobModel> SaveTapped => _saveTapSub;
        public IObservable<string> NameTextChanged => _jobNameChangedSub;

        [Inject]
        private IActivityNavigation Navigation { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injected here, at view creation, so Navigation is ready for PopView.
            ServiceInjector.InjectProperties(this);

            // Without this flag the toolbar menu, and with it the save item, would never be
            // created.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_job_add, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _name = view.FindViewById<EditText>(Resource.Id.jobadd_job_name);
            _number = view.FindViewById<EditText>(Resource.Id.jobadd_job_number);

            _street = view.FindViewById<EditText>(Resource.Id.jobadd_street);
            _city = view.FindViewById<EditText>(Resource.Id.jobadd_city);
            _state = view.FindViewById<EditText>(Resource.Id.jobadd_state);
            _postal = view.FindViewById<EditText>(Resource.Id.jobadd_postal);
            _country = view.FindViewById<EditText>(Resource.Id.jobadd_country);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.jobadd_progress_bar);

            // Each row's click listener focuses its field and opens the keyboard, so tapping
            // anywhere on the row, not only on the field itself, starts editing.
            view.FindViewById<LinearLayout>(Resource.Id.jobadd_name_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_name, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.jobadd_number_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_number, Activity));

            view.FindViewById<LinearLayout>(Resource.Id.jobadd_street_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_street, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.jobadd_city_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_city, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.jobadd_state_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_state, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.jobadd_postal_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_postal, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.jobadd_country_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_country, Activity));


            // Every edit, clearing included, emits the field's current text on NameTextChanged.
            _name.TextChanged += delegate(object sender, TextChangedEventArgs eventArgs)
            {
                _jobNameChangedSub.OnNext($"{eventArgs.Text}");
            };
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_save, menu);

            _saveButton = menu.FindItem(Resource.Id.action_save);
            // Hidden until the presenter calls ShowSaveButton(true).
            _saveButton.SetVisible(false);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                // Name and number are trimmed; a null or empty field becomes an empty string
                // rather than null.
                var jobModel = new JobModel() {
                    Name = string.IsNullOrEmpty(_name?.Text) ? string.Empty : _name.Text.Trim(),
                    JobNumber = string.IsNullOrEmpty(_number?.Text) ? string.Empty : _number.Text.Trim()
                };

                var street = _street.Text;
                var city = _city.Text;
                var state = _state.Text;
                var postal = _postal.Text;
                var country = _country.Text;

                // An address is attached only when at least one address field has non-whitespace
                // text; otherwise JobAddress is left unset. Example: filling only the city with "
                // Springfield " gives an address with City "Springfield" and the other four parts
                // as empty strings, since trimming empty or whitespace-only input yields "".
                if (!string.IsNullOrWhiteSpace(street) || !string.IsNullOrWhiteSpace(city) ||
                    !string.IsNullOrWhiteSpace(state) || !string.IsNullOrWhiteSpace(postal) ||
                    !string.IsNullOrWhiteSpace(country))
                {
                    jobModel.JobAddress = new JobAddressModel()
                    {
                        Street = street.Trim(),
                        City = city.Trim(),
                        StateProv = state.Trim(),
                        PostalCode = postal.Trim(),
                        Country = country.Trim()
                    };
                }

                // No saving happens here; the model is only published to SaveTapped subscribers.
                _saveTapSub.OnNext(jobModel);

                // Returning true marks the menu event handled so it is not passed on.
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() => { Dialogs.SimpleAlert(Context, "Error", message, "Ok").Show(); });
        }

        public void PopView()
        {
            Activity.RunOnUiThread(() => { Navigation.Pop(1); });
        }

        public void ShowMessage(string message)
        {
            Activity.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Short).Show(); });
        }

        public void ShowSaveButton(bool show)
        {
            // _saveButton is assigned in OnCreateOptionsMenu, so this must not run before the menu
            // is built.
            Activity.RunOnUiThread(() => { _saveButton.SetVisible(show); });
        }

        public void ShowLoading(string message = null)
        {
            Activity.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Visible; });
        }

        public void HideLoading()
        {
            Activity.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Gone; });
        }

        public override void OnResume()
        {
            base.OnResume();
            
            // Each time the screen resumes, the name field takes focus and the keyboard is
            // requested so the user can type right away.
            _name.RequestFocus();
            var inputMethodManager = Activity?.Application?.GetSystemService(Context.InputMethodService) as
                InputMethodManager;
            inputMethodManager.ShowSoftInput(_name, ShowFlags.Implicit);
        }
    }
}
