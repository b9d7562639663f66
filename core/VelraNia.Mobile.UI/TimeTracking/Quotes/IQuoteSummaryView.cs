/*
 * Contract for a quote summary. SetSummary fills it from a quote and its attachment models,
 * attachment taps come back on OnAttachmentTapped, and PushAttachmentDetails takes details
 * parameters with a delete flag.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public interface IQuoteSummaryView : IView
    {
        IObservable<AttachmentModel> OnAttachmentTapped { get; }

        void SetSummary(Quote quote, IEnumerable<AttachmentModel> attachments);

        void PushAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete);
    }
}
