/*
 * Declares quote operations, mostly async: lookups by local id, job, customer or server Guid;
 * saves of the whole quote, its status or its customer; a server fetch; syncing, sending and
 * quote-send records; and quote settings. It extends IPushObjectSyncChanged with Guid server ids
 * and int local ids, so push refreshes for a quote are keyed by Guid. EmployeesHaveAccessToQuote
 * takes an employee list and a quote Guid that may be null.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Synchronization;

namespace VelraNia.Mobile.Services
{
    public interface IQuoteService : IPushObjectSyncChanged<Guid, int, Quote>
    {
        Task<Quote> GetQuoteAsync(int quoteId);

        Task<IEnumerable<Quote>> GetQuotesAsync();

        Task<IEnumerable<Quote>> GetQuotesByJobIdAsync(int jobId);

        Task<IEnumerable<Quote>> GetQuotesByCustomerIdAsync(int customerId);

        Quote GetQuoteByServerGuid(Guid quoteGuid);

        bool IsJobCustomerAssociatedToQuote(int? jobId, int localCustomerId);

        Task<bool> SaveQuote(Quote quote, bool forceSync = false);

        Task<bool> SaveQuoteStatus(Quote quote);

        Task<bool> SaveQuoteCustomer(Quote quote, Customer customer);

        Task<Quote> GetServerQuoteAsync(int quoteId);

        Task<bool> SyncNewQuotesAsync();

        Task<bool> SendQuotes();

        IEnumerable<Employee> EmployeesHaveAccessToQuote(IEnumerable<Employee> employeeList, Guid? quoteGuid);

        Task<bool> AddQuoteSend(QuoteSend quoteSend);

        Task<bool> UpdateQuoteSettingsAsync();

        QuoteSettings GetQuoteSettings();
    }
}
