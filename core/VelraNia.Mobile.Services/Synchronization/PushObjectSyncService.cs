/*
 * Turns a push notification's object type and id strings into a refresh of the matching local
 * data, then announces the change. ProcessAppObjectSync parses the type as a
 * MobileAppObjectSyncType. It parses the id as a Guid for Quote and Invoice, or as an int for any
 * other type. It then awaits the matching service's PushObjectSyncChanged, or the company settings
 * sync. Only after that does it post a PushObjectEvent, so subscribers react to refreshed data. A
 * type or id that does not parse is ignored without a log entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Tasks;
using Serilog;

namespace VelraNia.Mobile.Services.Synchronization
{
    public class PushObjectSyncService : IPushObjectSyncService
    {
        private readonly IPushObjectEventNotification _pushObjectEventNotification;
        private readonly IQuoteService _quoteService;
        private readonly IInvoiceService _invoiceService;
        private readonly IJobService _jobService;
        private readonly ICustomerService _customerService;
        private readonly ILogger _logger;
        private readonly IEmployeeService _employeeService;
        private readonly ISynchronizer _synchronizer;
        private readonly ITaskService _taskService;


        /// <summary>
        /// Lists the types whose ids are Guids; ProcessAppObjectSync checks it to choose between
        /// Guid parsing and int parsing.
        /// </summary>
        private MobileAppObjectSyncType[] _guidTypeArray;

        public PushObjectSyncService(IPushObjectEventNotification pushObjectEventNotification, ILogger logger, IQuoteService quoteService,
            IInvoiceService invoiceService, ICustomerService customerService, IJobService jobService, ISynchronizer synchronizer,
            IEmployeeService employeeService, ITaskService taskService)
        {
            _pushObjectEventNotification = pushObjectEventNotification;
            _logger = logger;
            _quoteService = quoteService;
            _invoiceService = invoiceService;
            _customerService = customerService;
            _jobService = jobService;
            _synchronizer = synchronizer;
            _employeeService = employeeService;
            _taskService = taskService;
            // Quote and Invoice are the types keyed by Guid here, matching the Guid server id that
            // IQuoteService and IInvoiceService take through IPushObjectSyncChanged.
            _guidTypeArray = new[] { MobileAppObjectSyncType.Quote, MobileAppObjectSyncType.Invoice };
        }

        public async Task ProcessAppObjectSync(string type, string id)
        {
            // This Enum.TryParse overload matches member names case-sensitively and also accepts
            // numeric strings. A number with no defined member still parses, takes the int branch
            // and matches no case in ProcessIntAppObjectSync, yet still produces an event.
            if (Enum.TryParse(type, out MobileAppObjectSyncType syncType))
            {
                if (_guidTypeArray.Contains(syncType))
                {
                    // An id that is not a valid Guid, such as "42" for a Quote, is skipped: there
                    // is no refresh, no log entry and no event.
                    var success = Guid.TryParse(id, out var guidValue);
                    if (success)
                    {
                        _logger.Information($"Push Notification for object type {syncType} with value of {guidValue}");
                        await ProcessGuidAppObjectSync(syncType, guidValue);
                        // The event is posted after the await, so observers run only once the
                        // service has refreshed. If the refresh throws, no event is posted and the
                        // exception reaches the caller.
                        _pushObjectEventNotification.AddEvent(new PushObjectEvent(syncType, null, guidValue));
                    }
                }
                else
                {
                    // Int32.TryParse rejects text outside the int range, such as "3000000000", so
                    // that id is skipped like any other unparsable value.
                    var success = Int32.TryParse(id, out var intValue);
                    if (success)
                    {
                        _logger.Information($"Push Notification for object type {syncType} with value of {intValue}");
                        await ProcessIntAppObjectSync(syncType, intValue);
                        _pushObjectEventNotification.AddEvent(new PushObjectEvent(syncType, intValue, null));
                    }
                }
            }
        }

        /// <summary>
        /// Company ignores the id and resyncs all company settings. Employee, Job, Task and
        /// Customer refresh one object by int id. The remaining listed types, and any value with no
        /// case, do nothing here, but the caller still posts an event for them.
        /// </summary>
        private async Task ProcessIntAppObjectSync(MobileAppObjectSyncType type, int id)
        {
            switch (type)
            {
                case MobileAppObjectSyncType.Company:
                    await _synchronizer.SyncCompanySettings();
                    break;
                case MobileAppObjectSyncType.Employee:
                    await _employeeService.PushObjectSyncChanged(id);
                    break;
                case MobileAppObjectSyncType.Job:
                    await _jobService.PushObjectSyncChanged(id);
                    break;
                case MobileAppObjectSyncType.Task:
                    await _taskService.PushObjectSyncChanged(id);
                    break;
                case MobileAppObjectSyncType.Customer:
                    await _customerService.PushObjectSyncChanged(id);
                    break;
                case MobileAppObjectSyncType.Attachment:
                    break;
                case MobileAppObjectSyncType.Quote:
                    break;
                case MobileAppObjectSyncType.Invoice:
                    break;
                case MobileAppObjectSyncType.Estimator:
                    break;
                case MobileAppObjectSyncType.Cost:
                    break;
                case MobileAppObjectSyncType.Location:
                    break;
                case MobileAppObjectSyncType.Label:
                    break;
            }
        }

        /// <summary>
        /// Reached only for the types in _guidTypeArray, so both cases can occur.
        /// </summary>
        private async Task ProcessGuidAppObjectSync(MobileAppObjectSyncType type, Guid id)
        {
            switch (type)
            {
                case MobileAppObjectSyncType.Quote:
                    await _quoteService.PushObjectSyncChanged(id);
                    break;
                case MobileAppObjectSyncType.Invoice:
                    await _invoiceService.PushObjectSyncChanged(id);
                    break;
            }
        }
    }
}
