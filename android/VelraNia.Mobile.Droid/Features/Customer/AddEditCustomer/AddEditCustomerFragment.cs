/*
 * A form for adding or editing a customer, either an individual or a business, that a presenter
 * drives through IAddEditCustomerView and watches through four observables. OnViewReady binds and
 * localizes the views. SetCustomer fills the form from a domain customer and then starts watching
 * the required name fields. Switching type or saving copies the visible form back into the shared
 * _customer and _contact before an event is published. Each form has its own phone list adapter,
 * and both share one bottom sheet for choosing a phone type. Back presses and the Home button
 * publish the current _hasChanged flag for the presenter to act on.
 */
using System;
using System.Linq;
using Google.Android.Material.BottomSheet;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Text;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.Services;
using Android.Graphics;
using System.Linq.Expressions;
using VelraNia.Mobile.Droid.Features.Customer.Adapters;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using LocalizedStrings = VelraNia.Mobile.UI.LocalizedStrings;
using Resource = VelraNia.Mobile.Droid.Resource;

namespace VelraNia.Mobile.Droid.Features.Customer.AddEditCustomer
{
	public class AddEditCustomerFragment : DrivenFragment, IAddEditCustomerView, View.IOnClickListener
	{
		/// <summary>
		/// Role written to the contact whenever the individual form is read back or the Individual
		/// radio button is tapped. Tapping Business sets the role to null before the job-title
		/// field takes over.
		/// </summary>
		private const string IndividualRole = "Customer";

		/// <summary>
		/// Each subject backs one of the observables below. The presenter subscribes to the
		/// IObservable side, and only this fragment calls OnNext.
		/// </summary>
		private readonly System.Reactive.Subjects.Subject<bool> _onCancelTapped = new System.Reactive.Subjects.Subject<bool>();
		private readonly System.Reactive.Subjects.Subject<Domain.Customer> _onSaveTapped = new System.Reactive.Subjects.Subject<Domain.Customer>();
		private readonly System.Reactive.Subjects.Subject<CustomerType> _customerTypeChange = new System.Reactive.Subjects.Subject<CustomerType>();
		private readonly System.Reactive.Subjects.Subject<bool> _customerDataChange = new System.Reactive.Subjects.Subject<bool>();
		
		public IObservable<bool> CancelTapped => _onCancelTapped;
		public IObservable<Domain.Customer> SaveTapped => _onSaveTapped;
		public IObservable<CustomerType> CustomerTypeChanged => _customerTypeChange;
		public IObservable<bool> CustomerDataChanged => _customerDataChange;

		/// <summary>
		/// Subscription to the activity's back-press stream. It is replaced in OnResume and
		/// disposed in OnViewCompleted so that at most one handler from this fragment is active.
		/// </summary>
		private IDisposable _backNavigationObservable;

		/// <summary>
		/// True when the loaded customer has a non-zero Id. GetUserDefinedCustomerValues reads it
		/// to decide whether to build a blank customer.
		/// </summary>
		private bool _isEdit;
		/// <summary>
		/// Sent with back and cancel events. OnTextChanged overwrites it with the form's validity,
		/// and adding a phone sets it to true.
		/// </summary>
		private bool _hasChanged;
		/// <summary>
		/// Starts as true, so a menu built before SetCustomer checks the individual first-name
		/// field. Only SetCustomer updates it, and a radio-button switch leaves it unchanged.
		/// </summary>
		private bool _isIndividual = true;

		private IMenuItem _saveButton;

		private ProgressBar _progressBar;

		private RadioButton _individualTypeRadioBtn;
		private RadioButton _businessTypeRadioBtn;

		private LinearLayout _customerView;
		private LinearLayout _businessView;

		private TextView _customerFirstName;
		private TextView _customerLastName;
		private TextView _addressStreet;
		private TextView _addressCity;
		private TextView _addressState;
		private TextView _addressPostalCode;
		private TextView _addressCountry;
		private TextView _email;
		private TextView _notes;

		private TextView _companyName;
		
		private TextView _generalInfoPhone;
		private TextView _generalInfoWebsite;
		private TextView _generalInfoNotes;
		
		private TextView _primaryContactFirstName;
		private TextView _primaryContactLastName;
		private TextView _primaryContactJobTitle;
		private TextView _primaryContactEmail;
		private TextView _primaryContactNotes;

		private TextView _companyAddressStreet;
		private TextView _companyAddressCity;
		private TextView _companyAddressState;
		private TextView _companyAddressPostalCode;
		private TextView _companyAddressCountry;



		private ContactPhoneListAdapter _individualPhonesAdapter;
		private ContactPhoneListAdapter _companyPhonesAdapter;

		private BottomSheetDialog _phoneTypeBottomSheet;
		
		private Domain.Customer _customer;
		/// <summary>
		/// The contact being edited. Both the individual and business forms read from and write to
		/// this one object, which is why switching type keeps the name, email and phones.
		/// </summary>
		private Contact _contact;
		/// <summary>
		/// The phone row whose type is being chosen, stored by ShowPhoneTypeBottomSheet and
		/// consumed and cleared by SetPhoneType.
		/// </summary>
		private ContactPhone _phone;
		private int _phoneIndex;
		
