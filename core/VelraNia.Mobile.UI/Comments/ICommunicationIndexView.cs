/*
 * Tabbed communication screen that holds child views. It reports tab taps and horizontal scrolls
 * as integers and button taps as strings. Attachments come through permission, picture, gallery
 * and files streams, with the chosen files on OnAttachmentAdded. Its data arrives as one
 * ICommunicationIndexViewsModel, and SelectChildViewElement takes a child view type and a record.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Comments
{
    public interface ICommunicationIndexView : IView
    {
        IObservable<int> OnTabTapped { get; }
        
        IObservable<string> OnButtonTapped { get; }
        
        IObservable<int> OnViewHorizontallyScrolled { get; }
        
        IObservable<bool> PermissionStatusResult { get; }
        
        IObservable<object> TakePictureTapped { get; }
        
        IObservable<object> AddFilesTapped { get; }
        
        IObservable<object> OpenGalleryTapped { get; }
        
        IObservable<IEnumerable<FileSelectionResult>> OnAttachmentAdded { get; }

        bool SetViewData(ICommunicationIndexViewsModel data);

        void OpenDialogToChooseAttachmentOption();

        Task TakePicture();

        void AddFiles();

        void ShowLoading(string message);

        void HideLoading();

        Task OpenGallery();
        void AskPermissionsRequired();

        bool SetButtonView(object buttonView);

        bool SelectTab(int tab);

        bool SelectChildViewElement(Type type, object record);

        void NavigateToView(IView view, string tag, string title);

        void CheckPermissions();

        void OnErrorWithHeader(string noNetworkHeader, string noNetworkBody);
    }
}
