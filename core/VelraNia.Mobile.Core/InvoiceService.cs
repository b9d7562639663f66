/*
 * Keeps a local invoice store in step with a remote invoice API. Read methods query the local
 * data-access layers directly. Saving renumbers the invoice, marks it unsynced and then pushes
 * every unsynced invoice and transaction upstream. Pulling applies a server sync package of
 * inserts, updates and deletes from the last recorded sync date onward, and a remote change notice
 * only flags a local record so that a later fetch replaces it. The API sections of the pull, push
 * and fetch methods, which write their results back to the store, share one semaphore, and most
 * network paths first check internet reachability and, where noted, that the current user is
 * authenticated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.WebApi;

using DomainUser = VelraNia.Mobile.Domain.Authentication.User;

namespace VelraNia.Mobile.Core
{
    public class InvoiceService : IInvoiceService, IPushObjectSyncChanged<Guid, int, Invoice>
    {
        private readonly IDataAccess<Invoice> _invoiceDataAccess;
        private readonly IDataAccess<InvoiceJob> _invoiceJobDataAccess;
        private readonly IDataAccess<InvoiceTransaction> _invoiceTransactionDataAccess;

        private readonly IDomainMapper<Invoice, InvoiceModel> _invoiceDomainMapper;
        private readonly IDomainMapper<InvoiceSend, InvoiceSendModel> _invoiceSendDomainMapper;
        private readonly IDomainMapper<InvoiceTransaction, InvoiceTransactionModel> _invoiceTransactionDomainMapper;

        private readonly ISyncSettingsService _syncSettingsService;

        /// <summary>
        /// Created with an initial and maximum count of 1, so at most one of the guarded
        /// API-and-store sections in this class runs at a time, across all callers of this
        /// instance.
        /// </summary>
        private readonly SemaphoreSlim _invoiceApiSemaphore;

        private readonly IInvoiceApi _invoiceApi;
        private readonly INetworkStatus _networkStatus;
        /// <summary>
        /// Invoked at each gate rather than once in the constructor, so the user check reflects
        /// whoever is signed in at call time.
        /// </summary>
        private readonly Func<DomainUser> _userFunc;

        public InvoiceService(IDataAccess<Invoice> invoiceDataAccess,
                              IDataAccess<InvoiceJob> invoiceJobDataAccess,
                              IDataAccess<InvoiceTransaction> invoiceTransactionDataAccess,
                              IDomainMapper<Invoice, InvoiceModel> invoiceDomainMapper,
                              IDomainMapper<InvoiceSend, InvoiceSendModel> invoiceSendDomainMapper,
                              IDomainMapper<InvoiceTransaction, InvoiceTransactionModel> invoiceTransactionDomainMapper,
                              ISyncSettingsService syncSettingsService,
                              IInvoiceApi invoiceApi,
                              INetworkStatus networkStatus,
                              Func<DomainUser> getUser)
        {
            _invoiceDataAccess = invoiceDataAccess;
            _invoiceJobDataAccess = invoiceJobDataAccess;
            _invoiceTransactionDataAccess = invoiceTransactionDataAccess;

            _invoiceDomainMapper = invoiceDomainMapper;
            _invoiceSendDomainMapper = invoiceSendDomainMapper;
            _invoiceTransactionDomainMapper = invoiceTransactionDomainMapper;
            _syncSettingsService = syncSettingsService;

            _invoiceApiSemaphore = new SemaphoreSlim(1, 1);

            _invoiceApi = invoiceApi;
            _networkStatus = networkStatus;
            _userFunc = getUser;
        }

        /// <summary>
        /// Looks up by the local integer Id and, unlike GetInvoices, does not filter on
        /// DateDeleted, so a soft-deleted invoice can still be returned here.
        /// </summary>
        public Invoice GetInvoice(int invoiceId)
        {
            var invoiceEntity = _invoiceDataAccess
                .Find(_ => _.Id == invoiceId);

            return invoiceEntity;
        }

        /// <summary>
        /// Matches the server-assigned Guid in InvoiceId, which is a separate key from the local Id
        /// and stays unset until the invoice has been synced or pulled from the server.
        /// </summary>
        public Invoice GetInvoiceByServerGuid(Guid invoiceGuid)
        {
            var invoiceEntity = _invoiceDataAccess
                .Find(_ => _.InvoiceId == invoiceGuid);

            return invoiceEntity;
        }

        /// <summary>
        /// Soft-deleted rows (DateDeleted set) are excluded; the same rule is applied by the
        /// customer and job queries below.
        /// </summary>
        public IEnumerable<Invoice> GetInvoices()
        {
            var invoiceEntities = _invoiceDataAccess
                .Get(_ => _.DateDeleted == null);

            return invoiceEntities;
        }

        public IEnumerable<Invoice> GetInvoicesByCustomerId(int customerId)
        {
            return _invoiceDataAccess
                .Get(_ => _.LocalCustomerId == customerId
                          && _.DateDeleted == null);
        }

        /// <summary>
        /// Resolves invoices in two steps: the InvoiceJob link rows for the job give local invoice
        /// Ids, which then filter the non-deleted invoices. For example, job 7 linked to invoices 3
        /// and 5 where 5 is deleted yields only invoice 3. The final Where is deferred LINQ, so the
        /// filtering runs when the caller enumerates the result.
        /// </summary>
        public IEnumerable<Invoice> GetInvoicesByJobId(int jobId)
        {
            var allInvoiceJobsForJob = _invoiceJobDataAccess.Get(_ => _.JobId == jobId);

            // With no link rows the method returns a new empty list rather than running the
            // invoice query.
            if (allInvoiceJobsForJob.IsNullOrEmpty())
            {
                return new List<Invoice>();
            }

            var invoiceIdHashset = allInvoiceJobsForJob
                .Select(_ => _.InvoiceId)
                .ToHashSet();

            var invoiceList = _invoiceDataAccess
                .Get(_ => _.DateDeleted == null)
                .Where(_ => invoiceIdHashset.Contains(_.Id));

            return invoiceList;
        }

        /// <summary>
        /// Answers whether any invoice linked to the job also belongs to the given local customer.
        /// A null jobId is false straight away. Unlike GetInvoicesByJobId this uses GetBase and
        /// applies no DateDeleted filter, and EmptyIfNull keeps Any from failing on a null result.
        /// </summary>
        public bool IsJobCustomerAssociatedToInvoice(int? jobId, int localCustomerId)
        {
            if (jobId == null)
            {
                return false;
            }

            var allInvoiceJobsForJob = _invoiceJobDataAccess.Get(_ => _.JobId == jobId.Value);

            var invoiceIdHashSet = allInvoiceJobsForJob.Select(_ => _.InvoiceId).ToHashSet();

            //Really we just need an Any that will break after finding the first match
            return _invoiceDataAccess
                .GetBase(_ => _.LocalCustomerId == localCustomerId
                          && invoiceIdHashSet.Contains(_.Id)
                ).EmptyIfNull().Any();
        }

        /// <summary>
        /// Returns false and changes nothing for a null invoice. Otherwise the result only reports
        /// the local write: the upload that follows is awaited, but its outcome is discarded, so
        /// offline or failed sends still return true.
        /// </summary>
        public async Task<bool> SaveInvoiceAsync(Invoice invoice)
        {
            var returnValue = false;

            if (invoice is not null)
            {
                // Renumbering runs before the write so the stored Order values are the fixed-up
                // ones.
                invoice = FixUpInvoiceOrder(invoice);

                // Clearing IsSynced is what makes SendInvoicesAsync pick this invoice up on this
                // and later pushes.
                invoice.IsSynced = false;

                // An Id of 0 marks an invoice that was never stored, so it is inserted with
                // DateCreated; any other Id is treated as existing and updated with DateUpdated.
                if (invoice.Id == 0)
                {
                    invoice.DateCreated = DateTime.UtcNow;

                    _invoiceDataAccess.Insert(invoice);
                    returnValue = true;
                }
                else
                {
                    invoice.DateUpdated = DateTime.UtcNow;

                    _invoiceDataAccess.Update(invoice);
                    returnValue = true;
                }

                await SendInvoicesAsync();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns null when the invoice is unknown or has no server Guid yet. An invoice not
        /// flagged RecordUpdated is returned from the store as it is. A flagged invoice is
        /// refetched from the API, mapped and written over the local row, but when offline or when
        /// the API returns nothing the method gives null rather than the stale local copy.
        /// </summary>
        public async Task<Invoice> GetObjectSyncChanged(int invoiceId)
        {
            var invoiceEntity = _invoiceDataAccess
                .Find(_ => _.Id == invoiceId);

            if (invoiceEntity?.InvoiceId is null)
            {
                return null;
            }

            if (!invoiceEntity.RecordUpdated)
            {
                return invoiceEntity;
            }

            if (!_networkStatus.GetInternetReachability())
            {
                return null;
            }

            try
            {
                await _invoiceApiSemaphore.WaitAsync();

                var invoiceModel = await _invoiceApi.GetInvoiceAsync(invoiceEntity.InvoiceId.Value);

                if (invoiceModel is null)
                {
                    return null;
                }

                var invoice = _invoiceDomainMapper.MapToEntity(invoiceModel);

                _invoiceDataAccess.Update(invoice);

                // The row is read back from the store after the update so the caller receives what
                // was actually persisted.
                invoiceEntity = _invoiceDataAccess.Find(_ => _.Id == invoiceId);
            }
            finally
            {
                _invoiceApiSemaphore.ReleaseSafe();
            }

            return invoiceEntity;
        }

        /// <summary>
        /// Handles a server notice that the invoice with this Guid changed. A known invoice is only
        /// flagged RecordUpdated (written only if the flag was not already set), deferring the
        /// download to GetObjectSyncChanged. An unknown invoice is fetched and inserted straight
        /// away when online. The result is false when the invoice is unknown and either the device
        /// is offline or the API returns nothing.
        /// </summary>
        public async Task<bool> PushObjectSyncChanged(Guid invoiceId)
        {
            var returnValue = false;

            var invoiceEntity = _invoiceDataAccess
                .Find(_ => _.InvoiceId == invoiceId);

            if (invoiceEntity is not null)
            {
                if (!invoiceEntity.RecordUpdated)
                {
                    invoiceEntity.RecordUpdated = true;

                    _invoiceDataAccess.Update(invoiceEntity);
                }

                returnValue = true;
            }
            else if (_networkStatus.GetInternetReachability())
            {
                try
                {
                    await _invoiceApiSemaphore.WaitAsync();

                    var invoiceModel = await _invoiceApi.GetInvoiceAsync(invoiceId);

                    if (invoiceModel is not null)
                    {
                        var invoice = _invoiceDomainMapper
                            .MapToEntity(invoiceModel);

                        _invoiceDataAccess.Insert(invoice);
                        returnValue = true;
                    }
                }
                finally
                {
                    _invoiceApiSemaphore.ReleaseSafe();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Pulls server-side changes since settings.LastSyncNewInvoices. Missing settings, no
        /// network or a non-authenticated user each return false without calling the API. Inserts,
        /// updates and deletes are applied in that order, then the package's SyncDate becomes the
        /// new watermark, and the result is the package's HasChanges flag.
        /// </summary>
        public async Task<bool> SyncNewInvoicesAsync()
        {
            var settings = _syncSettingsService.GetSettings();

            if (settings is null)
            {
                return false;
            }

            if (!_networkStatus.GetInternetReachability())
            {
                return false;
            }

            if (_userFunc() is not AuthenticatedUser)
            {
                return false;
            }

            try
            {
                await _invoiceApiSemaphore.WaitAsync();

                var syncPackage = await _invoiceApi
                    .GetSyncPackageAsync(settings.LastSyncNewInvoices);

                // A null package leaves the watermark untouched, so the next call asks again from
                // the same date.
                if (syncPackage is null)
                {
                    return false;
                }

                if (!syncPackage.Inserts.IsNullOrEmpty())
                {
                    // The Select is deferred, so each model is mapped as InsertAll enumerates it;
                    // the same holds for the update and delete batches below.
                    var invoiceEntities = syncPackage.Inserts
                        .Select(_ => _invoiceDomainMapper.MapToEntity(_));

                    _invoiceDataAccess.InsertAll(invoiceEntities);
                }

                if (!syncPackage.Updates.IsNullOrEmpty())
                {
                    var invoiceEntities = syncPackage.Updates
                        .Select(_ => _invoiceDomainMapper.MapToEntity(_));

                    _invoiceDataAccess.UpdateAll(invoiceEntities);
                }

                if (!syncPackage.Deletes.IsNullOrEmpty())
                {
                    // If the invoice API returns any deletes we need to clean those up
                    var invoiceEntities = syncPackage.Deletes
                        .Select(_ => _invoiceDomainMapper.MapToEntity(_));

                    _invoiceDataAccess.DeleteAll(invoiceEntities);
                }

                // The watermark advances only after all three batches were applied; an exception
                // before this point keeps the old date and the same changes are requested again.
                settings.LastSyncNewInvoices = syncPackage.SyncDate;

                await _syncSettingsService.SaveSettingsAsync(settings);

                return syncPackage.HasChanges;
            }
            finally
            {
                _invoiceApiSemaphore.ReleaseSafe();
            }
        }

        /// <summary>
        /// Uploads in two phases on a thread-pool task: first every unsynced invoice, then every
        /// unsynced invoice transaction. The transaction phase runs even when the invoice phase
        /// failed. Offline or a non-authenticated user returns false before the task starts.
        /// </summary>
        public async Task<bool> SendInvoicesAsync()
        {
            if(!_networkStatus.GetInternetReachability())
            {
                return false;
            }

            if (_userFunc() is not AuthenticatedUser)
            {
                return false;
            }

            return await Task.Run(async () =>
            {
                var returnValue = true;

                try
                {
                    await _invoiceApiSemaphore.WaitAsync();

                    // ToList materialises the entities once, so the same objects sent up are the
                    // ones updated with server ids and written back below.
                    var invoiceList = _invoiceDataAccess
                        .Get(_ => !_.IsSynced)
                        .EmptyIfNull()
                        .ToList();

                    if (!invoiceList.IsNullOrEmpty())
                    {
                        var responseAddModelList = await _invoiceApi.AddInvoiceAsync(
                            invoiceList
                                .Select(_ => _invoiceDomainMapper.MapToModel(_)));

                        // A null or empty response is treated as a failed upload: nothing is
                        // marked synced and the result becomes false. Otherwise the response is
                        // split by RecordLevel, 0 to 4, into five maps keyed by RemoteId, which
                        // holds the local Id that was sent. A duplicate RemoteId within one level
                        // makes ToDictionary throw, which propagates after the finally releases
                        // the semaphore.
                        if (responseAddModelList.IsNullOrEmpty())
                        {
                            //There was a severe error
                            returnValue = false;
                        }
                        else
                        {
                            //Invoice.Id -> Guid
                            var invoiceMap = responseAddModelList
                                .Where(_ => _.RecordLevel == 0)
                                .ToDictionary(_ => _.RemoteId, _ => _.ServerGuid);
                            //QuoteSection.Id -> QuoteSection.SectionId
                            var quoteSectionMap = responseAddModelList
                                .Where(_ => _.RecordLevel == 1)
                                .ToDictionary(_ => _.RemoteId, _ => _.ServerId);
                            //QuoteLineItem.Id -> QuoteLineItem.LineItemId
                            var quoteLineItemMap = responseAddModelList
                                .Where(_ => _.RecordLevel == 2)
                                .ToDictionary(_ => _.RemoteId, _ => _.ServerId);
                            //InvoiceAttachment.Id -> InvoiceAttachment.InvoiceId
                            var invoiceAttachmentMap = responseAddModelList
                                .Where(_ => _.RecordLevel == 3)
                                .ToDictionary(_ => _.RemoteId, _ => _.ServerGuid);
                            //InvoiceEmail.Id -> InvoiceEmail.InvoiceEmailId
                            var invoiceEmailMap = responseAddModelList
                                .Where(_ => _.RecordLevel == 4)
                                .ToDictionary(_ => _.RemoteId, _ => _.ServerId);

                            var partialUpdateList = new List<Invoice>();

                            // Each sent invoice and its nested sections, line items, attachments
                            // and emails are matched against the map for their own level. Keeping
                            // the levels apart means section Id 5 and line item Id 5 never
                            // collide. For example, invoice Id 12 with a level 0 entry whose
                            // RemoteId is 12 receives that entry's ServerGuid.
                            foreach (var invoice in invoiceList)
                            {
                                var needUpdate = false;

                                //Invoice Level
                                if (invoiceMap.TryGetValue(invoice.Id, out Guid? guid))
                                {
                                    // Only a level 0 match marks the invoice itself synced; if the
                                    // server omits it, the invoice is sent again on the next push
                                    // even when its children matched.
                                    invoice.InvoiceId = guid;
                                    invoice.IsSynced = true;

                                    needUpdate= true;
                                }

                                //QuoteSection Level
                                if (!invoice.SectionList.IsNullOrEmpty())
                                {
                                    foreach (var quoteSection in invoice.SectionList)
                                    {
                                        if (quoteSectionMap.TryGetValue(quoteSection.Id, out int? sectionId))
                                        {
                                            quoteSection.SectionId = sectionId;
                                            quoteSection.IsSynced = true;

                                            needUpdate = true;
                                        }

                                        //QuoteLineItem Level
                                        if (!quoteSection.LineItemList.IsNullOrEmpty())
                                        {
                                            foreach (var quoteLineItem in quoteSection.LineItemList)
                                            {
                                                if (quoteLineItemMap.TryGetValue(quoteLineItem.Id, out int? lineItemId))
                                                {
                                                    quoteLineItem.LineItemId = lineItemId;
                                                    quoteLineItem.IsSynced = true;

                                                    needUpdate = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                //InvoiceAttachment Level
                                if (!invoice.AttachmentList.IsNullOrEmpty())
                                {
                                    foreach (var invoiceAttachment in invoice.AttachmentList)
                                    {
                                        if (invoiceAttachmentMap.TryGetValue(invoiceAttachment.Id, out Guid? invoiceGuid))
                                        {
                                            invoiceAttachment.InvoiceId = invoiceGuid;
                                            invoiceAttachment.IsSynced = true;

                                            needUpdate = true;
                                        }
                                    }
                                }

                                //InvoiceEmail Level
                                if (!invoice.EmailList.IsNullOrEmpty())
                                {
                                    foreach (var invoiceEmail in invoice.EmailList)
                                    {
                                        if (invoiceEmailMap.TryGetValue(invoiceEmail.Id, out int? invoiceEmailId))
                                        {
                                            invoiceEmail.InvoiceEmailId = invoiceEmailId;
                                            invoiceEmail.IsSynced = true;

                                            needUpdate = true;
                                        }
                                    }
                                }

                                // Only invoices where at least one record matched are written
                                // back, in a single UpdateAll call below.
                                if (needUpdate)
                                {
                                    partialUpdateList.Add(invoice);
                                }
                            }

                            //Update any changes
                            if (!partialUpdateList.IsNullOrEmpty())
                            {
                                _invoiceDataAccess.UpdateAll(partialUpdateList);
                            }
                        }
                    }

                    // The trailing double semicolon is just an empty statement. This query runs
                    // whatever the invoice phase produced.
                    var unsyncedTransactionList = _invoiceTransactionDataAccess
                        .Get(_ => !_.IsSynced)
                        .EmptyIfNull()
                        .ToList(); ;

                    if (!unsyncedTransactionList.IsNullOrEmpty())
                    {
                        var invoiceTransactionList = await _invoiceApi.SendTransactionAsync(
                            unsyncedTransactionList
                                .Select(_ => _invoiceTransactionDomainMapper.MapToModel(_)));

                        if (invoiceTransactionList.IsNullOrEmpty())
                        {
                            // A severe Invoice Transaction error occured however,
                            // we don't want to rollback the invoice we've just saved above
                            // so we will swallow this error and allow the transaction queue to try again next go around
                            returnValue = false;
                        }
                        else
                        {
                            //InvoiceTransaction.Id -> InvoiceTransaction.InvoiceTransactionId
                            var invoiceTransactionMap = invoiceTransactionList
                                .ToDictionary(_ => _.RemoteId, _ => _.ServerId);

                            // Transaction ids map to a non-nullable int ServerId, unlike the
                            // nullable ids in the invoice maps above. A transaction with no
                            // matching RemoteId keeps IsSynced false and is resent next time.
                            var partialUpdateList = new List<InvoiceTransaction>();

                            foreach (var invoiceTransaction in unsyncedTransactionList)
                            {
                                if(invoiceTransactionMap.TryGetValue(invoiceTransaction.Id, out int invoiceTransactionId))
                                {
                                    invoiceTransaction.InvoiceTransactionId = invoiceTransactionId;
                                    invoiceTransaction.IsSynced = true;

                                    partialUpdateList.Add(invoiceTransaction);
                                }
                            }

                            if (!partialUpdateList.IsNullOrEmpty())
                            {
                               _invoiceTransactionDataAccess.UpdateAll(partialUpdateList);
                            }
                        }
                    }
                }
                finally
                {
                    _invoiceApiSemaphore.ReleaseSafe();
                }

                // True when no work was pending or when every phase that sent data got a non-empty
                // response.
                return returnValue;
            });
        }

        /// <summary>
        /// Renumbers in place and returns the same instance. Placeholder sections get Order 0,
        /// while every other section and every line item, including those inside placeholder
        /// sections, share one counter starting at 1 in list order. For example, section A with
        /// items x and y, placeholder P with item z, then section B gives A=1, x=2, y=3, P=0, z=4,
        /// B=5. Null entries are skipped without using a number.
        /// </summary>
        private Invoice FixUpInvoiceOrder(Invoice invoice)
        {
            if (invoice is not null)
            {
                var orderCount = 1;

                if (!invoice.SectionList.IsNullOrEmpty())
                {
                    foreach (var section in invoice.SectionList)
                    {
                        if (section is not null)
                        {
                            if (section.IsPlaceHolder)
                            {
                                section.Order = 0;
                            }
                            else
                            {
                                section.Order = orderCount++;
                            }

                            if (!section.LineItemList.IsNullOrEmpty())
                            {
                                foreach (var lineItem in section.LineItemList)
                                {
                                    if (lineItem is not null)
                                    {
                                        lineItem.Order = orderCount++;
                                    }
                                }
                            }
                        }
                    }
                }

                // DateTime.MinValue is treated as an unset status date and replaced with the
                // current UTC time.
                if (invoice.StatusChangeDate == DateTime.MinValue)
                {
                    invoice.StatusChangeDate = DateTime.UtcNow;
                }
            }

            return invoice;
        }

        /// <summary>
        /// Sends one email request wrapped in a single-item list. It returns false for a null
        /// request or no network, and true only when the API returns a non-empty response. It takes
        /// neither the semaphore nor the authenticated-user check and does not touch the local
        /// store.
        /// </summary>
        public async Task<bool> SendInvoiceEmailAsync(InvoiceSend invoiceSend)
        {
            if (invoiceSend is null || !_networkStatus.GetInternetReachability())
            {
                return false;
            }

            var list = new List<InvoiceSendModel>
            {
                _invoiceSendDomainMapper.MapToModel(invoiceSend)
            };

            var responseList = await _invoiceApi.SendInvoiceEmailAsync(list);

            if (!responseList.IsNullOrEmpty())
            {
                return true;
            }

            return false;
        }
    }
}