		/// <summary>
		/// Filled by ServiceInjector during OnCreate. Before that it is unset, so nothing that
		/// reports exceptions may run earlier.
		/// </summary>
		[Inject]
		IReportingService _reportingService { get; set; }

		public override void OnCreate(Bundle savedInstanceState)
		{
			// Injection runs before base.OnCreate so that the reporting service is ready for any
			// lifecycle step the base class triggers.
			ServiceInjector.InjectProperties(this);
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Without this flag Android never calls OnCreateOptionsMenu, and the Save button would
			// not exist.
			base.HasOptionsMenu = true;
			return inflater.Inflate(Resource.Layout.AddCustomer, container, false);
		}

		/// <summary>
		/// Caches every input view in fields, wires the type radio buttons to OnClick, and creates
		/// one phone adapter per form. It then builds the phone-type sheet, enlarges the tap
		/// targets and writes localized text into every label.
		/// </summary>
		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.AddCustomerFragmentProgressBar);
			
			_individualTypeRadioBtn = view.FindViewById<RadioButton>(Resource.Id.TypeIndividualBtn);
			_businessTypeRadioBtn = view.FindViewById<RadioButton>(Resource.Id.TypeBusinessBtn);
			
			// Both radio buttons route to OnClick, which switches on the view id.
			_individualTypeRadioBtn.SetOnClickListener(this);
			_businessTypeRadioBtn.SetOnClickListener(this);
			
			_customerView = view.FindViewById<LinearLayout>(Resource.Id.IndividualView);
			_businessView = view.FindViewById<LinearLayout>(Resource.Id.BusinessView);
			
			_customerFirstName = view.FindViewById<TextView>(Resource.Id.IndividualFirstName);
			_customerLastName = view.FindViewById<TextView>(Resource.Id.IndividualLastName);
			_addressStreet = view.FindViewById<TextView>(Resource.Id.IndividualStreetAddress);
			_addressCity = view.FindViewById<TextView>(Resource.Id.IndividualCity);
			_addressState = view.FindViewById<TextView>(Resource.Id.IndividualState);
			_addressPostalCode = view.FindViewById<TextView>(Resource.Id.IndividualPostalCode);
			_addressCountry = view.FindViewById<TextView>(Resource.Id.IndividualCountry);
			_email = view.FindViewById<TextView>(Resource.Id.IndividualEmail);
			_notes = view.FindViewById<TextView>(Resource.Id.IndividualNotes);

			_companyName = view.FindViewById<TextView>(Resource.Id.CompanyName);
			_generalInfoPhone = view.FindViewById<TextView>(Resource.Id.CompanyPhone);
			_generalInfoWebsite = view.FindViewById<TextView>(Resource.Id.CompanyWebsite);
			_generalInfoNotes = view.FindViewById<TextView>(Resource.Id.CompanyNotes);
			_primaryContactFirstName = view.FindViewById<TextView>(Resource.Id.PrimaryContactFirstName);
			_primaryContactLastName = view.FindViewById<TextView>(Resource.Id.PrimaryContactLastName);
			_primaryContactJobTitle = view.FindViewById<TextView>(Resource.Id.PrimaryContactJobTitle);
			_primaryContactEmail = view.FindViewById<TextView>(Resource.Id.PrimaryContactEmail);
			_primaryContactNotes = view.FindViewById<TextView>(Resource.Id.PrimaryContactNotes);
			
			_companyAddressStreet = view.FindViewById<TextView>(Resource.Id.CompanyStreetAddress);
			_companyAddressCity = view.FindViewById<TextView>(Resource.Id.CompanyAddressCity);
			_companyAddressState = view.FindViewById<TextView>(Resource.Id.CompanyAddressState);
			_companyAddressPostalCode = view.FindViewById<TextView>(Resource.Id.CompanyPostalCode);
			_companyAddressCountry = view.FindViewById<TextView>(Resource.Id.CompanyAddressCountry);

