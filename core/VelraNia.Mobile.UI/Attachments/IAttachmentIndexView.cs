/*
 * View contract for a clock event's attachment list. The driver calls CheckPermissions after an
 * add tap and expects the outcome on PermissionStatusResult. The picture, gallery and files taps
 * lead to TakePicture, OpenGallery and AddFiles, and the selected files are expected back on
 * UserSelectedAttachmentReceived.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Attachments
{
    public interface IAttachmentIndexView : IView
    {
        void LoadAttachments(IEnumerable<AttachmentModel> attachments);

        void ShowAddAttachmentsOptions();

        void OpenAttachmentDetails(AttachmentModel attachment);

        Task TakePicture();

        void OpenGallery();

        void AddFiles();

        void CheckPermissions();

        void AskPermissionsRequired();

        void ShowLoadingDialog(string message);

        void HideLoading();

        void GoBack();

        IObservable<bool> PermissionStatusResult { get; }
        IObservable<object> AddAttachmentTapped { get; }

        IObservable<AttachmentModel> AttachmentTapped { get; }

        IObservable<object> BackButtonTapped { get; }
        
        IObservable<object> TakePictureTapped { get; }
        
        IObservable<object> OpenGalleryTapped { get; }
        
        IObservable<object> AddFilesTapped { get; }
        
        IObservable<IEnumerable<FileSelectionResult>> UserSelectedAttachmentReceived { get; }

        void OnErrorWithHeader(string header, string body);
    }
}
