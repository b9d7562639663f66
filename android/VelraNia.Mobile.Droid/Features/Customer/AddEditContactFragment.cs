/*
 * Backs a screen for adding or editing one contact of a customer: an outside controller drives it
 * through the IAddEditContact methods and listens to its three observables for name edits, save
 * and cancel. SetContactCustomer fills the form and only then attaches the text-change handlers,
 * so loading values does not count as a user edit; OnViewCompleted detaches them and the
 * back-press subscription. Phone rows live in ContactPhoneListAdapter, and a shared bottom sheet
 * changes the type of whichever row last asked for it, tracked in _phone and _phoneIndex. On save
 * the form values are copied back into the contact object, which is then emitted.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Extensions;
using VelraNia.Mobile.Droid.Features.Customer.Adapters;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using Google.Android.Material.BottomSheet;
using VelraNia.Mobile.UI.Extensions;

namespace VelraNia.Mobile.Droid.Features.Customer
{
    public class AddEditContactFragment : DrivenFragment, IAddEditContact
    {
        /// <summary>
        /// Emits the value of _hasChanged whenever the user backs out, either by the system back
        /// press or the toolbar home item, so the listener can decide whether to warn about
        /// discarding edits.
        /// </summary>
        public IObservable<bool> OnCancelTapped => _onCancelTapped;

        public IObservable<string> OnContactNameChanged => _onFirstNameChanged;

        public IObservable<Contact> OnSaveTapped => _onSaveTapped;

        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnCreate; used only to report failures
        /// while building the phone-type sheet.
        /// </summary>
        [Inject]
        private IReportingService _reportingService { get; set; }

        private readonly Subject<string> _onFirstNameChanged = new Subject<string>();

        private readonly Subject<bool> _onCancelTapped = new Subject<bool>();

        private readonly Subject<Contact> _onSaveTapped = new Subject<Contact>();

        /// <summary>
        /// Back-press subscription, replaced in OnResume and disposed in OnViewCompleted so at most
        /// one is live at a time.
        /// </summary>
        private IDisposable _backNavObs;

        /// <summary>
        /// True when the loaded contact has a non-zero Id; on save it makes the old copy be removed
        /// from the customer's contact list before the updated one is emitted.
        /// </summary>
        private bool _isEdit;

        /// <summary>
        /// Set by any text edit or added phone row and never reset here; reported on cancel.
        /// </summary>
        private bool _hasChanged;

        /// <summary>
        /// Remembers the requested save-button visibility because the menu item may not exist yet
        /// when ShowSaveButton runs; OnCreateOptionsMenu applies it later.
        /// </summary>
        private bool _showSaveButton;

        private TextView _firstName;

        private TextView _lastName;

        private TextView _relationship;

        private TextView _jobtitle;

        private TextView _email;

        private TextView _notes;

        private LinearLayout _relationshipHeader;

        private LinearLayout _relationshipContainer;

        private LinearLayout _jobTitleHeader;

        private LinearLayout _jobTitleContainer;

        private AndroidX.RecyclerView.Widget.RecyclerView _phoneList;

        private Button _addPhoneButton;

        private IMenuItem _saveButton;

        private ContactPhoneListAdapter _phonesAdapter;

        private BottomSheetDialog _phoneTypeBottomSheet;

        private ProgressBar _progressBar;

        private Domain.Customer _customer;

        private Contact _contact;

        /// <summary>
        /// Phone row and adapter position picked for a type change, set when the sheet opens and
        /// used by SetPhoneType.
        /// </summary>
        private ContactPhone _phone;
        
        private int _phoneIndex;

        public AddEditContactFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Properties are injected before base.OnCreate so they are available to everything the
            // base class runs from there on.
            ServiceInjector.InjectProperties(this);
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Without this flag the fragment would not receive OnCreateOptionsMenu, and the save
            // item would never appear.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_customer_edit_contact, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            this._phoneList = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.customer_contact_edit_phone_list);
            this._firstName = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_first_name);
            this._lastName = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_last_name);
            this._relationship = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_relationship);
            this._jobtitle = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_jobtitle);
            this._email = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_email);
            this._notes = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_notes);
            this._relationshipHeader = view.FindViewById<LinearLayout>(Resource.Id.customer_contact_edit_relationship_header);
            this._relationshipContainer = view.FindViewById<LinearLayout>(Resource.Id.customer_contact_edit_relationship_container);
            this._jobTitleHeader = view.FindViewById<LinearLayout>(Resource.Id.customer_contact_edit_jobtitle_header);
            this._jobTitleContainer = view.FindViewById<LinearLayout>(Resource.Id.customer_contact_edit_jobtitle_container);
            this._addPhoneButton = view.FindViewById<Button>(Resource.Id.customer_contact_edit_add_phone_button);
            this._progressBar = view.FindViewById<ProgressBar>(Resource.Id.customer_contact_edit_progress);
            LinearLayout labelFirstName = view.FindViewById<LinearLayout>(Resource.Id.customer_contact_edit_label_first_name);
            TextView labelLastName = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_label_last_name);

            // Each new row starts as a Home phone. Its key is the current count, so with two rows
            // keyed 0 and 1 the new one is keyed 2 and the adapter is told about an insert at
            // position 2.
            _addPhoneButton.SetOnClickListener(new OnClickListener(v =>
            {
                _hasChanged = true;
                _phonesAdapter.Phones.Add(_phonesAdapter.Phones.Count, new ContactPhone { Type = ContactPhoneType.Home });
                _phonesAdapter.NotifyItemInserted(_phonesAdapter.Phones.Count - 1);
            }));

            // Tapping a label moves focus to its field and asks for the soft keyboard, but only
            // when the field actually took focus.
            labelFirstName.SetOnClickListener(new OnClickListener(v =>
            {
                if(_firstName.RequestFocus())
                {
                    this.Activity.Window.SetSoftInputMode(SoftInput.StateVisible);
                }
            }));

            labelLastName.SetOnClickListener(new OnClickListener(v =>
            {
                if (_lastName.RequestFocus()) 
                {
                    this.Activity.Window.SetSoftInputMode(SoftInput.StateVisible);
                }
            }));

            // The adapter calls ShowPhoneTypeBottomSheet with a row position and its phone when
            // the user wants to change that row's type.
            _phonesAdapter = new ContactPhoneListAdapter(this.Activity, ShowPhoneTypeBottomSheet);

            _phoneList.SetAdapter(_phonesAdapter);
            _phoneList.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(this.Context));

            // The sheet is built once per view and reused for every phone row.
            SetupPhoneTypeBottomSheet();

            //Set Labels
            TextView cusomerContactLabel = view.FindViewById<TextView>(Resource.Id.customer_edit_contact);
            cusomerContactLabel.Text = LocalizedStrings.Contact;

            TextView firstNameLabel = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_label_first_name_view);
            firstNameLabel.Text = LocalizedStrings.FirstName;
            labelLastName.Text = LocalizedStrings.LastName;

            TextView relationshipLabel = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_label_relationship);
            relationshipLabel.Text = LocalizedStrings.Relationship;
            TextView jobtitleLabel = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_label_jobtitle);
            jobtitleLabel.Text = LocalizedStrings.JobTitleRole;

            TextView phoneLabel = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_label_phone);
            phoneLabel.Text = LocalizedStrings.Phone;
            _addPhoneButton.Text = LocalizedStrings.AddPhone;

            TextView emailLabel = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_label_email);
            emailLabel.Text = LocalizedStrings.Email;

            TextView notesLabel = view.FindViewById<TextView>(Resource.Id.customer_contact_edit_label_notes);
            notesLabel.Text = LocalizedStrings.Notes;

            Button deleteButton = view.FindViewById<Button>(Resource.Id.customer_contact_edit_delete);
            deleteButton.Text = LocalizedStrings.Save;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Called after the view exists, possibly after SetContactCustomer has already asked
            // for the save button, so the stored flag is applied here.
            inflater.Inflate(Resource.Menu.customer, menu);
            _saveButton = menu.FindItem(Resource.Id.menu_save);
            _saveButton.SetVisible(_showSaveButton);
            _saveButton.SetTitle(LocalizedStrings.Save);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Disposing first keeps repeated resumes from stacking subscriptions, which would emit
            // cancel more than once per back press.
            _backNavObs?.Dispose();
            _backNavObs = (this.Activity as MainActivity).BackPressListener.Subscribe(continueBack => _onCancelTapped.OnNext(_hasChanged));
        }

        protected override void OnViewCompleted()
        {
            // Detaches what OnResume and SetContactCustomer attached, so later text changes on
            // this view no longer touch the change flag or the name stream.
            _backNavObs?.Dispose();
            _backNavObs = null;

            _lastName.TextChanged -= OnTextChanged;
            _relationship.TextChanged -= OnTextChanged;
            _jobtitle.TextChanged -= OnTextChanged;
            _email.TextChanged -= OnTextChanged;
            _notes.TextChanged -= OnTextChanged;
            _firstName.TextChanged -= OnFirstNameTextChanged;
        }

        /// <summary>
        /// Marshals to the UI thread for the toast; if the fragment has no activity the message is
        /// dropped.
        /// </summary>
        public override void OnError(string message)
        {
            this.Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(this.Context, message, ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// Both the header and its container are hidden with Gone, so the section takes no space in
        /// the layout.
        /// </summary>
        public void ShowJobTitle(bool show)
        {
            this.Activity?.RunOnUiThread(() =>
            {
                _jobTitleHeader.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                _jobTitleContainer.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void ShowRelationship(bool show)
        {
            this.Activity?.RunOnUiThread(() =>
            {
                _relationshipHeader.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
                _relationshipContainer.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        /// <summary>
        /// Everything runs on the UI thread; with no activity attached nothing is loaded. Phones
        /// are shown newest first by DateCreated, and the save item is visible only when the
        /// contact already has a first name.
        /// </summary>
        public void SetContactCustomer(Domain.Customer customer, Contact contact)
        {
            this.Activity?.RunOnUiThread(() =>
            {
                _customer = customer;
                _contact = contact;
                _isEdit = contact.Id != 0;
                ShowSaveButton(!string.IsNullOrEmpty(_contact?.FirstName));
                _phonesAdapter.SetPhones(_contact.Phones.OrderByDescending(a => a.DateCreated).ToList());
                _firstName.Text = _contact.FirstName;
                _lastName.Text = _contact.LastName;
                _relationship.Text = _contact.Role;
                _jobtitle.Text = _contact.Role;
                _email.Text = _contact.Email;
                _notes.Text = _contact.Notes;

                // Handlers are attached after the fields are filled, so setting the initial text
                // does not mark the form as changed or emit a name.
                _firstName.TextChanged += OnFirstNameTextChanged;
                _lastName.TextChanged += OnTextChanged;
                _relationship.TextChanged += OnTextChanged;
                _jobtitle.TextChanged += OnTextChanged;
                _email.TextChanged += OnTextChanged; 
                _notes.TextChanged += OnTextChanged;
            });
        }

        /// <summary>
        /// Marks the form changed and forwards the new first name, or null when the event carries
        /// no text, to OnContactNameChanged.
        /// </summary>
        public void OnFirstNameTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            _hasChanged = true;
            _onFirstNameChanged.OnNext(e.Text?.ToString());
        }

        public void OnTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            _hasChanged = true;
        }

        /// <summary>
        /// The flag is stored even if the menu item is not created yet; the null-conditional call
        /// leaves the item untouched in that case.
        /// </summary>
        public void ShowSaveButton(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _showSaveButton = show;
                _saveButton?.SetVisible(show);
            });
        }

        public void ShowProgress()
        {
            this.Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        public void HideProgress()
        {
            this.Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Leaves this screen by popping one entry off the navigation stack.
        /// </summary>
        public void PopView()
        {
            NavigationHelper.Pop(1, true);
        }

        /// <summary>
        /// The row is recorded before showing so SetPhoneType knows which phone to change; a second
        /// request while the sheet is open only updates the recorded row.
        /// </summary>
        private void ShowPhoneTypeBottomSheet(int phoneIndex, ContactPhone contactPhone)
        {
            _phoneIndex = phoneIndex;
            _phone = contactPhone;

            if (!_phoneTypeBottomSheet.IsShowing)
            {
                _phoneTypeBottomSheet.Create();
                _phoneTypeBottomSheet.Show();
            }
        }

        private void HidePhoneTypeBottomSheet()
        {
            if (_phoneTypeBottomSheet.IsShowing)
            {
                _phoneTypeBottomSheet.Dismiss();
            }
        }

        /// <summary>
        /// Any exception while building the sheet is reported through the reporting service and not
        /// thrown, so the rest of OnViewReady still runs.
        /// </summary>
        private void SetupPhoneTypeBottomSheet()
        {
            try
            {
                // phone type buttons
                var phoneTypeSheetContents = LayoutInflater.Inflate(Resource.Layout.bottom_sheet_phone_type_select, null);
                var phoneTypeMobile = phoneTypeSheetContents.FindViewById<TextView>(Resource.Id.bottom_sheet_phone_type_mobile);
                var phoneTypeWork = phoneTypeSheetContents.FindViewById<TextView>(Resource.Id.bottom_sheet_phone_type_work);
                var phoneTypeHome = phoneTypeSheetContents.FindViewById<TextView>(Resource.Id.bottom_sheet_phone_type_home);
                var phoneTypeFax = phoneTypeSheetContents.FindViewById<TextView>(Resource.Id.bottom_sheet_phone_type_fax);
                var phoneTypeOther = phoneTypeSheetContents.FindViewById<TextView>(Resource.Id.bottom_sheet_phone_type_other);

                _phoneTypeBottomSheet = new BottomSheetDialog(this.Context);
                _phoneTypeBottomSheet.SetContentView(phoneTypeSheetContents);

                phoneTypeMobile.SetOnClickListener(new OnClickListener(tv =>
                {
                    SetPhoneType(ContactPhoneType.Mobile);
                }));

                phoneTypeWork.SetOnClickListener(new OnClickListener(tv =>
                {
                    SetPhoneType(ContactPhoneType.Business);
                }));

                phoneTypeHome.SetOnClickListener(new OnClickListener(tv =>
                {
                    SetPhoneType(ContactPhoneType.Home);
                }));

                phoneTypeFax.SetOnClickListener(new OnClickListener(tv =>
                {
                    SetPhoneType(ContactPhoneType.Fax);
                }));

                phoneTypeOther.SetOnClickListener(new OnClickListener(tv =>
                {
                    SetPhoneType(ContactPhoneType.Other);
                }));

                phoneTypeMobile.Text = LocalizedStrings.Mobile;
                phoneTypeWork.Text = LocalizedStrings.Work;
                phoneTypeHome.Text = LocalizedStrings.Home;
                phoneTypeFax.Text = LocalizedStrings.Fax;
                phoneTypeOther.Text = LocalizedStrings.Other;
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// The sheet is dismissed first, then the recorded phone is changed in place and only its
        /// row is redrawn; clearing _phone afterwards means each selection applies to one opened
        /// sheet.
        /// </summary>
        private void SetPhoneType(ContactPhoneType phoneType)
        {
            HidePhoneTypeBottomSheet();
            _phone.Type = phoneType;
            _phonesAdapter.NotifyItemChanged(_phoneIndex);
            _phone = null;
        }

        /// <summary>
        /// The dialog's result is passed unchanged to the caller's action; ok is given as the
        /// confirm label and cancel as the other button.
        /// </summary>
        public void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action)
        {
            var alert = Dialogs.Confirm(this.Context, header, body, ok, (stay) =>
            {
                action.Invoke(stay);
            }, cancel);

            alert.Show();
        }

        /// <summary>
        /// The base handler runs after either branch, and its result is returned for every item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_save)
            {
                // For an edit, every contact with the same ContactId is removed from the
                // customer's list first, leaving the emitted contact as the one to store.
                if(_isEdit)
                {
                    _customer.Contacts = _customer.Contacts.Where(a => a.ContactId != _contact.ContactId).ToList();
                }
                // An unset DateCreated marks a contact never saved, so it gets a creation time;
                // otherwise only the update time moves. Both use UTC.
                if(_contact.DateCreated == DateTime.MinValue)
                {
                    _contact.DateCreated = DateTime.UtcNow;
                }
                else
                {
                    _contact.DateUpdated = DateTime.UtcNow;
                }
                _contact.FirstName = _firstName.Text;
                _contact.LastName = _lastName.Text;
                // One Role field serves both views: residential customers take the relationship
                // text, every other customer type takes the job-title text.
                _contact.Role = _customer.Type == CustomerType.Residential ? _relationship.Text : _jobtitle.Text;
                _contact.Email = _email.Text;
                _contact.Notes = _notes.Text;
                // The adapter's rows, including any added or retyped here, replace the contact's
                // phone list.
                _contact.Phones = _phonesAdapter.Phones.Values.ToList();
                _onSaveTapped.OnNext(_contact);
            }
            else if (item.ItemId == Android.Resource.Id.Home)
            {
                _onCancelTapped.OnNext(_hasChanged);
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Unlike OnError, this shows the toast directly on the calling thread.
        /// </summary>
        public void ShowMessage(string message)
        {
            Toast.MakeText(this.Context, message, ToastLength.Short).Show();
        }
    }
}
