/*
 * Android fragment for a customer's details screen, driven through the ICustomerDetails interface.
 * Most setters marshal onto the UI thread when an Activity is attached and fill or show the header
 * views. User actions from the map link and the options menu are pushed, with the fragment itself
 * as payload, into one subject per action. While resumed, it hides MainActivity's toolbar,
 * installs its own, and listens for back presses, resetting the communication tab to 0 before it
 * hands off; OnStop undoes both. Navigation methods resolve views from the injected view factory
 * and push them with NavigationHelper. The communication tab is hosted as a child fragment.
 */
using System;
using Android.OS;
using Android.Views;
using System.Reactive.Subjects;
using System.Reactive;
using VelraNia.Mobile.UI;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using AndroidX.Core.Widget;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI.Customers;
using AndroidX.CoordinatorLayout.Widget;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Droid.Features.Customer;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.Droid.Features.TimeTracking.JobAdd;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.Droid.Features.JobDetails;
using VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuoteDetails;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.Droid.Features.Customer.AddEditCustomer;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.Droid.Customer
{
    public class CustomerDetailsFragment : DrivenFragment, ICustomerDetails
    {
        /// <summary>
        /// Each subject emits this fragment rather than data, so subscribers get only a "tapped"
        /// signal.
        /// </summary>
        private readonly Subject<object> _onViewMapTapped = new Subject<object>();
        private readonly Subject<object> _onFollowTapped = new Subject<object>();
        private readonly Subject<object> _onAddContactTapped = new Subject<object>();
        private readonly Subject<object> _onEditCustomerTapped = new Subject<object>();
        private readonly Subject<object> _onCreateJobTapped = new Subject<object>();
        private readonly Subject<object> _onCreateQuoteTapped = new Subject<object>();

        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private TextView _customerLogo;
        private TextView _customerBusinessName;
        private TextView _customerAddress;
        private TextView _customerViewMapLink;
        private TextView _customerPhone;
        private TextView _customerWebsite;
        private TextView _customerNotes;
        private TextView _customerNotSync;
        private ProgressBar _progressBar;
        private ViewGroup _buttonsViewGroup;
        private RelativeLayout _actionButtonsContainer;
        private NestedScrollView _nestedScrollView;
        private IMenu _menu;

        public IObservable<object> OnViewMapTapped { get { return _onViewMapTapped; } }
        public IObservable<object> OnBackTapped { get { return new Subject<object>(); } }
        public IObservable<object> OnFollowTapped { get { return _onFollowTapped; } }
        public IObservable<object> OnAddContactTapped { get { return _onAddContactTapped; } }
        public IObservable<object> OnEditCustomerTapped { get { return _onEditCustomerTapped; } }
        public IObservable<object> OnCreateJobTapped { get { return _onCreateJobTapped; } }
        public IObservable<object> OnCreateQuoteTapped { get { return _onCreateQuoteTapped; } }

        [Inject] private IViewFactory _viewFactory { get; set; }

        [Inject] private IDialogsFactory _dialogsFactory { get; set; }

        [Inject] private ICommunicationTabService _communicationTabService { get; set; }

        /// <summary>
        /// Emits true each time the options menu is inflated, which is the point from which
        /// _menu-based calls have an effect.
        /// </summary>
        private readonly Subject<bool> _optionsMenuReadySub = new Subject<bool>();
        public IObservable<bool> OptionsMenuReady { get { return _optionsMenuReadySub; } }

        /// <summary>
        /// Back-press subscription for the resumed period. It is disposed in OnStop and before
        /// resubscribing in OnResume, so at most one is active.
        /// </summary>
        IDisposable _backNavObs;

        public override void OnStop()
        {
            // Restores the shared toolbar hidden in OnResume, but only when the host is
            // MainActivity.
            if (Activity is MainActivity mainActivity)
            {
                mainActivity.RestoreToolbar();
            }

            _backNavObs?.Dispose();
            _backNavObs = null;

            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Unlike OnStop, this assumes the host is MainActivity; the cast result is
            // dereferenced without a check.
            var mainActivity = Activity as MainActivity;
            mainActivity.MainToolbar.Visibility = ViewStates.Gone;
            mainActivity.SetSupportActionBar(_toolbar);

            _backNavObs?.Dispose();
            // Only bool emissions are acted on; any other value is ignored. The tab is reset to 0
            // before the activity's interceptor receives the flag.
            _backNavObs = mainActivity.BackPressListener.Subscribe(continueBack =>
            {
                if (continueBack is bool)
                {
                    bool retBool = (bool)continueBack;
                    _communicationTabService.SetCurrentTab(0);
                    mainActivity.BackNavInterceptor(retBool);
                }
            });

            // The toolbar's navigation icon follows the same order as a back press: reset the
            // communication tab to 0, then pop this view.
            _toolbar.SetNavigationOnClickListener(new OnClickListener(v =>
            {
                _communicationTabService.SetCurrentTab(0);
                NavigationHelper.Pop();
            }));
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            ServiceInjector.InjectProperties(this);
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_customer_details, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            _toolbar.Title = string.Empty;

            _customerLogo = view.FindViewById<TextView>(Resource.Id.customer_logo);
            _customerBusinessName = view.FindViewById<TextView>(Resource.Id.customer_businessName);
            _customerAddress = view.FindViewById<TextView>(Resource.Id.customer_address);
            _customerViewMapLink = view.FindViewById<TextView>(Resource.Id.customer_view_map_link);
            _customerPhone = view.FindViewById<TextView>(Resource.Id.customer_phone);
            _customerWebsite = view.FindViewById<TextView>(Resource.Id.customer_website);
            _customerNotes = view.FindViewById<TextView>(Resource.Id.customer_notes);
            _buttonsViewGroup = view.FindViewById<ViewGroup>(Resource.Id.CommunicationViewGroup);
            _actionButtonsContainer = view.FindViewById<RelativeLayout>(Resource.Id.action_buttons);
            _nestedScrollView = view.FindViewById<NestedScrollView>(Resource.Id.customer_details_scrollview);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.customer_progress_bar);
            _customerNotSync = view.FindViewById<TextView>(Resource.Id.customer_not_sync);

            // The not-synced label starts with ViewState(false) until ShowNotSynced changes it.
            _customerNotSync.Visibility = Common.Utils.ViewState(false);
            _customerViewMapLink.SetOnClickListener(new OnClickListener(v =>
            {
                _onViewMapTapped.OnNext(this);
            }));

            // Without this flag OnCreateOptionsMenu is not called, so _menu would stay null and
            // every menu update would be skipped.
            HasOptionsMenu = true;
            _customerViewMapLink.Text = LocalizedStrings.ViewOnMap;
            _customerNotSync.Text = LocalizedStrings.CustomerDetailsAreUnavailableOffline;
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Kept so that later calls from other threads can retitle and show or hide items; it
            // is null until the menu is created.
            _menu = menu;
            inflater.Inflate(Resource.Menu.customer_details_menu, _menu);
            // Emitted right after inflation and before the localized titles below are set.
            _optionsMenuReadySub.OnNext(true);

            var followItem = _menu.FindItem(Resource.Id.customer_details_follow);
            followItem.SetTitle(LocalizedStrings.Follow);
            var editItem = _menu.FindItem(Resource.Id.customer_details_edit);
            editItem.SetTitle(LocalizedStrings.Edit);
            var jobItem = _menu.FindItem(Resource.Id.customer_details_create_job);
            jobItem.SetTitle(LocalizedStrings.CreateJob);
            var quoteItem = _menu.FindItem(Resource.Id.customer_details_create_quote);
            quoteItem.SetTitle(LocalizedStrings.CreateQuote);
        }
        /// <summary>
        /// Each known item id maps to one subject. Unknown ids do nothing. It returns false in
        /// every case, so normal menu processing continues after the event is raised.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.customer_details_follow)
            {
                _onFollowTapped.OnNext(this);
            }
            else if (item.ItemId == Resource.Id.customer_details_edit)
            {
                _onEditCustomerTapped.OnNext(this);
            }
            else if (item.ItemId == Resource.Id.customer_details_create_job)
            {
                _onCreateJobTapped.OnNext(this);
            }
            else if (item.ItemId == Resource.Id.customer_details_create_quote)
            {
                _onCreateQuoteTapped.OnNext(this);
            }

            return false;
        }

        /// <summary>
        /// Shows the address view for any value, empty included, unlike SetWebsite, which ignores
        /// empty input.
        /// </summary>
        public void SetAddress(string address)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerAddress.Visibility = Common.Utils.ViewState(true);
                _customerAddress.Text = address;
            });
        }

        public void SetLogo(CustomerType customerType)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Any type other than Business gets the person label.
                if (customerType.Equals(CustomerType.Business))
                    _customerLogo.Text = Resources.GetString(Resource.String.nav_business);
                else
                    _customerLogo.Text = Resources.GetString(Resource.String.person);
            });
        }
         
        public void SetNameTitle(string name)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerBusinessName.Text = name;
            });
        }

        public void SetNotes(string notes)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerNotes.Visibility = Common.Utils.ViewState(true);
                _customerNotes.Text = notes;
            });
        }

        public void SetOnViewMapEnabled(bool isEnabled)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerViewMapLink.Visibility = Common.Utils.ViewState(true);
                _customerViewMapLink.Enabled = isEnabled;
            });
        }

        public void SetPhoneNumber(string phoneNumber)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerPhone.Visibility = Common.Utils.ViewState(true);

                _customerPhone.Text = phoneNumber;
            });
        }

        /// <summary>
        /// A null or empty website leaves the view's visibility and text as they were, so an
        /// earlier value stays shown.
        /// </summary>
        public void SetWebsite(string website)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!string.IsNullOrEmpty(website))
                {
                    _customerWebsite.Visibility = Common.Utils.ViewState(true);
                    _customerWebsite.Text = website;
                }
            });
        }

        /// <summary>
        /// On UI thread, builds toast and shows it asynchronously
        /// </summary>
        /// <param name="message">string of message to display</param>
        public void ShowMessage(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();

            });
        }

        /// <summary>
        /// Updates the follow menu text
        /// </summary>
        /// <param name="text">text to display</param>
        public void UpdateFollowText(string text)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Before OnCreateOptionsMenu runs, _menu is null and the new title is dropped, not
                // kept for later.
                _menu?.FindItem(Resource.Id.customer_details_follow)
                    ?.SetTitle(text);
            });
        }

        /// <summary>
        /// While the action button bar is visible, an 80 dp bottom margin is reserved on the scroll
        /// view; hiding the bar sets that margin back to 0.
        /// </summary>
        public void ShowButtonContainer(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                var lp = (CoordinatorLayout.LayoutParams)_nestedScrollView.LayoutParameters;
                if (show)
                {
                    _actionButtonsContainer.Visibility = ViewStates.Visible;
                    lp.SetMargins(0, 0, 0, Common.Utils.DpToPx(Context, 80));
                }
                else
                {
                    _actionButtonsContainer.Visibility = ViewStates.Gone;
                    lp.SetMargins(0, 0, 0, 0);
                }
                // Assigning the parameters back applies the changed margins to the scroll view.
                _nestedScrollView.LayoutParameters = lp;
            });
        }

        /// <summary>
        /// On UI Thread, use Dialogs.ShowLoading to show a loading dialog with the text message
        /// </summary>
        /// <param name="message">text to show in the dialog</param>
        public void ShowLoadingDialog(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                _dialogsFactory.GetDialogs().ShowLoading(message);
            });
        }

        /// <summary>
        /// On UI thread, hide loading dialog
        /// </summary>
        public void HideLoadingDialog()
        {
            Activity?.RunOnUiThread(() =>
            {
                _dialogsFactory.GetDialogs().HideLoading();
            });
        }

        /// <summary>
        /// Scrolls to a Y coordinate value
        /// </summary>
        /// <param name="value">Y coordinate value</param>
        public void ScrollToY(float value)
        {
            // The float is truncated to whole pixels, for example 120.7 scrolls to 120.
            Activity?.RunOnUiThread(() => { _nestedScrollView.SmoothScrollTo(0, (int)value); });
        }

        public void ShowAddContact(int customerId)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The new contact is tied to the customer by passing customerId into the view
                // parameter.
                var param = new AddEditContactViewParam(customerId);
                var view = _viewFactory.GetView<IAddEditContact>(param) as AddEditContactFragment;
                NavigationHelper.Push(view, "add_edit_contact", LocalizedStrings.AddContact);
            });
        }

        public void ShowJobDetails(JobDetailsViewParams paramz)
        {
            var view = _viewFactory.GetView<IJobDetailsIndexView>(paramz) as JobDetailsIndexFragment;

            NavigationHelper.Push(view, "job_details", string.Empty);
        }

        public void ShowCommunicationView(EntityParamsCollection entityParams)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The host's button ViewGroup is passed with the entity parameters, so the
                // communication tab receives the container it can use for its buttons.
                var tuple = new Tuple<EntityParamsCollection, object>(entityParams, _buttonsViewGroup);
                var communicationTab = _viewFactory.GetView<ICommunicationIndexView>(tuple);
                // Replacing the fragment under the fixed tag keeps one communication fragment in
                // the container. CommitAllowingStateLoss lets the commit go through after the
                // state has been saved, where Commit would throw.
                ChildFragmentManager.BeginTransaction().Replace(Resource.Id.communication_container,
                        communicationTab as Comments.CommunicationIndexFragment, "customerdetails_tabs")
                    .CommitAllowingStateLoss();
            });
        }

        public void ShowCreateJob(int customerId)
        {
            // Only CustomerId is set, so the new job starts tied to this customer.
            var param = new JobTaskAddViewParam() { CustomerId = customerId };
            var view = _viewFactory.GetView<IJobAddView>(param) as JobAddFragment;
            NavigationHelper.Push(view, "add_job", LocalizedStrings.NewJob);
        }

        public void ShowEditCustomer(AddEditCustomerViewParam customer)
        {
            var view = _viewFactory.GetView<IAddEditCustomerView>(customer) as AddEditCustomerFragment;
            // The title depends on the parameter: a null Customer means a new customer, otherwise
            // an edit.
            NavigationHelper.Push(view, "add_edit_customer", customer.Customer == null ? LocalizedStrings.NewCustomer : LocalizedStrings.EditCustomer);
        }

        public void ShowWarning(string switchErrorHeader, string switchJobTaskError)
        {
            Activity?.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, switchErrorHeader, switchJobTaskError, LocalizedStrings.Ok).Show();
            });
        }

        public void ShowLoading()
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

        public void PopView()
        {
            NavigationHelper.Pop();
        }

        public void PopToRoot()
        {
            NavigationHelper.PopToRoot();
        }

        public void ShowHideMenuOptions(bool showCreateJob, bool showEditCustomer, bool showCreateQuote)
        {
            Activity?.RunOnUiThread(() =>
            {
                // If _menu is null, the ?. short-circuits the whole chain, so nothing happens
                // before the menu exists.
                _menu?.FindItem(Resource.Id.customer_details_edit).SetVisible(showEditCustomer);
                _menu?.FindItem(Resource.Id.customer_details_create_job).SetVisible(showCreateJob);
                _menu?.FindItem(Resource.Id.customer_details_create_quote).SetVisible(showCreateQuote);
            });
        }

        public void ShowNotSynced(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerNotSync.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void PushContactDetails(int contactId)
        {
            // The contact id itself is the view parameter; no wrapper object is built.
            var view = _viewFactory.GetView<IContactDetails>(contactId) as ContactDetailsFragment;
            NavigationHelper.Push(view, "contact_details", LocalizedStrings.ContactDetails);
        }

        public void PushQuoteDetails(QuoteDetailsViewParam quoteDetailsParams)
        {
            var view = _viewFactory.GetView<IQuoteDetailsView>(quoteDetailsParams) as QuoteDetailsFragment;
            NavigationHelper.Push(view, "quote_details", LocalizedStrings.QuoteDetails);
        }

        public void NavigateToView(IView view, string tag, string title)
        {
            NavigationHelper.Push(view as DrivenFragment, tag, title);
        }
    }
}
