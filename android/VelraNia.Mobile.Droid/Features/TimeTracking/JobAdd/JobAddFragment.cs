/*
 * Provides the add-job form, with name, number, address and description fields plus a customer
 * section, driven by a presenter through IJobAddView. User actions leave the fragment only as
 * events on the Subject-backed observables. The presenter answers by calling back methods such as
 * ShowCustomerData, ShowSaveButton or PopView, and most of these post their work to the UI thread.
 * OnViewReady has to run before those callbacks because it finds every view they touch. On save
 * the field values are trimmed into a JobModel, tied to the customer last passed to
 * ShowCustomerData, and emitted through SaveTapped.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.Customer;
using VelraNia.Mobile.Droid.Features.Customer.AddEditCustomer;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using System;
using System.Reactive.Subjects;
using System.Linq;
using Android.App;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.JobAdd
{
    using Customer = VelraNia.Mobile.Domain.Customer;

    public class JobAddFragment : DrivenFragment, IJobAddView
    {
        /// <summary>
        /// Holds the customer last passed to ShowCustomerData. Only its CustomerId is read on save,
        /// and when it is null the job is saved without one.
        /// </summary>
        private Customer _customer;

        // Inputs
        private EditText _name;
        private EditText _number;
        private EditText _street;
        private EditText _city;
        private EditText _state;
        private EditText _postal;
        private EditText _country;
        private EditText _description;

        private LinearLayout _emptyCustomerPlaceHolder;
        private RelativeLayout _customerInfoPlaceHolder;
        private TextView _deleteIcon;
        private TextView _customerAddress1;
        private TextView _customerAddress2;
        private TextView _customerAddress3;
        private TextView _customerLogo;
        private TextView _editCustomerLink;
        private IMenuItem _saveButton;
        private ProgressBar _progressBar;
        /// <summary>
        /// Remembers the requested save-button visibility, because ShowSaveButton can be called
        /// before OnCreateOptionsMenu has created the menu item. The menu applies this value when
        /// it is built.
        /// </summary>
        bool _showSaveButton = false;

        /// <summary>
        /// These are filled by ServiceInjector.InjectProperties in OnCreateView.
        /// </summary>
        [Inject] private IViewFactory _viewFactory { get; set; }
        [Inject] private IDialogsFactory _dialogsFactory { get; set; }

        // Observables
        // =========================================================================
        private readonly Subject<object> _cancelTapSub = new Subject<object>();
        /// <summary>
        /// Each subject is exposed only as IObservable, so subscribers can listen but only this
        /// fragment raises events. Tap events carry null because only the fact of the tap matters.
        /// </summary>
        public IObservable<object> CancelTapped { get { return _cancelTapSub; } }

        private readonly Subject<JobModel> _saveTapSub = new Subject<JobModel>();
        public IObservable<JobModel> SaveTapped { get { return _saveTapSub; } }

        private readonly Subject<string> _jobNameChangedSub = new Subject<string>();
        public IObservable<string> NameTextChanged { get { return _jobNameChangedSub; } }

        private readonly Subject<object> _customerPickerTappedSub = new Subject<object>();
        public IObservable<object> CustomerPickerTapped { get { return _customerPickerTappedSub; } }

        private readonly Subject<CustomerPickerItem> _customerSlectedSub = new Subject<CustomerPickerItem>();
        public IObservable<CustomerPickerItem> CustomerSelected { get { return _customerSlectedSub; } }

        private readonly Subject<object> _deleteCustomerTappedSub = new Subject<object>();
        public IObservable<object> DeleteCustomerTapped { get { return _deleteCustomerTappedSub; } }

        private readonly Subject<object> _editCustomerTappedSub = new Subject<object>();
        public IObservable<object> EditCustomerTapped { get { return _editCustomerTappedSub; } }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            VelraNia
                .Mobile
                .Services
                .ServiceInjector
                .InjectProperties(this);

            // Without this flag Android does not call OnCreateOptionsMenu, so the save button
            // would never be created.
            HasOptionsMenu = true;

            var view = inflater.Inflate(Resource.Layout.Job_Add_Fragment, container, false);
            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _name = view.FindViewById<EditText>(Resource.Id.edit_name);
            _number = view.FindViewById<EditText>(Resource.Id.edit_number);
            _street = view.FindViewById<EditText>(Resource.Id.edit_street);
            _city = view.FindViewById<EditText>(Resource.Id.edit_city);
            _state = view.FindViewById<EditText>(Resource.Id.edit_state);
            _postal = view.FindViewById<EditText>(Resource.Id.edit_postal);
            _country = view.FindViewById<EditText>(Resource.Id.edit_country);
            _description = view.FindViewById<EditText>(Resource.Id.edit_description);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);

            _emptyCustomerPlaceHolder = view.FindViewById<LinearLayout>(Resource.Id.empty_customer_select_placeholder);
            _customerInfoPlaceHolder = view.FindViewById<RelativeLayout>(Resource.Id.customer_data_placeholder);
            _customerAddress1 = view.FindViewById<TextView>(Resource.Id.customer_address_1);
            _customerAddress2 = view.FindViewById<TextView>(Resource.Id.customer_address_2);
            _customerAddress3 = view.FindViewById<TextView>(Resource.Id.customer_address_3);
            _customerLogo = view.FindViewById<TextView>(Resource.Id.customer_data_placeholder_icon);
            _editCustomerLink = view.FindViewById<TextView>(Resource.Id.edit_customer_link);
            _deleteIcon = view.FindViewById<TextView>(Resource.Id.remove_customer_link);

            // A tap anywhere on an input row goes to a listener that holds that row's EditText,
            // which makes the whole row the target for its field.
            view.FindViewById<LinearLayout>(Resource.Id.name_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_name, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.number_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_number, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.street_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_street, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.city_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_city, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.state_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_state, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.postal_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_postal, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.country_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_country, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.description_input_row).SetOnClickListener(new FocusEditTextOnClickListener(_description, Activity));

            _emptyCustomerPlaceHolder.SetOnClickListener(new OnClickListener(v => _customerPickerTappedSub.OnNext(null)));
            _deleteIcon.SetOnClickListener(new OnClickListener(v => _deleteCustomerTappedSub.OnNext(null)));
            _editCustomerLink.SetOnClickListener(new OnClickListener(v => _editCustomerTappedSub.OnNext(null)));

            // This fires on every change, including text set in code by LoadJobDetails, so
            // subscribers also see the name of a loaded job.
            _name.TextChanged += (sender, eventArgs) => _jobNameChangedSub.OnNext(eventArgs.Text.ToString());

            // Header texts are set at runtime from LocalizedStrings and not taken from the layout.
            var managementLabel = view.FindViewById<TextView>(Resource.Id.manage_header);
            managementLabel.Text = LocalizedStrings.Job;

            var nameLabel = view.FindViewById<TextView>(Resource.Id.name_header);
            nameLabel.Text = LocalizedStrings.Name;

            var numberLabel = view.FindViewById<TextView>(Resource.Id.number_header);
            numberLabel.Text = LocalizedStrings.Number;

            var customerHeaderLabel = view.FindViewById<TextView>(Resource.Id.customer_header);
            customerHeaderLabel.Text = LocalizedStrings.Customer;
            _editCustomerLink.Text = LocalizedStrings.EditCustomerDetails;

            var locationHeaderLabel = view.FindViewById<TextView>(Resource.Id.location_header);
            locationHeaderLabel.Text = LocalizedStrings.Address;

            var streetLabel = view.FindViewById<TextView>(Resource.Id.street_header);
            streetLabel.Text = LocalizedStrings.Street;

            var cityLabel = view.FindViewById<TextView>(Resource.Id.city_header);
            cityLabel.Text = LocalizedStrings.City;

            var stateLabel = view.FindViewById<TextView>(Resource.Id.state_header);
            stateLabel.Text = LocalizedStrings.StateProvince;

            var postalLabel = view.FindViewById<TextView>(Resource.Id.postal_header);
            postalLabel.Text = LocalizedStrings.PostalCode;

            var countryLabel = view.FindViewById<TextView>(Resource.Id.country_header);
            countryLabel.Text = LocalizedStrings.Country;

            var descriptionLabel = view.FindViewById<TextView>(Resource.Id.description_header);
            descriptionLabel.Text = LocalizedStrings.Description;

        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.Toolbar_SaveButton_Menu, menu);

            _saveButton = menu.FindItem(Resource.Id.toolbar_save);
            // Applies the visibility stored by any earlier ShowSaveButton call.
            _saveButton.SetVisible(_showSaveButton);
            _saveButton.SetTitle((LocalizedStrings.Save));
        }


        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.toolbar_save)
            {
                // Blank or whitespace-only inputs become empty strings and other values are
                // trimmed, so "  Roof repair " becomes "Roof repair" and "   " becomes "".
                // Description checks only IsNullOrEmpty, but whitespace-only text still trims to
                // "".
                var model = new JobModel
                {
                    Name = string.IsNullOrWhiteSpace(_name?.Text) ? string.Empty : _name.Text.Trim(),
                    JobNumber = string.IsNullOrWhiteSpace(_number?.Text) ? string.Empty : _number.Text.Trim(),
                    Description = string.IsNullOrEmpty(_description?.Text) ? string.Empty : _description.Text.Trim(),
                    JobAddress = new JobAddressModel
                    {
                        Street = string.IsNullOrWhiteSpace(_street?.Text) ? string.Empty : _street.Text.Trim(),
                        City = string.IsNullOrWhiteSpace(_city?.Text) ? string.Empty : _city.Text.Trim(),
                        StateProv = string.IsNullOrWhiteSpace(_state?.Text) ? string.Empty : _state.Text.Trim(),
                        PostalCode = string.IsNullOrWhiteSpace(_postal?.Text) ? string.Empty : _postal.Text.Trim(),
                        Country = string.IsNullOrWhiteSpace(_country?.Text) ? string.Empty : _country.Text.Trim()
                    }
                };
                // Without a stored customer, CustomerId is left at whatever JobModel gives it by
                // default.
                if (_customer != null)
                    model.CustomerId = _customer.CustomerId;

                // The button is disabled before the event is emitted so a second tap cannot send a
                // duplicate model. Only ShowSaveButton turns it back on.
                _saveButton.SetEnabled(false);

                _saveTapSub.OnNext(model);
                // Returning true marks the save item as handled; any other item goes to the base
                // class.
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnError(string message)
        {
            // Errors appear as a modal alert, while ShowMessage uses a short toast.
            Activity.RunOnUiThread(() =>
            Dialogs.SimpleAlert(Context, LocalizedStrings.Error, message)
                .Show());
        }

        public void PopView()
        {
            // The keyboard opened for the name field is dismissed before the screen leaves the
            // stack.
            _name.DismissKeyboard(Activity);
            NavigationHelper.Pop();
        }

        public void ShowMessage(string message)
        {
            Activity.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
        }

        public void ShowSaveButton(bool show)
        {
            // The null-conditional calls cover the case where the menu item does not exist yet.
            // The stored flag is then applied by OnCreateOptionsMenu.
            Activity.RunOnUiThread(() =>
            {
                _saveButton?.SetVisible(show);
                _saveButton?.SetEnabled(show);
                _showSaveButton = show;
            });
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
            // The keyboard is raised on the name field on every resume, and OnStop dismisses it.
            _name.ShowKeyboard(Activity);
        }

        public override void OnStop()
        {
            _name.DismissKeyboard(Activity);
            base.OnStop();
        }

        /// <summary>
        /// The empty placeholder and the edit link are toggled in opposite ways: when show is true
        /// the picker placeholder is visible and the link is hidden. PresentEditCustomerLink also
        /// sets the link, so whichever call runs last decides its visibility.
        /// </summary>
        public void ShowCustomerPickerPlaceHolder(bool show)
        {
            Activity.RunOnUiThread(() =>
            {
                _emptyCustomerPlaceHolder.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                _editCustomerLink.Visibility = show ? ViewStates.Gone : ViewStates.Visible;
            });
        }

        /// <summary>
        /// The customer is stored at once, before the UI-thread post, so a save right after this
        /// call already uses it. When show is false the customer section is hidden.
        /// </summary>
        public void ShowCustomerData(bool show, Customer customer)
        {
            _customer = customer;

            Activity.RunOnUiThread(() =>
            {
                _customerInfoPlaceHolder.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                _customerInfoPlaceHolder.Invalidate();

                if (show)
                {
                    // Business customers show their business name. Other customers show their
                    // first contact's full name, or no text when there are no contacts.
                    _customerAddress1.Text = customer.Type == CustomerType.Business
                        ? customer.BusinessName
                        : customer.Contacts.FirstOrDefault()?.FullName;

                    // Blank address lines are set to Gone so the remaining lines close up.
                    if (!string.IsNullOrWhiteSpace(customer.StreetDisplay))
                    {
                        _customerAddress2.Text = customer.StreetDisplay;
                        _customerAddress2.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _customerAddress2.Visibility = ViewStates.Gone;
                    }

                    if (!string.IsNullOrWhiteSpace(customer.CityStateZip))
                    {
                        _customerAddress3.Text = customer.CityStateZip;
                        _customerAddress3.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _customerAddress3.Visibility = ViewStates.Gone;
                    }

                    // Only the Business and Residential types set an icon; any other type keeps
                    // the text that was there before.
                    if (CustomerType.Business.Equals(_customer.Type))
                    {
                        _customerLogo.Text = Resources.GetString(Resource.String.icon_briefcase);
                    }
                    else if (CustomerType.Residential.Equals(_customer.Type))
                    {
                        _customerLogo.Text = Resources.GetString(Resource.String.icon_home);
                    }
                }
            });
        }

        public void PresentCustomerPicker(CustomerPickerParam paramz)
        {
            Activity.RunOnUiThread(() =>
            {
                // The factory result is cast with "as" to CustomerPickerFragment for the push, so
                // any other type would give null.
                var view = _viewFactory.GetPickerView<ICustomerPickerView, CustomerPickerItem>(paramz) as CustomerPickerFragment;

                NavigationHelper.Push(view, "customer_search", LocalizedStrings.Customers);
            });
        }

        public void ShowEditCustomerView(Customer customer)
        {
            Activity.RunOnUiThread(() =>
            {
                // The customer to edit is handed to the edit screen inside
                // AddEditCustomerViewParam.
                var param = new AddEditCustomerViewParam(customer);
                var view = _viewFactory.GetView<IAddEditCustomerView>(param) as AddEditCustomerFragment;
                NavigationHelper.Push(view, "add_edit_customer", LocalizedStrings.EditCustomer);
            });
        }

        public void LoadJobDetails(Job job)
        {
            Activity.RunOnUiThread(() =>
            {

                // Fills the form from an existing job. A null JobAddress leaves all five address
                // fields empty.
                _name.Text = job.Name;
                _number.Text = job.JobNumber;
                _description.Text = job.Description;
                _street.Text = job.JobAddress?.Street;
                _city.Text = job.JobAddress?.City;
                _state.Text = job.JobAddress?.State;
                _postal.Text = job.JobAddress?.PostalCode;
                _country.Text = job.JobAddress?.Country;
            });
        }

        public void SetTitle(string title)
        {
        }

        public void PresentEditCustomerLink(bool presentLink)
        {
            Activity.RunOnUiThread(() =>
            {
                _editCustomerLink.Visibility = presentLink ? ViewStates.Visible : ViewStates.Gone;
                _editCustomerLink.Invalidate();
            });
        }

        /// <summary>
        /// Unlike most methods here this one is not posted to the UI thread, so it must be called
        /// on the UI thread. Invisible keeps the icon's space in the layout, while Gone would not.
        /// </summary>
        public void HideRemoveCustomerButton(bool hideButton)
        {
            _deleteIcon.Visibility = hideButton ? ViewStates.Invisible : ViewStates.Visible;
        }

        public void ShowConfirmJobChangeDialog(string warningDialogTitle,
            string jobAddExistingAssociationWarningDescription, string cancelText, string okText,
            Action<bool> confirmationAction)
        {
            // Dialogs.Confirm takes okText before the callback and cancelText after it. The
            // confirmed flag is passed unchanged to confirmationAction.
            Dialogs.Confirm(Context, warningDialogTitle, jobAddExistingAssociationWarningDescription, okText,
                confirmed =>
                {
                    confirmationAction(confirmed);
                }, cancelText).Show();
        }
    }
}
