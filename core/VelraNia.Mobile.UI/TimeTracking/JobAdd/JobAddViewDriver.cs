/*
 * Drives the add/edit job form. On appearance it resolves the customer once: from the job being
 * edited, else from an explicit customer id, else from a quote's customer. It then subscribes to
 * the form's events, replacing any earlier subscriptions. Save checks the name length and creates
 * or updates the job through the web API. It links a new job to the quote, stores the mapped
 * entity locally, and, when an edited job's customer changed, moves the job contact from the old
 * customer to the new one. Removing a customer asks for confirmation when the job's customer is
 * tied to a quote.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Domains;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.TimeTracking.JobAdd
{
    public class JobAddViewDriver : ViewDriver<IJobAddView>
    {
        private IDisposable _cancelTapObs;
        private IDisposable _saveTapObs;
        private IDisposable _jobNameChangedObs;
        private IDisposable _customerPickerTappedObs;
        private IDisposable _customerEditObs;
        private IDisposable _deleteCustomerObs;
        /// <summary>
        /// _customer is the customer shown in the form; _customerRemoved records an explicit
        /// removal so a later appearance doesn't reload the original customer from the params.
        /// </summary>
        private Customer _customer;
        private bool _customerRemoved;
        /// <summary>
        /// Captured from the params once; after a successful save the saved job's id is appended to
        /// this quote and the quote is saved.
        /// </summary>
        private Quote _quote;

        private readonly JobTaskAddViewParam _viewParams;
        private readonly IJobApi _jobApi;
        private readonly IJobService _jobService;
        private readonly IPickerHelper _pickerHelper;
        private readonly ISynchronizer _synchronizer;
        private readonly ICustomerService _customerService;
        private readonly IReportingService _reportingService;
        private readonly IRecentActivityService _recentActivityService;
      
        private readonly Func<User> _funcUser;
        private readonly IEmployeeService _employeeService;
        private readonly IQuoteService _quoteService;
        private readonly IDomainMapper<Job, JobModel> _jobDomainMapper;

        public JobAddViewDriver(IJobAddView view,
            IJobApi jobApi,
            IJobService jobService,
            IPickerHelper pickerHelper,
            ISynchronizer synchronizer,
            ICustomerService customerService,
            IReportingService reporting,
            IRecentActivityService recentActivityService,
            JobTaskAddViewParam viewParams,
            Func<User> user, 
            IQuoteService quoteService,
            IEmployeeService employeeService,
            IDomainMapper<Job, JobModel> jobDomainMapper)
        {
            _jobApi = jobApi;
            _jobService = jobService;
            _pickerHelper = pickerHelper;
            _synchronizer = synchronizer;
            _customerService = customerService;
            _reportingService = reporting;
            _recentActivityService = recentActivityService;
            _viewParams = viewParams;
            _funcUser = user;
            _employeeService = employeeService;
            _quoteService = quoteService;

            SetView(view);
            _jobDomainMapper = jobDomainMapper;
        }
        
        protected override void OnViewAppeared(IJobAddView view)
        {
            // Resolution runs only while nothing is selected and nothing was removed. Example:
            // editing a job with a customer loads that customer; after the user removes it,
            // _customerRemoved keeps the form empty on reappearance.
            if (_customer == null && !_customerRemoved)
            {
                if (_viewParams.Job?.Customer != null)
                {
                    _customer = _viewParams.Job.Customer;
                }
                else if (_viewParams.CustomerId.HasValue)
                {
                    _customer = _customerService.GetCustomerByServerId(_viewParams.CustomerId.Value);
                }
                else if (_quote == null && _viewParams.Quote != null)
                {
                    _quote = _viewParams.Quote;
                    if(_quote.CustomerId.HasValue)
                    {
                        _customer = _customerService.GetCustomerByServerId(_viewParams.Quote.CustomerId.Value);
                    }      
                }
            }
            
            View?.SetTitle(_viewParams.Job == null ? LocalizedStrings.NewJob : LocalizedStrings.EditJob);

            View?.ShowCustomerPickerPlaceHolder(_customer == null);
            View?.ShowCustomerData(_customer != null, _customer);

            // Each subscription is disposed before it is replaced, so returning from a pushed view
            // doesn't double the handlers; these lines use View directly, so a view must be set.
            _cancelTapObs?.Dispose();
            _cancelTapObs = View.CancelTapped.Subscribe(OnCancelTapped);

            _saveTapObs?.Dispose();
            _saveTapObs = View.SaveTapped.Subscribe(OnSaveTapped);

            _jobNameChangedObs?.Dispose();
            _jobNameChangedObs = View.NameTextChanged.Subscribe(OnJobNameTextChanged);
            
            _customerPickerTappedObs?.Dispose();
            _customerPickerTappedObs = View.CustomerPickerTapped.Subscribe(OnCustomerPickerTapped);
            
            _deleteCustomerObs?.Dispose();
            _deleteCustomerObs = View.DeleteCustomerTapped.Subscribe(OnDeleteCustomer);

            _customerEditObs?.Dispose();
            _customerEditObs = View.EditCustomerTapped.Subscribe(OnEditCustomer);
        }

        protected override void OnViewReady(IJobAddView view)
        {
            // Editing an existing job loads its fields and enables Save at once, since the name is
            // already filled and no text-change event has fired.
            if (_viewParams.Job != null)
            {
                View?.LoadJobDetails(_viewParams.Job);
                View?.ShowSaveButton(true);

                // The edit-customer link follows the employee's EditCustomers permission; the
                // permissions are dereferenced without null checks.
                View?.PresentEditCustomerLink(_employeeService.User.Permissions.EditCustomers);
            }

            if(_viewParams.Quote != null) 
            {
                View?.PresentEditCustomerLink(_employeeService.User.Permissions.EditCustomers);
                // In the quote flow the remove button is hidden, so the quote's customer can't be
                // removed from the form.
                View?.HideRemoveCustomerButton(true);
            }
        }

        protected override void OnViewCompleted()
        {
            // Disposing and nulling every subscription releases the view's handlers;
            // OnViewAppeared rebuilds them if the view appears again.
            _deleteCustomerObs?.Dispose();
            _deleteCustomerObs = null;

            _customerPickerTappedObs?.Dispose();
            _customerPickerTappedObs = null;

            _cancelTapObs?.Dispose();
            _cancelTapObs = null;

            _saveTapObs?.Dispose();
            _saveTapObs = null;

            _jobNameChangedObs?.Dispose();
            _jobNameChangedObs = null;

            _customerEditObs?.Dispose();
            _customerEditObs = null;
        }
        
        private void OnCancelTapped(object obj)
        {
            View?.PopView();
        }

        private async void OnSaveTapped(JobModel jobModel)
        {
            // Over-long names are rejected before any network call, and the form stays open for
            // correction.
            if (jobModel.Name.IsLongerThan(210))
            {
                View?.OnError(LocalizedStrings.JobNameMustNotBeMoreThan210Chararacters);
                return;
            }

            await OnSaveAsync(jobModel);
        }

        private async Task OnSaveAsync(JobModel jobModel) 
        {
            try
            {
                View?.ShowLoading(LocalizedStrings.SavingJob);
                if (_viewParams.Job != null)
                {
                    // An edited job keeps its existing color.
                    jobModel.JobColor = _viewParams.Job.Color;
                }

                // A JobId of 0 marks an add; any other value is an update of the edited job.
                jobModel.JobId = _viewParams.Job?.JobId ?? 0;
                var isEdit = jobModel.JobId != 0;
                bool customerChanged = false;
                var savedJob = jobModel.JobId == 0
                    ? await _jobApi.AddJobAsync(jobModel)
                    : await _jobApi.UpdateJobAsync(jobModel);
                
                // The quote is linked only when the server returned a job; without a quote this
                // step is skipped.
                if (_quote != null && savedJob != null)
                {
                    _quote.JobList.Add(savedJob.JobId);
                    await _quoteService.SaveQuote(_quote,true);
                }

                // A null result from the API ends the save with an error, hides the loading
                // indicator and leaves the form open.
                if (savedJob == null) {
                     View?.OnError(LocalizedStrings.FailedToAddJobPleaseTryAgain);
                    View?.HideLoading();
                    return;
                }
                var job = _jobDomainMapper.MapToEntity(savedJob);        

                // The server customer id is translated to the local customer id when that customer
                // exists locally; otherwise the mapped value is kept.
                if (job.CustomerId != null)
                {
                    var customer = _customerService.GetCustomerByServerId(job.CustomerId.Value);
                    if (customer != null)
                    {
                        job.LocalCustomerId = customer.Id;
                    }
                }

                _jobService.SaveJob(job);
                           
                // Only an edited job whose local customer id changed reaches this block. Example:
                // old 5, new 8 deletes the job's contacts and links customer 8's contact; old 5,
                // new null only deletes. A new job skips it, so customerChanged stays false.
                if(_viewParams.Job != null && _viewParams.Job.LocalCustomerId != job.LocalCustomerId)
                {
                    if(_viewParams.Job.LocalCustomerId != null)
                    {
                        var contactIds = _customerService.GetJobContactByJobId
                            (_viewParams.Job.JobId).EmptyIfNull().Select(a=>a.ContactId).ToList();
                        if (!contactIds.IsNullOrEmpty())
                        {
                            await _customerService.DeleteJobContacts(contactIds, _viewParams.Job.JobId);
                        }
                    }

                    if (job.LocalCustomerId != null)
                    {
                        var customer = _customerService.GetCustomerByLocalId(job.LocalCustomerId.Value);
                        if (customer != null && !customer.Contacts.IsNullOrEmpty())
                        {
                            // A business customer contributes its primary contact; any other type
                            // contributes the contact whose id matches IndividualContactId. When
                            // no contact matches, no job contact is added.
                            var jobContact = customer.Type == CustomerType.Business ? customer.Contacts.FirstOrDefault(a => a.IsPrimary) :
                                                                                    customer.Contacts.FirstOrDefault(a => a.Id == customer.IndividualContactId);
                            if (jobContact != null)
                            {
                                await _customerService.AddJobContact(jobContact.Id, job.JobId);
                            }
                        }
                    }

                    customerChanged = true;
                }

                var user = _funcUser.Invoke();
                if (user.IsAuthenticated)
                {
                    // This runs without being awaited, so the form closes without waiting for it.
                    Task.Run(async () => await _jobService.SetOnlyOneJob(user.EmployeeId)).Ignore();
                }
                
                await _recentActivityService.SetRecentlyViewed(RecentActivityAssociationType.Job, new int[] { savedJob.JobId});

                // The reported event distinguishes add from edit and records whether the customer
                // changed.
                _reportingService.Event("Job Changed", new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Type", isEdit ? "Edit" : "Add" },
                    { "Customer Changed", customerChanged.ToString() }
                });

                View?.ShowMessage(LocalizedStrings.JobSavedSuccessfully);
                View?.HideLoading();
                View?.PopView();
            }
            catch (Exception ex)
            {
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                View?.HideLoading();
                _reportingService.HandledException(ex);
            }
        }
        
        private void OnJobNameTextChanged(string text)
        {
            // Save is enabled only while the name contains a non-whitespace character.
            if (string.IsNullOrWhiteSpace(text))
            {
                View?.ShowSaveButton(false);
                return;
            }

            View?.ShowSaveButton(true);
        }

        private void OnCustomerPickerTapped(object a) 
        {
            // The picker loads items through the picker helper, can resync customers, and is told
            // whether the employee may edit customers; the chosen item goes to
            // OnCustomerSelectedAction.
            var pickerParams = new CustomerPickerParam(async () => await _pickerHelper.GetCustomerItems(
                                    true, PickerType.CustomerPicker),
                                    OnCustomerSelectedAction,
                                    null,
                                    async () => await _synchronizer.SyncCustomers(),
                                    true,
                                    _employeeService.User.Permissions.EditCustomers,
                                    string.Empty,
                                    PickerType.CustomerPicker);
                                    View?.PresentCustomerPicker(pickerParams);
        }

        private void OnCustomerSelectedAction(CustomerPickerItem customerPickerItem)
        {
            // The picker is closed before the selection is applied to the form.
            View?.PopView();
            OnCustomerSelected(customerPickerItem);
        }

        private void OnCustomerSelected(CustomerPickerItem customerPickerItem) 
        {
            // A non-null _customer also makes OnViewAppeared skip customer resolution on the next
            // appearance.
            _customer = customerPickerItem.Customer;
            View?.ShowCustomerPickerPlaceHolder(false);
            View?.ShowCustomerData(true,_customer);
        }

        private void OnDeleteCustomer(object a) 
        {
            // When the job's customer is tied to a quote, the removal waits for the user's answer
            // in a dialog; otherwise the customer is cleared immediately.
            if (UserConfirmationNecessaryToSaveJob())
            {
                OnUserConfirmedDeleteCustomer();
            }
            else 
            {
                _customer = null;
                _customerRemoved = true;
                View?.ShowCustomerPickerPlaceHolder(true);
                View?.ShowCustomerData(false, null);
            }
            
        }

        private void OnEditCustomer(object a)
        {
            View?.ShowEditCustomerView(_customer);
        }

        private bool UserConfirmationNecessaryToSaveJob()
        {
           // No confirmation is needed for a new job (no Job) or a job without a local customer;
           // otherwise the quote service decides.
           if(_viewParams.Job?.JobId == null || _viewParams.Job.LocalCustomerId == null) 
            {
                return false;
            }

           return _quoteService.IsJobCustomerAssociatedToQuote(_viewParams.Job.JobId, _viewParams.Job.LocalCustomerId.Value);
        }
        
        private void OnUserConfirmedDeleteCustomer()
        {
            View?.ShowConfirmJobChangeDialog(LocalizedStrings.Warning, LocalizedStrings.AnyAssociationsWithCustomersOrQuoteWillBeBrokenAfterChangingThisJob, 
                LocalizedStrings.Cancel, LocalizedStrings.Ok, OnConfirmCustomerDelete);
        }

        private void OnConfirmCustomerDelete(bool onUserConfirmation)
        {
            // Cancelling the dialog leaves the customer and the form unchanged.
            if(onUserConfirmation) 
            {
                _customer = null;
                _customerRemoved = true;
                View?.ShowCustomerPickerPlaceHolder(true);
                View?.ShowCustomerData(false, null);
            }
        }
    }
}
