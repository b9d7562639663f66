/*
 * Quote detail actions; Edit is an alias that shares EditQuote's value.
 */
namespace VelraNia.Mobile.UI.Quotes
{
    public enum QuoteDetailsOptions
    {
        UpdateStatus,
        CreateJob,
        SendQuote,
        EditQuote,
        Edit = EditQuote
    }
}
