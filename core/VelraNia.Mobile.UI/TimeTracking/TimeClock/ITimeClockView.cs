/*
 * Contract for the running time clock screen. Play/pause, switch, clock out, notes, attachment and
 * help actions come out as streams, together with map readiness and the permission result. Timer,
 * status, job, task, notes and the map marker go in through setters. Attachments pass through
 * several members: a chooser dialog, three source actions, and OnAttachmentAdded, which carries
 * the picked FileSelectionResult items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.TimeClock
{
    public interface ITimeClockView : IView
    {
        IObservable<object> OnPlayPauseTapped { get; }

        IObservable<object> OnSwitchTapped { get; }

        IObservable<object> OnClockOutTapped { get; }

        IObservable<Object> OnJobCardTapped { get; }

        IObservable<object> OnNotesTapped { get; }

        IObservable<object> OnEditNotesTapped { get; }

        IObservable<object> OnAddAttachmentTapped { get; }

        IObservable<object> OnAttachmentViewTapped { get; }


        IObservable<object> TakePictureTapped { get; }

        IObservable<object> AddFilesTapped { get; }

        IObservable<object> OpenGalleryTapped { get; }

        /// <summary>
        /// Each event is a sequence, so one pick can deliver several files at once.
        /// </summary>
        IObservable<IEnumerable<FileSelectionResult>> OnAttachmentAdded { get; }

        IObservable<bool> OnMapReady { get; }

        IObservable<bool> PermissionStatusResult { get; }

        IObservable<object> OnHelpTextTapped { get; }

        IObservable<object> OnTimelineBtnTapped { get; }

        void ShowMap(bool showMap);

        void SetLocationOnMap(double latitude, double longitude, string markerText);

        void SetDailyTotalText(string dailTotalText);

        void SetTimerText(string timerText);

        void SetStatusText(string statusText);

        void TogglePlayPause(bool isClockInState);

        void SetJobName(string jobName);

        void SetReadCommentsText(string readCommentsText);

        void SetJobColor(string jobColor);

        void SetJobNumber(string jobNumber);

        void SetTaskName(string taskName);

        void SetNotes(string notes, string notesBtnText);

        void LoadAttachments(IEnumerable<AttachmentModel> attachments);

        void OpenAttachmentIndex(int localClockEventId);

        void OpenNotesView(NotesParams notesParam);

        void OpenDialogToChooseAttachmentOption();

        /// <summary>
        /// TakePicture and OpenGallery return a Task and can be awaited, while AddFiles is void and
        /// gives the caller nothing to await.
        /// </summary>
        Task TakePicture();

        void AddFiles();

        Task OpenGallery();

        void ShowLoadingDialog(string message);

        void HideLoadingDialog();

        void CheckPermissions();

        void AskPermissionsRequired();

        void SetViewAttachmentsText(string text);

        void OnErrorWithHeader(string header, string body);

        void ShowTimelineButton(bool show);
    }
}
