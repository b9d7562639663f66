/*
 * View contract for one attachment: it loads the model, exposes open, delete and back taps, and
 * returns a delete confirmation as a flag plus an optional exception.
 */
using System;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Attachments
{
    public interface IAttachmentDetailsView : IView
    {
        void LoadAttachment(AttachmentModel attachment);

        void ShowDeleteConfirmation(string title, string message, Action<bool,Exception> callback);

        void CloseAttachmentsDetails();

        void ShowStatusMessage(string message);

        IObservable<object> OpenTapped { get; }

        IObservable<object> DeleteTapped { get; }
        IObservable<object> BackButtonTapped { get; }
    }
}
