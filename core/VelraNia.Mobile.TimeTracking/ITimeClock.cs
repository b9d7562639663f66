/*
 * Declares the time-clock contract for the mobile app. It covers clocking employees in and out,
 * starting and ending breaks, and binding notes, attachments, locations and attestation responses
 * to clock events. Callers read an employee's current state through indexers that return
 * EmployeeState subclasses. Callers also subscribe to ContextEvent for context packages, and
 * ReloadAsync takes a ContextEventType as the reason for a reload.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.TimeTracking.States;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.TimeTracking
{
    /// <summary>
    /// Kinds of context change, one of which ReloadAsync takes as the reason for reloading.
    /// </summary>
    public enum ContextEventType
    {
        AttachmentBind,
        AttachmentUnbind,
        AttestationResponseBind,
        BreakStarted,
        BreakEnded,
        ClockIn,
        ClockOut,
        ClockEventsPosted,
        ClockEventStateSynced,
        DataPurged,
        InitialLoad,
        LocationBind,
        FinalizeLogin,
        NoOp,
        NotesBind,
        ServerNotification,
        TimeChangeHandled,
        Login,
        Logout,
        Synced,
        NotificationSynced,
        ClockEventPosted,
        ClockEventSynced,
        ClockEventLocationSynced,
        TaskLocationSynced,
        Diagnostic,
        TimeChange,
        GeofenceNotification,
        ClockedInChange,
        ClockedOutChange,
        OnBreakChange,
        TimeAdjusted
    }

    /// <summary>
    /// TimeClock API
    /// </summary>
    public interface ITimeClock
    {
        string Identifyer { get; set; }

        IObservable<ContextEventPackage> ContextEvent { get; }
        ClockEventContext CurrentContext { get; }
        /// <summary>
        /// The three indexers look up an employee's state by numeric id or by either employee
        /// model, and the result is one of the EmployeeState subclasses that
        /// EmployeeStateExtensions branches on.
        /// </summary>
        EmployeeState this[int employeeId] { get; }
        EmployeeState this[Employee emp] { get; }
        EmployeeState this[EmployeeAppModel emp] { get; }

        Task ReloadAsync(ContextEventType eventType);
        void ResetContextEventState();

        /// <summary>
        /// The single-employee form: notes, face capture, attachments and the acting employee are
        /// optional and default to null.
        /// </summary>
        Task ClockIn(
            int employeeId,
            Job job,
            TaskCode task,
            byte eventType,
            string notes = null,
            FaceCapture faceCapture = null,
            IEnumerable<Attachment> attachments = null,
            int? actingEmployeeId = null);

        /// <summary>
        /// The batch form applies one job, task, event type and set of options to every listed
        /// employee id.
        /// </summary>
        Task ClockIn(
            IEnumerable<int> employeeIds,
            Job job,
            TaskCode task,
            byte eventType,
            string notes = null,
            FaceCapture faceCapture = null,
            IEnumerable<Attachment> attachments = null,
            int? actingEmployeeId = null);

        /// <summary>
        /// ClockOut, breaks and their ends each come as a single form and a collection form.
        /// </summary>
        Task ClockOut(ClockEventEmployeeState cees, FaceCapture faceCapture = null);
        Task ClockOut(IEnumerable<ClockEventEmployeeState> states, FaceCapture faceCapture = null);

        Task StartBreak(ClockEventEmployeeState state);
        Task StartBreaks(IEnumerable<ClockEventEmployeeState> states);

        /// <summary>
        /// Ending a break takes an OnBreakState, so only an employee whose clock event has an open
        /// break can be passed.
        /// </summary>
        Task EndBreak(OnBreakState state);
        Task EndBreaks(IEnumerable<OnBreakState> states);

        Task BindNotes(ClockEventEmployeeState state, string notes);
        Task BindAttachments(ClockEventEmployeeState state, IEnumerable<Attachment> attachments);
        Task UnbindAttachment(ClockEventEmployeeState state, Guid attachmentId);
        /// <summary>
        /// Location binding accepts only ClockedInState, while notes and attachments accept any
        /// state derived from ClockEventEmployeeState, including OnBreakState.
        /// </summary>
        Task BindLocation(ClockedInState state, GpsTrakLocation location);
        Task BindAttestionResponses(ClockEvent ce, IEnumerable<Response> responses);

        TimeSpan GetDailyDurationForEmployee(int employeeId, EmployeeState state);
    }
}
