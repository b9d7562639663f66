/*
 * Drives the screen for one attachment: it opens the file, goes back, or deletes it after the user
 * confirms. Tap streams are subscribed each time the view appears and released when it disappears.
 * A delete is routed by the attachment's source type: crew, comment or clock event. Failures are
 * reported to the reporting service and shown as a generic error. Comment and crew deletes return
 * their outcome to the caller through the optional AttachmentDeleted callback.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Attachments
{
    public class AttachmentDetailsViewDriver : ViewDriver<IAttachmentDetailsView>
    {
        /// <summary>
        /// Carries the attachment being shown, its source type, and the optional AttachmentDeleted
        /// callback that receives the outcome of a delete.
        /// </summary>
        private readonly AttachmentDetailsParams _attachmentDetailsParams;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly IReportingService _reportingService;
        private readonly Func<User> _getUser;
        private readonly Services.ICommentService _commentService;
        private readonly ITimeClock _timeClock;
        private readonly IDomainMapper<Attachment, AttachmentModel> _attMobileDomainMapper;

        /// <summary>
        /// Subscriptions to the view's tap streams. Each one is disposed before it is replaced, and
        /// cleared when the view disappears.
        /// </summary>
        private IDisposable _openTapped;
        private IDisposable _deleteTapped;
        private IDisposable _backButtonTapped;

        public AttachmentDetailsViewDriver(AttachmentDetailsParams attachmentDetailsParams, IAttachmentDetailsView view,
        IAttachmentServiceV2 attachmentService, ITimeClock timeClock, Func<User> getUser, Services.ICommentService commentService,
        IDomainMapper<Attachment, AttachmentModel> attMobileDomainMapper, IReportingService reportingService)
        {
            _attachmentDetailsParams = attachmentDetailsParams;
            _attachmentService = attachmentService;
            _timeClock = timeClock;
            _getUser = getUser;
            _commentService = commentService;
            _attMobileDomainMapper = attMobileDomainMapper;
            _reportingService = reportingService;

            SetView(view);
        }

        protected override void OnViewAppeared(IAttachmentDetailsView view)
        {
            // Disposing first means a view that appears more than once keeps a single handler per
            // stream instead of piling up duplicates.
            _deleteTapped?.Dispose();
            _deleteTapped = view.DeleteTapped.Subscribe(OnDeleteTapped);

            _backButtonTapped?.Dispose();
            _backButtonTapped = view.BackButtonTapped.Subscribe(OnBackButtonTapped);

            _openTapped?.Dispose();
            _openTapped = view.OpenTapped.Subscribe(OnOpenTapped);

            View.LoadAttachment(_attachmentDetailsParams.Attachment);
        }

        protected override void OnViewDisappeared(IAttachmentDetailsView view)
        {
            _openTapped?.Dispose();
            _openTapped = null;

            _deleteTapped?.Dispose();
            _deleteTapped = null;

            _backButtonTapped?.Dispose();
            _backButtonTapped = null;
        }

        private void OnOpenTapped(object sender)
        {
            _attachmentService.OpenAttachment(_attachmentDetailsParams.Attachment.FileName, _attachmentDetailsParams.Attachment.BlobUrl, _attachmentDetailsParams.Attachment.LocalPath);
        }


        private void OnDeleteTapped(object sender)
        {
            // The view asks the user and answers through the callback. A non-null exception is
            // checked before the answer, so a failed dialog is reported and shown as an error
            // whatever the flag says; a refusal does nothing.
            View.ShowDeleteConfirmation(LocalizedStrings.DeleteAttachmentQuestion, LocalizedStrings.AreYouSureYouWishToDeleteThisAttachment, async (isConfirm, e) =>
                                        {
                                            if (e != null)
                                            {
                                                _reportingService.HandledException(e);
                                                View.OnError(LocalizedStrings.SorryAnErrorOccurred);
                                                return;
                                            }
                                            if (!isConfirm)
                                                return;
                                            await DeleteAttachment();
                                        });
        }


        private async Task DeleteAttachment()
        {
            try
            {
                // Picks the deletion path from the source type; for example, CommentAttachment
                // leads to DeleteAttachmentFromComment. An unknown type throws ArgumentException,
                // which the catch below reports before showing the generic error.
                switch (_attachmentDetailsParams.AttachmentSourceType)
                {
                    case AttachmentSourceType.ClockAttachment:
                        await Task.Run(async () => await DeleteAttachmentFromClockEvent());
                        break;
                    case AttachmentSourceType.CommentAttachment:
                        await Task.Run(async () => await DeleteAttachmentFromComment());
                        break;
                    case AttachmentSourceType.CrewAttachment:
                        await Task.Run(async () => await DeleteAttachmentFromCrew());
                        break;
                    default:
                        throw new ArgumentException($"Invalid source type {_attachmentDetailsParams.AttachmentSourceType} for attachment details");
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                View?.OnError(LocalizedStrings.SorryAnErrorOccurred);
            }
        }
        /// <summary>
        /// Crew attachments make no service call here. The driver announces the deletion, passes
        /// true to AttachmentDeleted and closes the view.
        /// </summary>
        private Task DeleteAttachmentFromCrew()
        {
            View.ShowStatusMessage(LocalizedStrings.AttachmentDeleted);
            _attachmentDetailsParams.AttachmentDeleted?.Invoke(true);
            View.CloseAttachmentsDetails();
            return Task.CompletedTask;
        }
        /// <summary>
        /// Tries the comment service first, using the attachment id. If that returns false, it
        /// falls back to deleting the mapped entity through the attachment service. Only when both
        /// return false does the caller get false and the user an error.
        /// </summary>
        private async Task DeleteAttachmentFromComment()
        {
            if (await _commentService.DeleteAttachmentFromComment(_attachmentDetailsParams.Attachment.AttachmentId))
            {
                _attachmentDetailsParams.AttachmentDeleted?.Invoke(true);
                View?.ShowStatusMessage(LocalizedStrings.AttachmentDeleted);
                View?.CloseAttachmentsDetails();
                return;
            }

            if (_attachmentService.DeletedAttachment(_attMobileDomainMapper.MapToEntity(_attachmentDetailsParams.Attachment)))
            {
                View?.ShowStatusMessage(LocalizedStrings.AttachmentDeleted);
                _attachmentDetailsParams.AttachmentDeleted?.Invoke(true);
                View?.CloseAttachmentsDetails();
                return;
            }

            _attachmentDetailsParams.AttachmentDeleted?.Invoke(false);
            View?.OnError(LocalizedStrings.SorryAnErrorOccurred);
        }

        /// <summary>
        /// Needs an authenticated user, deletes through the attachment service, then unbinds the
        /// attachment id from the employee's current state. If the delete returns false, the method
        /// stops before the unbind and shows the error.
        /// </summary>
        private async Task DeleteAttachmentFromClockEvent()
        {
            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                View?.OnError(LocalizedStrings.SorryAnErrorOccurred);
                return;
            }

            if (!_attachmentService.DeletedAttachment(_attMobileDomainMapper.MapToEntity(_attachmentDetailsParams.Attachment)))
            {
                View?.OnError(LocalizedStrings.SorryAnErrorOccurred);
                return;
            }

            // The current context is indexed by the user's employee id. Any state other than
            // ClockEventEmployeeState skips the unbind, but the deletion is still announced and
            // the view closes.
            var employeeState = _timeClock.CurrentContext[user.EmployeeId];
            if (employeeState is ClockEventEmployeeState clockEvent)
            {
                await _timeClock.UnbindAttachment(clockEvent, _attachmentDetailsParams.Attachment.AttachmentId);
            }

            View?.ShowStatusMessage(LocalizedStrings.AttachmentDeleted);
            View?.CloseAttachmentsDetails();
        }

        private void OnBackButtonTapped(object sender)
        {
            View.CloseAttachmentsDetails();
        }
    }
}
