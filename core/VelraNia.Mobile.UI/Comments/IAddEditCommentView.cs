/*
 * Contract for the screen that adds or edits a comment. It reports text changes, mention picks by
 * integer, attachment taps and selected files as observable streams. It is updated through methods
 * that render message parts with an optional cursor position, toggle the mention list and OK bar,
 * show attachment text and the comment length, and run camera, gallery and file pickers after a
 * permission check.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Comments
{
    public interface IAddEditCommentView : IView
    {
        IObservable<object> EmployeePickerCanceled { get; }
        IObservable<object> OnCancelTapped { get; }
        IObservable<object> OnCameraTapped { get; }
        IObservable<object> OnGalleryTapped { get; }
        IObservable<object> OnAddFilesTapped { get; }
        IObservable<object> OnMentionButtonTapped { get; }
        IObservable<object> OnAttachmentsTapped { get; }
        IObservable<IEnumerable<FileSelectionResult>> OnUserSelectedAttachmentReceived { get; }
        IObservable<object> OnOkButtonTapped { get; }
        IObservable<int> OnMentionUserFromUserListSelected { get; }
        IObservable<string> OnCommentTextChanged { get; }
        IObservable<bool> AttachmentPermissionStatusResult { get; }
        void ShowCommentOkButtonBar();
        void HideCommentsOkButtonBar();
        void ShowMentionsList();
        void HideMentionsList();
        void PopView();
        /// <summary>
        /// The discard dialog returns the user's choice to the action as a single flag.
        /// </summary>
        void ShowDiscardDialog(string header, string body, string cancel, string ok, Action<bool> action);
        /// <summary>
        /// TakePicture and OpenGallery return tasks the caller can await, while AddFiles returns at
        /// once.
        /// </summary>
        System.Threading.Tasks.Task TakePicture();

        System.Threading.Tasks.Task OpenGallery();

        void AddFiles();

        void SetAttachmentsText(string attachmentText);

        void ShowAttachmentsText();

        void HideAttachmentText();

        void SetCommentEntity(CommentEntityParams commentEntityParams);

        void SetCommentMessageParts(IEnumerable<CommentMessagePart> commentMessageParts, int? cursorPosition);

        void SetCommentsLengthAndLimit(int length);

        void CheckPermissions();

        void AskPermissionsRequired();

        void ShowLoadingDialog(string loadingText);

        void HideLoadingDialog();

        void ShowAttachments(CommentEntityParams commentEntityParams);
    }
}
