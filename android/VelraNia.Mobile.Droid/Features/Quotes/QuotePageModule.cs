using Autofac;
using VelraNia.Mobile.Droid.Comments;
using VelraNia.Mobile.Droid.Features.Quotes.QuoteMain;
using VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuoteDetails;
using VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuoteSearch;
using VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuotesStages;
using VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuoteSummary;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.UI.Quotes.LineItem;
using VelraNia.Mobile.UI.TimeTracking.Quotes;

namespace VelraNia.Mobile.Droid.Features.Quotes
{
    /// <summary>
    /// Registers a factory for each quote view, so every resolve builds a new fragment.
    /// </summary>
    public class QuotePageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned keeps Autofac from disposing the fragments; the Android
            // FragmentManager owns their lifecycle once they are pushed.
            builder.Register(ctx => new QuoteMainFragment()).As<IQuoteMainView>().ExternallyOwned();
            builder.Register(ctx => new QuoteSearchIndexFragment()).As<IQuotePickerView>().ExternallyOwned();
            builder.Register(ctx => new QuoteDetailsFragment()).As<IQuoteDetailsView>().ExternallyOwned();
            builder.Register(ctx => new QuoteAddEditFragment()).As<IQuoteAddEditView>().ExternallyOwned();
            builder.Register(ctx => new QuoteLineItemAddEditFragment()).As<IQuoteLineItemAddEditView>().ExternallyOwned();
            builder.Register(ctx => new QuoteSendFragment()).As<IQuoteSendView>().ExternallyOwned();
            builder.Register(ctx => new QuoteSummaryFragment()).As<IQuoteSummaryView>().ExternallyOwned();
            builder.Register(ctx => new QuotesStagesPickerFragment()).As<IQuotesStatusPickerView>().ExternallyOwned();
            builder.Register(ctx => new QuoteRequestedChangesFragment()).As<IQuoteRequestedChangesView>().ExternallyOwned();
            builder.Register(ctx => new QuoteRequestedChangesEditFragment()).As<IQuoteRequestedChangesEditView>().ExternallyOwned();
            builder.Register(ctx => new CommunicationIndexFragment()).As<IQuoteCommunicationIndexView>().ExternallyOwned();
        }
    }
}
