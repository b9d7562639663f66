/*
 * Shows a read-only summary of a quote with its attachments, and opens attachment details when one
 * is tapped. OnViewReady maps the quote's non-deleted attachments to AttachmentModel and hands
 * them to the view together with the quote; errors are shown and reported.
 */
using System;
using System.Linq;
using VelraNia.Mobile.Drivers;
using System.Reactive.Linq;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteSummaryViewDriver : ViewDriver<IQuoteSummaryView>
    {
        IDisposable _attachmentTappedDisp;

        readonly QuoteSummaryEntityParam _quoteSummaryParam;
        readonly IReportingService _reportingService;
        readonly IDomainMapper<Domain.Attachment, AttachmentModel> _attMobileDomainMapper;

        public QuoteSummaryViewDriver(IQuoteSummaryView view, QuoteSummaryEntityParam viewParams, IReportingService reportingService,
                                        IDomainMapper<Domain.Attachment, AttachmentModel> attMobileDomainMapper)
        {
            _quoteSummaryParam = viewParams;
            _reportingService = reportingService;
            _attMobileDomainMapper = attMobileDomainMapper;
            SetView(view);
        }

        protected override void OnViewReady(IQuoteSummaryView view)
        {
            base.OnViewReady(view);

            try
            {
                _attachmentTappedDisp?.Dispose();
                _attachmentTappedDisp = view.OnAttachmentTapped.Subscribe(OnAttachmentTapped);

                // Attachments with a DateDeleted are left out. Both queries are deferred LINQ, so
                // the filtering and mapping run when the view enumerates them.
                var attachmentsFromDomain = _quoteSummaryParam.Quote.AttachmentList.Where(a => !a.DateDeleted.HasValue).Select(a => a.Attachment);
                var attachments = attachmentsFromDomain.Select(a => _attMobileDomainMapper.MapToModel(a));

                View.SetSummary(_quoteSummaryParam.Quote, attachments);
            }
            catch(Exception e)
            {
                // Failures while subscribing or building the summary show a generic error and are
                // reported as handled exceptions.
                View?.OnError(LocalizedStrings.SomethingWentWrong);
                _reportingService.HandledException(e);
            }

        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();

            _attachmentTappedDisp?.Dispose();
            _attachmentTappedDisp = null;
        }

        void OnAttachmentTapped(AttachmentModel attachmentThatTapped)
        {
            // Tags the details parameters with QuoteAttachment as their source type.
            var detailsParams = new AttachmentDetailsParams(attachmentThatTapped, AttachmentSourceType.QuoteAttachment);
            View?.PushAttachmentDetails(detailsParams, false);
        }
    }
}
