/*
 * Collects a new task's name and code and reports a save request as a TaskModel, reusing a
 * team-creation layout whose labels are replaced at view creation. Name edits stream through
 * NameTextChanged so that subscribers can call ShowSaveButton, which toggles a save item that
 * starts hidden. The customer-related members exist only to satisfy the view interface: their
 * observables never emit and their methods do nothing. Loading, messages and errors are shown
 * inside RunOnUiThread calls, and PopView leaves by popping one navigation entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.TaskAdd
{
    public class TaskAddFragment : DrivenFragment, IJobTaskAddView<TaskModel>
    {
        private readonly Subject<object> _cancelTapSub = new Subject<object>();
        private readonly Subject<TaskModel> _saveTapSub = new Subject<TaskModel>();
        private readonly Subject<string> _taskNameChangeSub = new Subject<string>();
        
        private EditText _name;
        private EditText _code;
        private IMenuItem _saveButton;
        private ProgressBar _progressBar;

        public IObservable<object> CancelTapped => _cancelTapSub;
        public IObservable<TaskModel> SaveTapped => _saveTapSub;
        public IObservable<string> NameTextChanged => _taskNameChangeSub;
        
        /// <summary>
        /// Observable.Never produces no values and never completes, so subscribers to these four
        /// streams receive nothing.
        /// </summary>
        public IObservable<object> CustomerPickerTapped => Observable.Never<object>();
        public IObservable<CustomerPickerItem> CustomerSelected => Observable.Never<CustomerPickerItem>();
        public IObservable<object> DeleteCustomerTapped => Observable.Never<object>();
        public IObservable<object> EditCustomerTapped => Observable.Never<object>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.InjectProperties();
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.teamcreate_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _name = view.FindViewById<EditText>(Resource.Id.name);
            _code = view.FindViewById<EditText>(Resource.Id.code);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);

            // Each row gets a FocusEditTextOnClickListener bound to its own field: the name row to
            // _name, and the zip-code row to _code.
            view.FindViewById<LinearLayout>(Resource.Id.teamCreateName).SetOnClickListener(
                new FocusEditTextOnClickListener(_name, Activity));

            view.FindViewById<LinearLayout>(Resource.Id.teamCreateZipCode).SetOnClickListener(
                new FocusEditTextOnClickListener(_code, Activity));

            _name.TextChanged += (sender, args) => { _taskNameChangeSub.OnNext(args.Text.ToString()); };

            TextView teamCreateLabelTV = view.FindViewById<TextView>(Resource.Id.teamCreateLabel);
            teamCreateLabelTV.Text = UI.LocalizedStrings.Task;

            TextView teamCreateNameLabelTV = view.FindViewById<TextView>(Resource.Id.teamCreateNameLabel);
            teamCreateNameLabelTV.Text = UI.LocalizedStrings.Name;

            TextView teamCreateZipCodeLabelTV = view.FindViewById<TextView>(Resource.Id.teamCreateZipCodeLabel);
            // The zip-code row of the reused layout is relabelled to hold the task code.
            teamCreateZipCodeLabelTV.Text = UI.LocalizedStrings.Code;

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.common_menu, menu);
            _saveButton = menu.FindItem(Resource.Id.save);
            // Hidden until a caller shows it through ShowSaveButton.
            _saveButton.SetVisible(false);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.save)
            {
                // Null or empty fields become string.Empty, and other fields are trimmed. For
                // example, "  Design " is saved as "Design", and a whitespace-only name is saved
                // as an empty string.
                var task = new TaskModel()
                {
                    Name = string.IsNullOrEmpty(_name?.Text) ? string.Empty : _name.Text.Trim(),
                    Code = string.IsNullOrEmpty(_code?.Text) ? string.Empty : _code.Text.Trim()
                };

                _saveTapSub.OnNext(task);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() => { Dialogs.SimpleAlert(Context, UI.LocalizedStrings.Error, message).Show(); });
        }

        public void PopView()
        {
            // Removes only this screen from the navigation stack.
            NavigationHelper.Pop(1);
        }

        public void ShowMessage(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                Toast t = Toast.MakeText(Context, message, ToastLength.Short);
                t.Show();
            });
        }

        public void ShowSaveButton(bool show)
        {
            Activity.RunOnUiThread(() => { _saveButton.SetVisible(show); });
        }

        /// <summary>
        /// The message argument is accepted but not displayed; only the progress bar becomes
        /// visible.
        /// </summary>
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
            // Focuses the name field and forces the soft keyboard up each time the fragment
            // resumes, so typing can start without a tap.
            _name.RequestFocus();
            ((InputMethodManager) Activity?.Application?.GetSystemService(Context.InputMethodService))
                .ShowSoftInput(_name, ShowFlags.Forced);
        }

        /// <summary>
        /// No-op members required by the view interface; this screen has no customer section.
        /// </summary>
        public void ShowCustomerPickerPlaceHolder(bool show) { }
        public void ShowCustomerData(bool show, Domain.Customer customer) { }
        public void PresentCustomerPicker(Func<Task<IEnumerable<CustomerPickerItem>>> getData, Func<Task<bool>> dataRefreshed) { }
        public void ShowEditCustomerView(Domain.Customer customer) { }
    }
}
