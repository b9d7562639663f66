/*
 * Communication child view that lists attachments. Taps arrive as attachment Guids, and details
 * open with AttachmentDetailsParams plus a canDelete flag.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Comments
{
    public interface ICommentAttachmentIndexView : IView, ICommunicationChildView
    {
        IObservable<Guid> OnAttachmentTapped { get; }

        bool SetAttachments(IEnumerable<AttachmentModel> attachmentList);

        bool SetSearchHint(string text);

        void NavigateToView(IView view, string tag, string title);

        void CalledFromAddEdit(bool isFromAddEditComment);

        void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool canDelete);
    }
}
