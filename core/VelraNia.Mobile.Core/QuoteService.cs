/*
 * Keeps quotes in a local store and exchanges them with a remote quote API. Save methods renumber
 * sections and line items, write the quote locally, then try to push every unsynced record.
 * SendQuotes uploads quotes, then requested changes, then pending status history, and writes
 * server ids back onto the local rows. SyncNewQuotesAsync pulls server changes since a stored
 * watermark. PushObjectSyncChanged flags a quote as changed on the server, and
 * GetObjectSyncChanged refetches it on the next read. The sync, fetch and settings paths share one
 * semaphore, so their API exchanges do not overlap within one instance.
 */
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataModel = VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Serves both the quote service and the server change hook. The hook is keyed by server Guid
    /// on push and by local int Id on read, matching the two identities each quote carries.
    /// </summary>
    public class QuoteService : IQuoteService, IPushObjectSyncChanged<Guid, int, Quote>
    {
        /// <summary>
        /// Local quote table. The int Id is the local key, and the nullable Guid QuoteId holds the
        /// server identity once an upload succeeds.
        /// </summary>
        private readonly IDataAccess<Quote> _quoteDataAccess;
        /// <summary>
        /// Link rows between quotes and jobs; they are the only route from a job to its quotes.
        /// </summary>
        private readonly IDataAccess<QuoteJob> _quoteJobDataAccess;
        private readonly IDataAccess<QuoteRequestedChange> _quoteRequestedChangeDataAccess;
        /// <summary>
        /// Queue of status changes waiting for upload. SendQuotes deletes rows once the server
        /// acknowledges them.
        /// </summary>
        private readonly IDataAccess<QuoteStatusHistory> _quoteStatusHistoryDataAccess;
        private readonly IDataAccess<QuoteSettings> _quoteSettingsDataAccess;

        private readonly IDomainMapper<Quote, DataModel.QuoteModel> _quoteDomainMapper;
        private readonly IDomainMapper<QuoteRequestedChange, DataModel.QuoteRequestedChangeModel> _quoteRequestedChangeDomainMapper;
        private readonly IDomainMapper<QuoteSend, DataModel.QuoteSendModel> _quoteSendDomainMapper;
        private readonly IDomainMapper<QuoteSettings, DataModel.QuoteSettingsModel> _quoteSettingsDomainMapper;

        private readonly ISyncSettingsService _syncSettingsService;
        /// <summary>
        /// Single-permit gate created in the constructor. Sync, push, fetch and settings calls each
        /// take it before talking to the API, so their reads and writes to the store do not
        /// interleave.
        /// </summary>
        private readonly SemaphoreSlim _quoteApiSemaphore;

        private readonly IQuoteApi _quoteApi;
        private readonly INetworkStatus _networkStatus;

        /// <summary>
        /// Invoked on each call rather than cached, so the authenticated-user check reflects
        /// whoever is signed in at that moment.
        /// </summary>
        private readonly Func<User> _userFunc;

        public QuoteService(IDataAccess<Quote> quoteDataAccess,
                            IDataAccess<QuoteJob> quoteJobDataAccess,
                            IDataAccess<QuoteRequestedChange> quoteRequestedChangeDataAccess,
                            IDataAccess<QuoteStatusHistory> quoteStatusHistoryDataAcess,
                            IDataAccess<QuoteSettings> quoteSettingsDataAccess,
                            IDomainMapper<Quote, DataModel.QuoteModel> quoteDomainMapper,
                            IDomainMapper<QuoteRequestedChange, DataModel.QuoteRequestedChangeModel> quoteRequestedChangeDomainMapper,
                            IDomainMapper<QuoteSend, DataModel.QuoteSendModel> quoteSendDomainMapper,
                            IDomainMapper<QuoteSettings, DataModel.QuoteSettingsModel> quoteSettingsDomainMapper,
                            INetworkStatus networkStatus,
                            ISyncSettingsService syncSettingsService,
                            IQuoteApi quoteApi,
                            Func<User> getUser)
        {
            _quoteDataAccess = quoteDataAccess;
            _quoteJobDataAccess = quoteJobDataAccess;
            _quoteRequestedChangeDataAccess = quoteRequestedChangeDataAccess;
            _quoteStatusHistoryDataAccess = quoteStatusHistoryDataAcess;
            _quoteSettingsDataAccess = quoteSettingsDataAccess;

            _quoteDomainMapper = quoteDomainMapper;
            _quoteRequestedChangeDomainMapper = quoteRequestedChangeDomainMapper;
            _quoteSendDomainMapper = quoteSendDomainMapper;
            _quoteSettingsDomainMapper = quoteSettingsDomainMapper;

            _syncSettingsService = syncSettingsService;

            _quoteApiSemaphore = new SemaphoreSlim(1, 1);
            _quoteApi = quoteApi;
            _networkStatus = networkStatus;
            _userFunc = getUser;
        }

        public Task<Quote> GetQuoteAsync(int quoteId)
        {
            // Looks up by local Id without filtering out soft-deleted quotes, unlike the list
            // queries below.
            return Task.FromResult(_quoteDataAccess.Find(_ => _.Id == quoteId));
        }

        public Task<IEnumerable<Quote>> GetQuotesAsync()
        {
            // Soft delete: a quote with DateDeleted set stays in the store but is hidden from
            // lists.
            return Task.FromResult(_quoteDataAccess.Get(_ => _.DateDeleted == null));
        }

        public Task<IEnumerable<Quote>> GetQuotesByCustomerIdAsync(int customerId)
        {
            return Task.FromResult(_quoteDataAccess.Get(_ => _.LocalCustomerId == customerId && _.DateDeleted == null));
        }

        public Task<IEnumerable<Quote>> GetQuotesByJobIdAsync(int jobId)
        {
            // With no link rows the result is empty, and the quote table is not read at all.
            var quoteJobList = _quoteJobDataAccess.Get(_ => _.JobId == jobId);
            if (quoteJobList.IsNullOrEmpty())
            {
                return Task.FromResult(Enumerable.Empty<Quote>());
            }
            // Linked quote Ids go into a set so the filter below is a constant-time check per
            // quote. For example, links job 7→quote 3 and job 7→quote 9 keep only quotes 3 and 9,
            // and only if they are not deleted.
            var quoteIdHashSet = quoteJobList.Select(a => a.QuoteId).ToHashSet();
            return Task.FromResult(_quoteDataAccess.Get(_ => _.DateDeleted == null).Where(a => quoteIdHashSet.Contains(a.Id)));
        }

        public Quote GetQuoteByServerGuid(Guid quoteGuid)
        {
            // Matches on the server Guid rather than the local int Id.
            return _quoteDataAccess.Find(_ => _.QuoteId == quoteGuid);
        }

        public bool IsJobCustomerAssociatedToQuote(int? jobId, int localCustomerId)
        {
            // Without a job there is nothing to link through, so the answer is false.
            if (!jobId.HasValue)
            {
                return false;
            }

            var quoteJobList = _quoteJobDataAccess.Get(_ => _.JobId == jobId.Value);
            var quoteIdHashSet = quoteJobList.Select(a => a.QuoteId).ToHashSet();
            // True when at least one quote linked to the job belongs to this customer. Deleted
            // quotes are not excluded here.
            return _quoteDataAccess.GetBase(_ => _.LocalCustomerId == localCustomerId && quoteIdHashSet.Contains(_.Id)).EmptyIfNull().Any(); // custoemr on any quote
        }

        public async Task<bool> SaveQuote(Quote quote, bool forceSync = false)
        {
            var returnValue = false;
            if (quote != null)
            {
                // yes i know, this should be done in the viewmodel.
                if (forceSync)
                {
                    // Clearing IsSynced queues the quote for the next upload even if nothing else
                    // flagged it.
                    quote.IsSynced = false;
                }

                // Renumbering happens before the write so the stored order matches what is later
                // sent.
                quote = FixUpQuoteOrder(quote);
                // An Id of 0 means the quote has never been stored locally, so it is inserted and
                // stamped as created. Otherwise it is updated and stamped as updated.
                if (quote.Id == 0)
                {
                    quote.DateCreated = DateTime.UtcNow;
                    _quoteDataAccess.Insert(quote);
                    returnValue = true;
                }
                else
                {
                    quote.DateUpdated = DateTime.UtcNow;
                    _quoteDataAccess.Update(quote);
                    returnValue = true;
                }
                // Tries an immediate upload of all unsynced quotes. Its result is ignored, so this
                // method reports true once the local write is done, even when offline.
                await SendQuotes();
            }
            return returnValue;
        }

        public async Task<bool> SaveQuoteStatus(Quote quote)
        {
            var returnValue = false;
            // Only a quote already stored can have its status compared against a previous one.
            if (quote != null && quote.Id != 0)
            {
                // Reads the stored copy so the incoming quote can be compared against it.
                var existingQuote = _quoteDataAccess.GetBase(_ => _.Id == quote.Id).EmptyIfNull().FirstOrDefault();
                if (existingQuote != null)
                {
                    var isStatusChanged = existingQuote.Status != quote.Status;
                    if (isStatusChanged) // there is no repeat protection because qoute data background synch will replace our data
                    {
                        // Each real status change appends one history row. The row carries the
                        // quote's StatusChangeDate, and SendQuotes later uploads and deletes it.
                        var quoteStatusHistory = new QuoteStatusHistory
                        {
                            QuoteId = quote.Id,
                            Status = quote.Status,
                            DateCreated = quote.StatusChangeDate
                        };
                        _quoteStatusHistoryDataAccess.Insert(quoteStatusHistory);
                    }

                    // A count mismatch is the only test for changed requested changes. For
                    // example, two stored rows against a list of three counts as changed. A null
                    // list counts as unchanged.
                    var requestChangeCount = _quoteRequestedChangeDataAccess.GetBase(_ => _.LocalQuoteId == quote.Id).EmptyIfNull().Count();
                    var isRequestedChangeChanged = (quote.RequestedChangeList != null && requestChangeCount != quote.RequestedChangeList.Count); // there is no repeat protection because quote data background synch will replace our data

                    // When neither status nor requested changes differ, nothing is written or sent
                    // and false is returned.
                    if (isStatusChanged || isRequestedChangeChanged)
                    {
                        quote = FixUpQuoteOrder(quote);
                        _quoteDataAccess.Update(quote);
                        await SendQuotes();
                        returnValue = true;
                    }
                }
            }
            return returnValue;
        }

        public async Task<bool> SaveQuoteCustomer(Quote quote, Customer customer)
        {
            var result = false;
            if (quote != null && customer != null)
            {
                // The customer object, the server CustomerId and the local customer Id are set
                // together, so lookups by LocalCustomerId find this quote.
                quote.Customer = customer;
                quote.CustomerId = customer.CustomerId;
                quote.LocalCustomerId = customer.Id;

                // Force sync marks the quote unsynced so the customer change gets uploaded.
                result = await SaveQuote(quote, true);
            }
            return result;
        }

        public async Task<Quote> GetServerQuoteAsync(int quoteId)
        {
            // Returns the local copy unless it was flagged as changed on the server, in which case
            // it is refetched first.
            return await GetObjectSyncChanged(quoteId);
        }

        public async Task<bool> SyncNewQuotesAsync()
        {
            // The settings hold the LastSyncNewQuotes watermark; without them there is no starting
            // point, so nothing is fetched.
            var settings = _syncSettingsService.GetSettings();
            if (settings == null)
            {
                return false;
            }

            if (!_networkStatus.GetInternetReachability())
            {
                return false;
            }

            // Remote calls need a signed-in user. Any other user type ends the sync with false.
            if (!(_userFunc() is AuthenticatedUser))
            {
                return false;
            }

            try
            {
                // The semaphore is taken inside the try, so the finally releases it on every exit,
                // including the early return for a null package.
                await _quoteApiSemaphore.WaitAsync();
                // Asks only for changes made after the last sync date.
                var syncPackage = await _quoteApi.GetSyncPackageAsync(settings.LastSyncNewQuotes);
                if (syncPackage == null)
                {
                    return false;
                }

                // Inserts, updates and deletes are applied in that order, each mapped from API
                // models to entities. Null or empty groups are skipped.
                if (!syncPackage.Inserts.IsNullOrEmpty())
                {
                    var insertCollection = syncPackage.Inserts.Select(a => _quoteDomainMapper.MapToEntity(a));
                    _quoteDataAccess.InsertAll(insertCollection);
                }

                if (!syncPackage.Updates.IsNullOrEmpty())
                {
                    var updateCollection = syncPackage.Updates.Select(a => _quoteDomainMapper.MapToEntity(a));
                    _quoteDataAccess.UpdateAll(updateCollection);
                }

                if (!syncPackage.Deletes.IsNullOrEmpty())
                {
                    var deleteCollection = syncPackage.Deletes.Select(a => _quoteDomainMapper.MapToEntity(a));
                    _quoteDataAccess.DeleteAll(deleteCollection);
                }

                // The watermark advances to the server's SyncDate only after all three groups are
                // applied. If any step throws, it stays put and the same window is fetched again
                // next time.
                settings.LastSyncNewQuotes = syncPackage.SyncDate;
                await _syncSettingsService.SaveSettingsAsync(settings);

                // Reports whether the server had changes, not whether anything was written
                // locally.
                return syncPackage.HasChanges;
            }
            finally
            {
                _quoteApiSemaphore.ReleaseSafe();
            }
        }

        public async Task<bool> SendQuotes()
        {
            // Offline or signed out, nothing is sent and the unsynced flags stay set for a later
            // call.
            if (!_networkStatus.GetInternetReachability())
            {
                return false;
            }

            if (!(_userFunc() is AuthenticatedUser))
            {
                return false;
            }

            // The upload runs on the thread pool, so callers such as SaveQuote await it without
            // doing the work on their own thread.
            return await Task.Run(async () =>
            {
                var returnValue = false;
                try
                {
                    await _quoteApiSemaphore.WaitAsync();
                    // Materialized once, so the same entity instances are sent and then updated
                    // with server ids.
                    var quoteList = _quoteDataAccess.Get(_ => _.IsSynced == false).EmptyIfNull().ToList();
                    if (!quoteList.IsNullOrEmpty())
                    {
                        // Quotes are sent with their children. The response is a flat list in
                        // which RecordLevel says which kind of record each entry identifies.
                        var responseList = await _quoteApi.AddQuotesAsync(quoteList.Select(a => _quoteDomainMapper.MapToModel(a)));
                        if (responseList.IsNullOrEmpty())
                        {
                            returnValue = false;
                        }
                        else
                        {
                            // The response is split by RecordLevel. Levels 0 (quotes) and 4
                            // (attachments) carry a ServerGuid; levels 1 (sections), 2 (line
                            // items), 3 (requested changes) and 5 (emails) carry a ServerId. Each
                            // map is keyed by RemoteId, the local Id that was sent. ToDictionary
                            // throws if a RemoteId repeats within one level.
                            var quoteGuidDictionary = responseList.Where(a => a.RecordLevel == 0).ToDictionary(a => a.RemoteId, a => a.ServerGuid);
                            var sectionIdDictionary = responseList.Where(a => a.RecordLevel == 1).ToDictionary(a => a.RemoteId, a => a.ServerId);
                            var lineItemIdDictionary = responseList.Where(a => a.RecordLevel == 2).ToDictionary(a => a.RemoteId, a => a.ServerId);
                            var requestedChangeIdDictionary = responseList.Where(a => a.RecordLevel == 3).ToDictionary(a => a.RemoteId, a => a.ServerId);
                            var attachmentGuidDictionary = responseList.Where(a => a.RecordLevel == 4).ToDictionary(a => a.RemoteId, a => a.ServerGuid);
                            var emailIdDictionary = responseList.Where(a => a.RecordLevel == 5).ToDictionary(a => a.RemoteId, a => a.ServerId);

                            var resultList = new List<Quote>();
                            // Each quote tree is walked, and server ids are copied onto every
                            // local record whose Id was acknowledged, which is then marked synced.
                            // For example, an entry with RecordLevel 2 and RemoteId 15 sets
                            // LineItemId on the line item whose Id is 15.
                            foreach (var quote in quoteList)
                            {
                                var isUpdated = false;
                                if (quoteGuidDictionary.TryGetValue(quote.Id, out var quoteGuid))
                                {
                                    quote.QuoteId = quoteGuid;
                                    quote.IsSynced = true;
                                    isUpdated = true;
                                }

                                if (!quote.SectionList.IsNullOrEmpty())
                                {
                                    foreach (var section in quote.SectionList)
                                    {
                                        if (sectionIdDictionary.TryGetValue(section.Id, out var sectionId))
                                        {
                                            section.SectionId = sectionId;
                                            section.IsSynced = true;
                                            isUpdated = true;
                                        }

                                        if (!section.LineItemList.IsNullOrEmpty())
                                        {
                                            foreach (var lineItem in section.LineItemList)
                                            {
                                                if (lineItemIdDictionary.TryGetValue(lineItem.Id, out var lineItemId))
                                                {
                                                    lineItem.LineItemId = lineItemId;
                                                    lineItem.IsSynced = true;
                                                    isUpdated = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (!quote.RequestedChangeList.IsNullOrEmpty())
                                {
                                    foreach (var requestedChange in quote.RequestedChangeList)
                                    {
                                        if (requestedChangeIdDictionary.TryGetValue(requestedChange.Id, out var requestedChangeId))
                                        {
                                            requestedChange.QuoteRequestedChangeId = requestedChangeId;
                                            requestedChange.IsSynced = true;
                                            isUpdated = true;
                                        }
                                    }
                                }

                                if (!quote.AttachmentList.IsNullOrEmpty())
                                {
                                    foreach (var attachment in quote.AttachmentList)
                                    {
                                        if (attachmentGuidDictionary.TryGetValue(attachment.Id, out var attachmentGuid))
                                        {
                                            // Attachments receive their server Guid through their
                                            // QuoteId property.
                                            attachment.QuoteId = attachmentGuid;
                                            attachment.IsSynced = true;
                                            isUpdated = true;
                                        }
                                    }
                                }

                                if (!quote.EmailList.IsNullOrEmpty())
                                {
                                    foreach (var email in quote.EmailList)
                                    {
                                        if (emailIdDictionary.TryGetValue(email.Id, out var emailId))
                                        {
                                            email.QuoteEmailId = emailId;
                                            email.IsSynced = true;
                                            isUpdated = true;
                                        }
                                    }
                                }

                                // Only quotes where at least one record matched are written back.
                                // The rest stay unsynced and are sent again on the next call.
                                if (isUpdated)
                                {
                                    resultList.Add(quote);
                                }
                            }

                            if (!resultList.IsNullOrEmpty())
                            {
                                _quoteDataAccess.UpdateAll(resultList);
                            }
                            // True means a response arrived, even if no ids matched.
                            returnValue = true;
                        }
                    }

                    // Requested changes are also uploaded on their own after the quote pass,
                    // matched by the same RemoteId to ServerId pairing.
                    var quoteRequestedChangeList = _quoteRequestedChangeDataAccess.Get(_ => _.IsSynced == false).EmptyIfNull().ToList();
                    if (!quoteRequestedChangeList.IsNullOrEmpty())
                    {
                        var responseList = await _quoteApi.AddRequestedChangesAsync(quoteRequestedChangeList.Select(a => _quoteRequestedChangeDomainMapper.MapToModel(a)));
                        if (responseList.IsNullOrEmpty())
                        {
                            returnValue = false;
                        }
                        else
                        {
                            // Every entry here is a requested change, so no RecordLevel split is
                            // needed. A repeated RemoteId would make ToDictionary throw.
                            var quoteRequestedChangeIdDictionary = responseList.ToDictionary(_ => _.RemoteId, _ => _.ServerId);

                            var resultList = new List<QuoteRequestedChange>();
                            foreach (var quoteRequestedChange in quoteRequestedChangeList)
                            {
                                if (quoteRequestedChangeIdDictionary.TryGetValue(quoteRequestedChange.Id, out var quoteReqeustChangeId))
                                {
                                    quoteRequestedChange.QuoteRequestedChangeId = quoteReqeustChangeId;
                                    quoteRequestedChange.IsSynced = true;
                                    resultList.Add(quoteRequestedChange);
                                }
                            }

                            if (!quoteRequestedChangeList.IsNullOrEmpty())
                            {
                                _quoteRequestedChangeDataAccess.UpdateAll(quoteRequestedChangeList);
                            }
                            returnValue = true;
                        }
                    }

                    // Every row still in the history table is pending, because acknowledged rows
                    // are deleted below.
                    var quoteStatusHistoryList = _quoteStatusHistoryDataAccess.Get().EmptyIfNull().ToList();
                    if (!quoteStatusHistoryList.IsNullOrEmpty())
                    {
                        var quoteIdHashSet = quoteStatusHistoryList.Select(_ => _.QuoteId).ToHashSet();
                        // Local quote Ids are translated to server Guids, because the API
                        // identifies quotes by Guid.
                        var quoteIdToGuidDictionary = _quoteDataAccess.GetBase(_ => quoteIdHashSet.Contains(_.Id)).ToDictionary(_ => _.Id, _ => _.QuoteId.Value);

                        // RemoteId carries the local history Id so the server can echo back which
                        // rows it stored.
                        var requestCollection = quoteStatusHistoryList.Select(_ => new DataModel.QuoteStatusHistoryModel
                        {
                            QuoteId = quoteIdToGuidDictionary[_.QuoteId],
                            RemoteId = _.Id,
                            Status = _.Status,
                            DateCreated = _.DateCreated
                        });
                        // Returns the local history Ids the server accepted.
                        var idCollection = await _quoteApi.AddStatusHistory(requestCollection);
                        if (idCollection != null)
                        {
                            var resultsHashSet = idCollection.ToHashSet();
                            // Only acknowledged rows are deleted. For example, sending Ids 4, 5
                            // and 6 and getting back 4 and 6 leaves row 5 to be retried.
                            var processedList = quoteStatusHistoryList.Where(_ => resultsHashSet.Contains(_.Id));
                            if (!processedList.IsNullOrEmpty())
                            {
                                _quoteStatusHistoryDataAccess.DeleteAll(processedList);
                            }
                        }
                    }
                    // Status history does not affect the result, which is left by the last of the
                    // quote and requested change passes that had records to send.
                    return returnValue;
                }
                finally
                {
                    _quoteApiSemaphore.ReleaseSafe();
                }
            });
        }

        public async Task<bool> UpdateQuoteSettingsAsync()
        {
            // Unlike the other remote methods, there is no network or user check first; the API
            // call alone decides the outcome.
            return await Task.Run(async () =>
            {
                var returnValue = false;
                try
                {
                    await _quoteApiSemaphore.WaitAsync();
                    var quoteSettingsModel = await _quoteApi.GetQuoteSettingsAsync();
                    if (quoteSettingsModel != null)
                    {
                        var quoteSettings = _quoteSettingsDomainMapper.MapToEntity(quoteSettingsModel);
                        // Stored with InsertOrReplace. A null response leaves the stored settings
                        // untouched and returns false.
                        _quoteSettingsDataAccess.InsertOrReplace(quoteSettings);
                        returnValue = true;
                    }
                    return returnValue;
                }
                finally
                {
                    _quoteApiSemaphore.ReleaseSafe();
                }
            });
        }

        /// <summary>
        /// Called when the server reports a changed quote. A known quote is only flagged
        /// RecordUpdated, which defers the fetch to GetObjectSyncChanged. An unknown quote is
        /// fetched and inserted right away when online.
        /// </summary>
        public async Task<bool> PushObjectSyncChanged(Guid quoteId)
        {
            var returnValue = false;

            var quote = _quoteDataAccess.Find(_ => _.QuoteId == quoteId);
            if (quote != null)
            {
                // The write is skipped when the quote is already flagged, so repeated
                // notifications cost no store update.
                if (!quote.RecordUpdated)
                {
                    quote.RecordUpdated = true;
                    _quoteDataAccess.Update(quote);
                }
                returnValue = true;
            }
            else if (_networkStatus.GetInternetReachability())
            {
                try
                {
                    await _quoteApiSemaphore.WaitAsync();
                    var quoteModel = await _quoteApi.GetQuoteAsync(quoteId);
                    if (quoteModel != null)
                    {
                        var quoteEntity = _quoteDomainMapper.MapToEntity(quoteModel);
                        // Inserted as a new local row. Offline, or with a null response, nothing
                        // is stored and false is returned.
                        _quoteDataAccess.Insert(quoteEntity);
                        returnValue = true;
                    }
                }
                finally
                {
                    _quoteApiSemaphore.ReleaseSafe();
                }
            }
            return returnValue;
        }

        public async Task<Quote> GetObjectSyncChanged(int quoteId)
        {
            var quote = _quoteDataAccess.Find(_ => _.Id == quoteId);
            // A quote never uploaded has no server Guid to fetch by, so null is returned rather
            // than the local copy.
            if (quote?.QuoteId == null)
            {
                return null;
            }

            // Not flagged by a push notification, so the local copy is current.
            if (!quote.RecordUpdated)
            {
                return quote;
            }

            if (!_networkStatus.GetInternetReachability())
            {
                // Flagged but offline: the caller gets null, not a stale copy.
                return null;
            }

            try
            {
                await _quoteApiSemaphore.WaitAsync();
                var result = await _quoteApi.GetQuoteAsync(quote.QuoteId.Value);
                if (result == null)
                {
                    return null;
                }
                var mappedQuote = _quoteDomainMapper.MapToEntity(result);

                // Overwrites the local row with the server version, then rereads by local Id so
                // the caller gets what the store now holds.
                _quoteDataAccess.Update(mappedQuote);
                quote = _quoteDataAccess.Find(_ => _.Id == quoteId);
            }
            finally
            {
                _quoteApiSemaphore.ReleaseSafe();
            }

            return quote;
        }

        /// <summary>
        /// Returns nothing when no Guid is given, no local quote has it, or the list is empty.
        /// Otherwise it returns every employee whose permissions allow viewing quotes, whichever
        /// quote it is.
        /// </summary>
        public IEnumerable<Employee> EmployeesHaveAccessToQuote(IEnumerable<Employee> employeeList, Guid? quoteGuid)
        {
            if (!quoteGuid.HasValue)
            {
                return Enumerable.Empty<Employee>();
            }

            var quote = _quoteDataAccess.Find(_ => _.QuoteId == quoteGuid.Value);
            if (quote == null)
            {
                return Enumerable.Empty<Employee>();
            }

            if (employeeList.IsNullOrEmpty())
            {
                return Enumerable.Empty<Employee>();
            }

            return employeeList.Where(a => a.Permissions.ViewQuotes);
        }

        public async Task<bool> AddQuoteSend(QuoteSend quoteSend)
        {
            // The send is immediate rather than queued, so offline or null input returns false and
            // nothing is kept for retry.
            if (quoteSend == null || !_networkStatus.GetInternetReachability())
            {
                return false;
            }

            var quoteSendList = new List<DataModel.QuoteSendModel>() { _quoteSendDomainMapper.MapToModel(quoteSend) };
            // Runs outside the semaphore and reports true whenever the call completes without
            // throwing.
            await _quoteApi.SendQuoteEmail(quoteSendList);
            return true;
        }

        public QuoteSettings GetQuoteSettings()
        {
            // First stored settings row, or null when the table is empty, such as before
            // UpdateQuoteSettingsAsync has stored any.
            return _quoteSettingsDataAccess.Get().FirstOrDefault();
        }

        #region helpers

        /// <summary>
        /// Numbers sections and line items with one running counter in list order, so they sort as
        /// a single sequence. Placeholder sections get 0 and use up no number. Example: placeholder
        /// A with two items, then B with one item, gives A=0, its items 1 and 2, B=3, and its item
        /// 4.
        /// </summary>
        private Quote FixUpQuoteOrder(Quote quote)
        {
            if (quote != null)
            {
                var orderValue = 1;
                if (!quote.SectionList.IsNullOrEmpty())
                {
                    foreach (var section in quote.SectionList)
                    {
                        if (section != null)
                        {
                            if (section.IsPlaceHolder)
                            {
                                section.Order = 0;
                            }
                            else
                            {
                                section.Order = orderValue++;
                            }

                            if (!section.LineItemList.IsNullOrEmpty()) // we need to continue the counter
                            {
                                foreach (var lineItem in section.LineItemList)
                                {
                                    if (lineItem != null)
                                    {
                                        lineItem.Order = orderValue++;
                                    }
                                }
                            }
                        }
                    }
                }
                // A default StatusChangeDate is replaced with the current UTC time, so the quote
                // never leaves here with the minimum date.
                if (quote.StatusChangeDate == DateTime.MinValue)
                {
                    quote.StatusChangeDate = DateTime.UtcNow;
                }
            }
            return quote;
        }

        #endregion // helpers
    }
}
