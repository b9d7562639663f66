/*
 * Contract for the confirmation step of a crew clock action. It exposes notes, confirm, attachment
 * and permission streams. It is updated with job, task and notes labels, the action button text
 * with a clock-in flag, loading and success states, and the attachment list. Navigation returns to
 * the crew clock index or back to this confirmation view.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.CrewClock
{
    public interface ICrewClockConfirmView: IView
    {
        IObservable<object> AddNotesTapped { get; }
        
        IObservable<string> NotesAdded { get; }
        
        IObservable<object> AddAttachmentsTapped { get; }
        
        IObservable<object> ConfirmTapped { get; }
        
        IObservable<AttachmentModel> OnAttachmentTapped { get; }
        
        IObservable<object> TakePictureTapped { get; }
        
        IObservable<object> AddFilesTapped { get; }
        
        IObservable<object> OpenGalleryTapped { get; }
        
        IObservable<IEnumerable<FileSelectionResult>> OnAttachmentAdded { get; }
        
        IObservable<bool> PermissionStatusResult { get; }

        void OpenNotesView(NotesParams notesParam);

        void UpdateJobLabel(string jobName);

        void UpdateTaskLabel(string taskName);

        /// <summary>
        /// The bool flag marks whether the action being confirmed is a clock in.
        /// </summary>
        void ActionButton(string actionName, bool isClockIn);

        void HideLoading();

        void ShowLoading(string message);

        void ShowSuccess(string message);

        void PopToCrewClockIndexView();

        void UpdateNotesLabel(string notes);

        void UpdateNotesEditLabel(string editNotesText);

        void PopToConfirmView();

        void ShowAttachmentSelector(bool show);

        void LoadAttachments(IEnumerable<AttachmentModel> attachments);

        void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete);
        /// <summary>
        /// TakePicture and OpenGallery return tasks to await, while AddFiles and the source-choice
        /// dialog return immediately.
        /// </summary>
        System.Threading.Tasks.Task TakePicture();

        void AddFiles();

        System.Threading.Tasks.Task OpenGallery();

        void OpenDialogToChooseAttachmentOption();

        void CheckPermissions();

        void AskPermissionsRequired();
    }
}