			var businessPhoneList = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.AddCustomerBusinessPhonesList);
			var individualPhoneList = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.AddCustomerIndividualPhonesList);

			var individualPhoneAddButton = view.FindViewById<Button>(Resource.Id.AddCustomerAddPhoneBtn);
			// The lambda reads _individualPhonesAdapter only when the button is clicked, so it can
			// be wired before the adapter is created below. The new phone's key equals the current
			// count. With phones at keys 0 and 1, the new Home phone gets key 2, and row 2 is
			// announced as inserted.
			individualPhoneAddButton.SetOnClickListener(new OnClickListener(v =>
			{
				_hasChanged = true;
				_individualPhonesAdapter.Phones.Add(_individualPhonesAdapter.Phones.Count, new ContactPhone {Type = ContactPhoneType.Home});
				_individualPhonesAdapter.NotifyItemInserted(_individualPhonesAdapter.Phones.Count - 1);
			}));

			var businessPhoneAddButton = view.FindViewById<Button>(Resource.Id.AddCustomerBusinessAddPhoneBtn);
			// Works like the individual add button, but the new phone defaults to Work. Both
			// buttons set _hasChanged so that leaving the screen counts as having unsaved edits.
			businessPhoneAddButton.SetOnClickListener(new OnClickListener(v =>
			{
				_hasChanged = true;
				_companyPhonesAdapter.Phones.Add(_companyPhonesAdapter.Phones.Count, new ContactPhone { Type = ContactPhoneType.Work });
				_companyPhonesAdapter.NotifyItemInserted(_companyPhonesAdapter.Phones.Count - 1);
			}));

			// Each adapter calls ShowPhoneTypeBottomSheet with a row index and its phone when the
			// user asks to change that phone's type.
			_individualPhonesAdapter = new ContactPhoneListAdapter(Activity, ShowPhoneTypeBottomSheet);
			individualPhoneList.SetAdapter(_individualPhonesAdapter);
			individualPhoneList.SetLayoutManager(new LinearLayoutManager(Context));
			
			_companyPhonesAdapter = new ContactPhoneListAdapter(Activity, ShowPhoneTypeBottomSheet);
			businessPhoneList.SetAdapter(_companyPhonesAdapter);
			businessPhoneList.SetLayoutManager(new LinearLayoutManager(Context));

			// Must run after LayoutInflater and Context are available. Any failure is reported
			// rather than thrown, so the view still finishes loading.
			SetupPhoneTypeBottomSheet();

			SetupLargerTouchTextAreas(view);

			// From here to the end of the method, the code only replaces label text with
			// LocalizedStrings values, and each label is looked up by its resource id.
			var customerTypeTextView = view.FindViewById<TextView>(Resource.Id.AddCustomerAddressTypeTitle);
			customerTypeTextView.Text = LocalizedStrings.CustomerType;

			var individualRadioButton = view.FindViewById<RadioButton>(Resource.Id.TypeIndividualBtn);
			individualRadioButton.Text = LocalizedStrings.Individual;

			var businessRadioButton = view.FindViewById<RadioButton>(Resource.Id.TypeBusinessBtn);
			businessRadioButton.Text = LocalizedStrings.Business;

			var customerIndividualCustomerView = view.FindViewById<TextView>(Resource.Id.AddCustomerTypeCustomerItem);
			customerIndividualCustomerView.Text = LocalizedStrings.Customer;

			var customerIndividualCustomerFirstName = view.FindViewById<TextView>(Resource.Id.IndividualFirstNameLabel);
			customerIndividualCustomerFirstName.Text = LocalizedStrings.FirstName;

			var customerIndividualCustomerLastName = view.FindViewById<TextView>(Resource.Id.IndividualLastNameLabel);
			customerIndividualCustomerLastName.Text = LocalizedStrings.LastName;

			var customerIndividualCustomerAddress = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerAddressView);
			customerIndividualCustomerAddress.Text = LocalizedStrings.Address;

			var customerIndividualCustomerAddressStreet = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerAddresStreetItem);
			customerIndividualCustomerAddressStreet.Text = LocalizedStrings.Street;

			var customerIndividualCustomerAddressCity = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerAddresCityItem);
			customerIndividualCustomerAddressCity.Text = LocalizedStrings.City;

			var customerIndividualCustomerAddressState = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerAddresStateItem);
			customerIndividualCustomerAddressState.Text = LocalizedStrings.State;

			var customerIndividualCustomerAddressPostalCode = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerAddresPostalCodeItem);
			customerIndividualCustomerAddressPostalCode.Text = LocalizedStrings.PostalCode;

			var customerIndividualCustomerAddressCountry = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerAddresCountryItem);
			customerIndividualCustomerAddressCountry.Text = LocalizedStrings.Country;

			var customerIdividualCustomerPhone = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerPhoneView);
			customerIdividualCustomerPhone.Text = LocalizedStrings.Phone;

			individualPhoneAddButton.Text = LocalizedStrings.AddPhone;

			var customerIndividualCustomerEmail = view.FindViewById<TextView>(Resource.Id.AddCustomerIndividualCustomerEmailView);
			customerIndividualCustomerEmail.Text = LocalizedStrings.Email;

			var customerIdividualCustomerNoteView = view.FindViewById<TextView>(Resource.Id.AddCustomerTypeCustomerNotesItemView);
			customerIdividualCustomerNoteView.Text = LocalizedStrings.Notes;

			var customerBusinessView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessViewItem);
			customerBusinessView.Text = LocalizedStrings.CompanyName;

			var customerBusinessAddressView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessAddressItem);
			customerBusinessAddressView.Text = LocalizedStrings.Address;

			var customerBusinessAddressStreetView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessAddresStreetItem);
			customerBusinessAddressStreetView.Text = LocalizedStrings.Street;

			var customerBusinessAddressCityView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessAddresCityCompnayItem);
			customerBusinessAddressCityView.Text = LocalizedStrings.City;

			var customerBusinessAddressStateView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessAddresStateCompnayItem);
			customerBusinessAddressStateView.Text = LocalizedStrings.State;

			var customerBusinessAddressPostalCodeView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessAddresPostalCodeItem);
			customerBusinessAddressPostalCodeView.Text = LocalizedStrings.PostalCode;

			var customerBusinessAddressCountryView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessAddresCountryCompanytem);
			customerBusinessAddressCountryView.Text = LocalizedStrings.Country;

			var customerGeneralInformationview = view.FindViewById<TextView>(Resource.Id.AddCustomerGeneralInformationView);
			customerGeneralInformationview.Text = LocalizedStrings.GeneralInformation;

			var customerGeneralInformationPhoneView = view.FindViewById<TextView>(Resource.Id.AddCustomerGeneralInformationPhoneItem);
			customerGeneralInformationPhoneView.Text = LocalizedStrings.Phone;

			var customerGeneralInformationWebsiteView = view.FindViewById<TextView>(Resource.Id.AddCustomerGeneralInformationPhoneWebsiteItem);
			customerGeneralInformationWebsiteView.Text = LocalizedStrings.Website;

			var customerGeneralInformationNotesView = view.FindViewById<TextView>(Resource.Id.AddCustomerGeneralInformationPhoneNoteItem);
			customerGeneralInformationNotesView.Text = LocalizedStrings.Notes;

			var customerGeneralInformationPrimaryContactView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessPrimaryContactItem);
			customerGeneralInformationPrimaryContactView.Text = LocalizedStrings.PrimaryContact;

			var customerGeneralInformationContactFirstNameView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessContactFirstNameItem);
			customerGeneralInformationContactFirstNameView.Text = LocalizedStrings.FirstName;

			var customerGeneralInformationContactLasttNameView = view.FindViewById<TextView>(Resource.Id.AddCustomerBusinessContactLastNameItem);
			customerGeneralInformationContactLasttNameView.Text = LocalizedStrings.LastName;

			var customerGeneralInformationContactJobTitleView = view.FindViewById<TextView>(Resource.Id.AddCustomerGeneralInformationContactTypeItemRole);
			customerGeneralInformationContactJobTitleView.Text = LocalizedStrings.JobTitleRole;

			businessPhoneAddButton.Text = LocalizedStrings.AddPhone;

			var customerGeneralInformationContactEmailView = view.FindViewById<TextView>(Resource.Id.AddCustomerGeneralInformationContactEmailItem);
			customerGeneralInformationContactEmailView.Text = LocalizedStrings.Email;

			var customerGeneralInformationContactNotesView = view.FindViewById<TextView>(Resource.Id.AddCustomerGeneralInformationPrimaryContactNoteItem);
			customerGeneralInformationContactNotesView.Text = LocalizedStrings.Notes;
		}

		/// <summary>
		/// Decides the Save button's visibility once, when the menu is built. The individual form
		/// needs a non-blank first name, and the business form needs both a company name and a
		/// primary-contact first name. Later changes go through ShowSaveButton.
		/// </summary>
		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.SaveCancelLogMenu, menu);

			var shouldShowSaveBtn = false;
			
			if (_isIndividual && !string.IsNullOrWhiteSpace(_customerFirstName.Text))
			{
				shouldShowSaveBtn = true;
			}
			else if (!_isIndividual && !string.IsNullOrWhiteSpace(_companyName.Text) && !string.IsNullOrWhiteSpace(_primaryContactFirstName.Text))
			{
				shouldShowSaveBtn = true;
			}
			
			_saveButton = menu.FindItem(Resource.Id.SaveMenuButton);
			_saveButton.SetVisible(shouldShowSaveBtn);
			_saveButton.SetTitle(LocalizedStrings.Save);
		}

		public override void OnResume()
		{
			base.OnResume();

			// Disposing first keeps a resume after a pause from leaving two handlers subscribed,
			// which would publish every back press twice.
			_backNavigationObservable?.Dispose();
			_backNavigationObservable = (Activity as MainActivity)?.BackPressListener?.Subscribe(continueBack =>
			{
				// The continueBack value is ignored. The presenter receives only whether there are
				// changes and decides whether to warn or pop.
				_onCancelTapped.OnNext(_hasChanged);
			});
		}

		protected override void OnViewCompleted()
		{
			// Setting the field to null after disposing lets a later OnResume subscribe again
			// cleanly.
			_backNavigationObservable?.Dispose();
			_backNavigationObservable = null;
			
			// Removes the handlers that SetCustomer attached, so views outliving this screen no
			// longer call into it.
			_customerFirstName.TextChanged -= OnTextChanged;
			_companyName.TextChanged -= OnTextChanged;
			_primaryContactFirstName.TextChanged -= OnTextChanged;
		}

		public override void OnError(string message)
		{
			// The toast is posted to the UI thread, because Android shows toasts only from there.
			Activity.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Long)?.Show());
		}

		/// <summary>
		/// Shared TextChanged handler for the three required fields. The flag becomes the form's
		/// validity for the checked type, and that value is always published. Example: with
		/// Business checked, company "Acme" and first name "   ", the trimmed first name is empty,
		/// so false is published.
		/// </summary>
		public void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			var individualFirstName = string.IsNullOrEmpty(_customerFirstName?.Text) ? string.Empty : _customerFirstName.Text.Trim();
			var companyName = string.IsNullOrEmpty(_companyName?.Text) ? string.Empty : _companyName.Text.Trim();
			var primaryContactFirstName = string.IsNullOrEmpty(_primaryContactFirstName?.Text)	? string.Empty : _primaryContactFirstName.Text.Trim();

			// The radio buttons, not _isIndividual, decide which rule applies here, so the rule
			// follows type switches made after loading.
			if ((_individualTypeRadioBtn.Checked && !individualFirstName.IsNullOrEmpty()) || (_businessTypeRadioBtn.Checked && !companyName.IsNullOrEmpty() && !primaryContactFirstName.IsNullOrEmpty()))
			{
				_hasChanged = true;
				_customerDataChange.OnNext(_hasChanged);
			}
			else
			{
				_hasChanged = false;
				_customerDataChange.OnNext(_hasChanged);
			}
		}

		/// <summary>
		/// Entry point for loading a customer. An Id of 0 means a new customer. The work runs on
		/// the UI thread because it writes to views.
		/// </summary>
		public void SetCustomer(Domain.Customer customer)
		{
			Activity?.RunOnUiThread(() =>
			{
				_customer = customer;
				_isEdit = _customer.Id != 0;
				_isIndividual = _customer.Type == CustomerType.Individual;

				// The fields are filled before the handlers are attached, so loading the
				// customer's own text does not publish CustomerDataChanged.
				MapCustomerToUiFields();
				_customerFirstName.TextChanged += OnTextChanged;
				_companyName.TextChanged += OnTextChanged;
				_primaryContactFirstName.TextChanged += OnTextChanged;
			});
		}

		/// <summary>
		/// Picks the contact to show, creating one if none is found, then fills only the form that
		/// matches the customer type. It is called on load and again after each type switch, so the
		/// same _contact moves between the two forms.
		/// </summary>
		private void MapCustomerToUiFields()
		{
			if (_customer.Type == CustomerType.Business)
			{
				// A business shows its first primary contact. If none is marked primary, _contact
				// becomes null and the fallback below runs.
				_contact = _customer.Contacts.FirstOrDefault(a => a.IsPrimary);
			}
			else if (_customer.Type == CustomerType.Individual)
			{
				// An individual with no IndividualContactId skips the lookup, so _contact keeps
				// its previous value. On the first call that value is null.
				if (_customer.IndividualContactId != null)
				{
					_contact = _customer.Contacts.FirstOrDefault(a => a.Id == _customer.IndividualContactId);
				}
			}
			
			if (_contact == null)
			{
				// Fallback when no contact matched: the user is told, and a primary contact with
				// one Home phone is created and added to the customer, so the fields below always
				// have a contact to read.
				Toast.MakeText(Context, LocalizedStrings.NoPrimaryContactFoundSoDefaultingValues, ToastLength.Short)?.Show();

				_contact = new Contact
				{
					IsPrimary = true,
					Phones = new System.Collections.Generic.List<ContactPhone> { new ContactPhone { Type = ContactPhoneType.Home } }
				};
				_customer.Contacts.Add(_contact);

				if (_customer.Type == CustomerType.Individual)
				{
					// Links the new contact as the individual's contact. Its ids are whatever a
					// fresh Contact holds.
					_customer.IndividualContactId = _contact.Id;
					_customer.ServerIndividualContactId = _contact.ContactId;
				}
			}

			if (_customer.Type == CustomerType.Individual)
			{
				// Sets Checked on both buttons in code, which keeps the radio pair consistent with
				// the type even though they may not share a group.
				_individualTypeRadioBtn.Checked = true;
				_businessTypeRadioBtn.Checked = false;

				_customerFirstName.Text = _contact.FirstName;
				_customerLastName.Text = _contact.LastName;
				_addressStreet.Text = _customer.Street;
				_addressCity.Text = _customer.City;
				_addressState.Text = _customer.StateProvidence;
				_addressPostalCode.Text = _customer.PostalCode;
				_addressCountry.Text = _customer.Country;
				_individualPhonesAdapter.SetPhones(_contact.Phones);
				_email.Text = _contact.Email;
				_notes.Text = _customer.Notes;

				// Returns early, so the business fields keep their old text while the individual
				// form is used.
				return;
			}

			_individualTypeRadioBtn.Checked = false;
			_businessTypeRadioBtn.Checked = true;
			
			// Street, city, state, postal code, country and notes come from the same customer
			// properties as in the individual form. Only the target views differ.
			_companyName.Text = _customer.BusinessName;
			_companyAddressStreet.Text = _customer.Street;
			_companyAddressCity.Text = _customer.City;
			_companyAddressState.Text = _customer.StateProvidence;
			_companyAddressPostalCode.Text = _customer.PostalCode;
			_companyAddressCountry.Text = _customer.Country;
			_generalInfoPhone.Text = _customer.Phone;
			_generalInfoNotes.Text = _customer.Notes;
			_generalInfoWebsite.Text = _customer.WebSite;
			
			_primaryContactFirstName.Text = _contact.FirstName;
			_primaryContactLastName.Text = _contact.LastName;
			_primaryContactJobTitle.Text = _contact.Role;
			_companyPhonesAdapter.SetPhones(_contact.Phones);
			_primaryContactEmail.Text = _contact.Email;
			_primaryContactNotes.Text = _contact.Notes;
		}

		public void PopView()
		{
			NavigationHelper.Pop();
		}

		public void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action)
		{
			// The action receives the user's choice from the confirm dialog. This fragment only
			// shows the dialog and leaves the handling to the caller.
			Activity?.RunOnUiThread(() => Common.Dialogs.Confirm(Context, header, body, ok, action, cancel).Show());
		}

		/// <summary>
		/// Only this method and ShowBusinessView change which form is visible.
		/// GetUserDefinedCustomerValues and SetPhoneType decide between the forms from this
		/// visibility.
		/// </summary>
		public void ShowIndividualView()
		{
			Activity?.RunOnUiThread(() =>
			{
		    	_customerView.Visibility = ViewStates.Visible;
		    	_businessView.Visibility = ViewStates.Gone;
			});
		}
	
		public void ShowBusinessView()
		{
			Activity?.RunOnUiThread(() =>
			{
		    	_businessView.Visibility = ViewStates.Visible;
		    	_customerView.Visibility = ViewStates.Gone;
			});
		}
	
		public void ShowMessage(string message)
		{
			Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
		}
	
		public void ShowLoading(string message = null)
		{
			Activity?.RunOnUiThread(() =>
			{
                _progressBar.Visibility = ViewStates.Visible;
			});
		}

		public void HideLoading()
		{
			Activity?.RunOnUiThread(() =>
			{
				_progressBar.Visibility = ViewStates.Gone;
			});
		}

		/// <summary>
		/// Runs on the UI thread. It relies on OnCreateOptionsMenu having already assigned
		/// _saveButton.
		/// </summary>
		public void ShowSaveButton(bool show)
		{
			Activity?.RunOnUiThread(() => _saveButton.SetVisible(show));
		}

		/// <summary>
		/// Builds one reusable sheet with five phone-type options. Each option calls SetPhoneType
		/// with its own ContactPhoneType, and the option labels are localized.
		/// </summary>
		private void SetupPhoneTypeBottomSheet()
		{
			try
			{
				var layout = LayoutInflater.Inflate(Resource.Layout.BSPhoneType, null);
				var mobileTv = layout.FindViewById<TextView>(Resource.Id.BSMobileTv);
				var workTv = layout.FindViewById<TextView>(Resource.Id.BSWorkTv);
				var homeTv = layout.FindViewById<TextView>(Resource.Id.BSHomeTv);
				var faxTv = layout.FindViewById<TextView>(Resource.Id.BSFaxTv);
				var otherTv = layout.FindViewById<TextView>(Resource.Id.BSOtherTv);

				_phoneTypeBottomSheet = new BottomSheetDialog(Context);
				_phoneTypeBottomSheet.SetContentView(layout);

				mobileTv.SetOnClickListener(new OnClickListener(tv => SetPhoneType(ContactPhoneType.Mobile)));
				workTv.SetOnClickListener(new OnClickListener(tv => SetPhoneType(ContactPhoneType.Work)));
				homeTv.SetOnClickListener(new OnClickListener(tv => SetPhoneType(ContactPhoneType.Home)));
				faxTv.SetOnClickListener(new OnClickListener(tv => SetPhoneType(ContactPhoneType.Fax)));
				otherTv.SetOnClickListener(new OnClickListener(tv => SetPhoneType(ContactPhoneType.Other)));

				mobileTv.Text = LocalizedStrings.Mobile;
				workTv.Text = LocalizedStrings.Work;
				homeTv.Text = LocalizedStrings.Home;
				faxTv.Text = LocalizedStrings.Fax;
				otherTv.Text = LocalizedStrings.Other;
			}
			catch (Exception e)
			{
				// An exception here is reported and then swallowed, so creating the view
				// continues.
				_reportingService.HandledException(e);
			}
		}
		
		/// <summary>
		/// Applies the chosen type to the phone stored by ShowPhoneTypeBottomSheet and redraws that
		/// row. The adapter is chosen by which form is visible. Clearing _phone afterwards keeps a
		/// later choice from landing on an old row.
		/// </summary>
		private void SetPhoneType(ContactPhoneType phoneType)
		{
			HidePhoneTypeBottomSheet();
			
			_phone.Type = phoneType;

			if (_businessView.Visibility == ViewStates.Visible)
			{
				_companyPhonesAdapter.NotifyItemChanged(_phoneIndex);
			}
			else
			{
				_individualPhonesAdapter.NotifyItemChanged(_phoneIndex);
			}

			_phone = null;
		}

		/// <summary>
		/// Stores the target row before opening the sheet. If the sheet is already showing, only
		/// the target changes, so the next choice applies to the latest row.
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
        /// Type switch. The visible form is read first, because GetUserDefinedCustomerValues uses
        /// panel visibility and also overwrites _customer.Type. The new type is set after that, and
        /// the form is remapped. Example: "Ana" typed as an individual and then Business tapped
        /// gives a primary contact whose first name is "Ana".
        /// </summary>
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.TypeBusinessBtn:
                    GetUserDefinedCustomerValues();
					
                    _customer.Type = CustomerType.Business;
                    // The individual role is cleared so the business job-title field does not show
                    // it.
                    _contact.Role = null;
                    break;

                case Resource.Id.TypeIndividualBtn:
                    GetUserDefinedCustomerValues();
					
					_customer.Type = CustomerType.Individual;
                    _contact.Role = IndividualRole;
                    break;
            }

            // This method does not change panel visibility. The event below lets the presenter
            // call ShowIndividualView or ShowBusinessView.
            MapCustomerToUiFields();
			
			_customerTypeChange.OnNext(_customer.Type);
        }

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.SaveMenuButton:
					GetUserDefinedCustomerValues();
					// The customer is published with the form's current values. Validation is left
					// to whoever receives it.
					_onSaveTapped.OnNext(_customer);
					break;

				case Android.Resource.Id.Home:
					_onCancelTapped.OnNext(_hasChanged);
                    break;
			}

			// The base handler still runs for both items, so the result does not reflect whether
			// the tap was handled here.
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Copies the visible form into _customer and _contact. Null or empty text becomes
		/// string.Empty, and any other text is trimmed, so "  Main St " is stored as "Main St". A
		/// blank customer with one contact is built only for a new entry that was never loaded.
		/// </summary>
		private void GetUserDefinedCustomerValues()
		{
            if (!_isEdit && _customer == null)
            {
                _customer = new Domain.Customer();
                _contact = new Contact();

                _customer.Contacts = new System.Collections.Generic.List<Contact> { _contact };
            }

            // Visibility, not the radio buttons or _isIndividual, chooses which set of fields is
            // read, and it also fixes the saved type.
            if (_customerView.Visibility == ViewStates.Visible)
            {
	            _customer.Type = CustomerType.Individual;

                _contact.IsPrimary = true;
                _contact.FirstName = string.IsNullOrEmpty(_customerFirstName?.Text) ? string.Empty : _customerFirstName.Text.Trim();
                _contact.LastName = string.IsNullOrEmpty(_customerLastName?.Text) ? string.Empty : _customerLastName.Text.Trim();
                _contact.Role = IndividualRole;
                // The phone list is rebuilt from the adapter's values, so added rows and type
                // changes are saved.
                _contact.Phones = _individualPhonesAdapter.Phones.Values.ToList();
                _contact.Email = string.IsNullOrEmpty(_email?.Text) ? string.Empty : _email.Text.Trim();
                _contact.Notes = string.Empty;

	            // Fields that belong only to businesses are blanked, so a record switched from
	            // business to individual does not keep a company name, phone or website.
	            _customer.BusinessName = string.Empty;
	            _customer.Street = string.IsNullOrEmpty(_addressStreet?.Text) ? string.Empty : _addressStreet.Text.Trim();
	            _customer.City = string.IsNullOrEmpty(_addressCity?.Text) ? string.Empty : _addressCity.Text.Trim();
	            _customer.StateProvidence = string.IsNullOrEmpty(_addressState?.Text) ? string.Empty : _addressState.Text.Trim();
	            _customer.PostalCode = string.IsNullOrEmpty(_addressPostalCode?.Text) ? string.Empty : _addressPostalCode.Text.Trim();
	            _customer.Country = string.IsNullOrEmpty(_addressCountry?.Text) ? string.Empty : _addressCountry.Text.Trim();
	            _customer.Notes = string.IsNullOrEmpty(_notes?.Text) ? string.Empty : _notes.Text.Trim();			
	            _customer.Phone = string.Empty;
	            _customer.WebSite = string.Empty;
	            
	            // Links the contact as the individual's contact using both its local Id and its
	            // ContactId.
	            _customer.IndividualContactId = _contact.Id;
	            _customer.ServerIndividualContactId = _contact.ContactId;
	            
	            _contact.Role = IndividualRole;

                return;
            }

            // Business branch. The job-title text becomes the contact's Role, replacing any
            // individual role.
            _customer.Type = CustomerType.Business;
            
            _contact.IsPrimary = true;
            _contact.FirstName = string.IsNullOrEmpty(_primaryContactFirstName?.Text) ? string.Empty : _primaryContactFirstName.Text.Trim();
            _contact.LastName = string.IsNullOrEmpty(_primaryContactLastName?.Text) ? string.Empty : _primaryContactLastName.Text.Trim();
            _contact.Role = string.IsNullOrEmpty(_primaryContactJobTitle?.Text) ? string.Empty : _primaryContactJobTitle.Text.Trim();
            _contact.Phones = _companyPhonesAdapter.Phones.Values.ToList();
            _contact.Email = string.IsNullOrEmpty(_primaryContactEmail?.Text) ? string.Empty : _primaryContactEmail.Text.Trim();
            _contact.Notes = string.IsNullOrEmpty(_primaryContactNotes?.Text) ? string.Empty : _primaryContactNotes.Text.Trim();
            
            _customer.BusinessName = string.IsNullOrEmpty(_companyName?.Text) ? string.Empty : _companyName.Text.Trim();
            _customer.Street = string.IsNullOrEmpty(_companyAddressStreet?.Text) ? string.Empty : _companyAddressStreet.Text.Trim();
            _customer.City = string.IsNullOrEmpty(_companyAddressCity?.Text) ? string.Empty : _companyAddressCity.Text.Trim();
            _customer.StateProvidence = string.IsNullOrEmpty(_companyAddressState?.Text) ? string.Empty : _companyAddressState.Text.Trim();
            _customer.PostalCode = string.IsNullOrEmpty(_companyAddressPostalCode?.Text) ? string.Empty : _companyAddressPostalCode.Text.Trim();
            _customer.Country = string.IsNullOrEmpty(_companyAddressCountry?.Text) ? string.Empty : _companyAddressCountry.Text.Trim();
            _customer.Notes = string.IsNullOrEmpty(_generalInfoNotes?.Text) ? string.Empty : _generalInfoNotes.Text.Trim();			
            _customer.Phone = string.IsNullOrEmpty(_generalInfoPhone?.Text) ? string.Empty : _generalInfoPhone.Text.Trim();
            _customer.WebSite = string.IsNullOrEmpty(_generalInfoWebsite?.Text) ? string.Empty : _generalInfoWebsite.Text.Trim();

            // A business has no individual contact, so both link ids are cleared.
            _customer.IndividualContactId = null;
	        _customer.ServerIndividualContactId = null;
		}
		
		/// <summary>
		/// Makes each field's surrounding row clickable so that tapping it focuses the field. The
		/// casts require each cached TextView to be an EditText, and the null-conditional calls
		/// skip rows missing from the layout.
		/// </summary>
		private void SetupLargerTouchTextAreas(View view)
		{
        	view.FindViewById<View>(Resource.Id.IndividualFirstNameView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_customerFirstName, Activity));
			view.FindViewById<View>(Resource.Id.IndividualLastNameView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_customerLastName, Activity));			
			view.FindViewById<View>(Resource.Id.IndividualStreetAddressView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_addressStreet, Activity));
			view.FindViewById<View>(Resource.Id.IndividualCityView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_addressCity, Activity));
			view.FindViewById<View>(Resource.Id.IndividualStateView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_addressState, Activity));
			view.FindViewById<View>(Resource.Id.IndividualPostalCodeView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_addressPostalCode, Activity));			
			view.FindViewById<View>(Resource.Id.IndividualCountryView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_addressCountry, Activity));
			view.FindViewById<View>(Resource.Id.IndividualEmailAddressView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_email, Activity));
			view.FindViewById<View>(Resource.Id.IndividualNotesView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_notes, Activity));
			view.FindViewById<View>(Resource.Id.CompanyNameView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_companyName, Activity));
			view.FindViewById<View>(Resource.Id.CompanyStreetAddressView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_companyAddressStreet, Activity));
			view.FindViewById<View>(Resource.Id.CompanyCityView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_companyAddressCity, Activity));
			view.FindViewById<View>(Resource.Id.CompanyStateView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_companyAddressState, Activity));
			view.FindViewById<View>(Resource.Id.CompanyPostalCodeView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_companyAddressPostalCode, Activity));
			view.FindViewById<View>(Resource.Id.CompanyCountryView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_companyAddressCountry, Activity));
			view.FindViewById<View>(Resource.Id.CompanyPhoneView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_generalInfoPhone, Activity));
			view.FindViewById<View>(Resource.Id.CompanyWebsiteView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_generalInfoWebsite, Activity));
			view.FindViewById<View>(Resource.Id.CompanyNotesView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_generalInfoNotes, Activity));
			view.FindViewById<View>(Resource.Id.PrimaryContactFirstNameView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_primaryContactFirstName, Activity));
			view.FindViewById<View>(Resource.Id.PrimaryContactLastNameView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_primaryContactLastName, Activity));
			view.FindViewById<View>(Resource.Id.PrimaryContactJobTitleView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_primaryContactJobTitle, Activity));
			view.FindViewById<View>(Resource.Id.PrimaryContactEmailView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_primaryContactEmail, Activity));
			view.FindViewById<View>(Resource.Id.PrimaryContactNotesView)?.SetOnClickListener(new FocusEditTextOnClickListener((EditText)_primaryContactNotes, Activity));
        }
	}
}
