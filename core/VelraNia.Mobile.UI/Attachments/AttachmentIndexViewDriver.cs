/*
 * Drives the attachment list of one clock event. Adding an attachment flows from the add tap
 * through a network check and a permission request to a choice of camera, gallery or files. The
 * files the user picks come back as a stream. Those files are turned into attachments, bound to
 * the employee's clock event state, and the list is reloaded. Some subscriptions are made when the
 * view appears and others when it is ready; all are released when the view completes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Attachments.AttachmentExceptions;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Authentication;

namespace VelraNia.Mobile.UI.Attachments
{
    public class AttachmentIndexViewDriver : ViewDriver<IAttachmentIndexView>
    {
        private readonly Func<User> _getUser;
        /// <summary>
        /// Identifies the clock event being listed. Every reload asks the attachments helper for
        /// this event's ordered attachments.
        /// </summary>
        private readonly int _localClockEventId;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly IReportingService _reportingService;
        private readonly ITimeClock _timeClock;
        private readonly IAttachmentsHelper _attachmentsHelper;
        private readonly INetworkStatus _netWorkStatus;

        /// <summary>
        /// Stream subscriptions: three are made in OnViewAppeared and five in OnViewReady, and all
        /// eight are disposed and cleared in OnViewCompleted.
        /// </summary>
        private IDisposable _permissionStatusResult;
        private IDisposable _addAttachmentTapped;
        private IDisposable _attachmentTapped;
        private IDisposable _backButtonTapped;
        private IDisposable _takePictureTapped;
        private IDisposable _openGalleryTapped;
        private IDisposable _addFilesTapped;
        private IDisposable _userSelectedAttachment;

        public AttachmentIndexViewDriver(int localClockEventId, IAttachmentIndexView view, IAttachmentServiceV2 attachmentServiceV2,
        Func<User> getUser, ITimeClock timeClock,
        IReportingService reportingService, IAttachmentsHelper attachmentsHelper, INetworkStatus networkStatus)
        {
            _localClockEventId = localClockEventId;
            _attachmentService = attachmentServiceV2;
            _timeClock = timeClock;
            _reportingService = reportingService;
            _getUser = getUser;
            _attachmentsHelper = attachmentsHelper;
            _netWorkStatus = networkStatus;
            SetView(view);
        }

        protected override void OnViewAppeared(IAttachmentIndexView view)
        {
            // If the attachment service still reports an upload in progress, the loading dialog is
            // raised before the list loads.
            if (_attachmentService.UploadInProgress)
                View.ShowLoadingDialog(LocalizedStrings.LoadingAttachments);

            // Each subscription is disposed before it is replaced, so repeated appearances do not
            // add duplicate handlers.
            _addAttachmentTapped?.Dispose();
            _addAttachmentTapped = view.AddAttachmentTapped.Subscribe(OnAddAttachmentTapped);

            _attachmentTapped?.Dispose();
            _attachmentTapped = view.AttachmentTapped.Subscribe(OnAttachmentTapped);

            _userSelectedAttachment?.Dispose();
            _userSelectedAttachment = view.UserSelectedAttachmentReceived.Subscribe(OnUserSelectedAttachmentReceived);

            LoadAttachmentsOnView();
        }


        protected override void OnViewReady(IAttachmentIndexView view)
        {
            _backButtonTapped?.Dispose();
            _backButtonTapped = view.BackButtonTapped.Subscribe(OnBackButtonTapped);

            _permissionStatusResult?.Dispose();
            _permissionStatusResult = view.PermissionStatusResult.Subscribe(OnPermissionStatusResult);
            
            _takePictureTapped?.Dispose();
            _takePictureTapped = view.TakePictureTapped.Subscribe(OnTakePictureTapped);
            
            _openGalleryTapped?.Dispose();
            _openGalleryTapped = view.OpenGalleryTapped.Subscribe(OnOpenGalleryTapped);
            
            _addFilesTapped?.Dispose();
            _addFilesTapped = view.AddFilesTapped.Subscribe(OnAddFilesTapped);
        }

        protected override void OnViewCompleted()
        {
            _attachmentTapped?.Dispose();
            _attachmentTapped = null;

            _backButtonTapped?.Dispose();
            _backButtonTapped = null;

            _addAttachmentTapped?.Dispose();
            _addAttachmentTapped = null;

            _userSelectedAttachment?.Dispose();
            _userSelectedAttachment = null;

            _permissionStatusResult?.Dispose();
            _permissionStatusResult = null;

            _takePictureTapped?.Dispose();
            _takePictureTapped = null;

            _openGalleryTapped?.Dispose();
            _openGalleryTapped = null;

            _addFilesTapped?.Dispose();
            _addFilesTapped = null;
        }

        /// <summary>
        /// Granted permission opens the attachment options; refusal asks the user for the required
        /// permissions.
        /// </summary>
        private void OnPermissionStatusResult(bool permissionGranted)
        {
            if (permissionGranted)
                View.ShowAddAttachmentsOptions();
            else
                View.AskPermissionsRequired();
        }

        /// <summary>
        /// With no internet reachability, the user gets the no-network error and the permission
        /// check never starts. Otherwise the view checks permissions and answers on
        /// PermissionStatusResult.
        /// </summary>
        private void OnAddAttachmentTapped(object sender)
        {
            if (!_netWorkStatus.GetInternetReachability())
            {
                View.OnErrorWithHeader(LocalizedStrings.NoNetwork, LocalizedStrings.ANetworkConnectionIsRequiredToUploadAttachments);
                return;
            }

            View.CheckPermissions();
        }

        private void OnAttachmentTapped(AttachmentModel attachment)
        {
            View.OpenAttachmentDetails(attachment);
        }

        private void OnBackButtonTapped(object sender)
        {
            View.GoBack();
        }

        /// <summary>
        /// async void because the subscription takes an Action; the view's TakePicture task is
        /// awaited here.
        /// </summary>
        private async void OnTakePictureTapped(object sender)
        {
            await View.TakePicture();
        }

        private void OnOpenGalleryTapped(object sender)
        {
            View.OpenGallery();
        }

        private void OnAddFilesTapped(object sender)
        {
            View.AddFiles();
        }

        /// <summary>
        /// Bridges the Action-based subscription to the awaitable handler below.
        /// </summary>
        private async void OnUserSelectedAttachmentReceived(IEnumerable<FileSelectionResult> fileSelectionResults)
        {
            await OnUserSelectedAttachmentReceivedAsync(fileSelectionResults);
        }

        /// <summary>
        /// Shows the loading dialog, creates attachments from the selected files, binds them and
        /// reloads the list. Each early return hides the dialog itself; every other path, both
        /// catch blocks included, reaches the final HideLoading.
        /// </summary>
        private async Task OnUserSelectedAttachmentReceivedAsync(IEnumerable<FileSelectionResult> fileSelectionResults)
        {
            View.ShowLoadingDialog(LocalizedStrings.LoadingAttachments);
            try
            {
                // A user who is not an AuthenticatedUser ends the flow with a generic error before
                // any attachment is created.
                if (!(_getUser() is AuthenticatedUser user))
                {
                    View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                    View?.HideLoading();
                    return;
                }

                var attachments = await _attachmentService.CreateAttachments(fileSelectionResults);
                // A null or empty result from CreateAttachments is treated as a failure.
                if (attachments.IsNullOrEmpty())
                {
                    View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                    View?.HideLoading();
                    return;
                }

                // When the employee's state is not a clock event state, the new attachments are
                // not bound and the list is not reloaded.
                var employeeState = _timeClock.CurrentContext[user.EmployeeId] as ClockEventEmployeeState;
                if (employeeState != null)
                {
                    await _timeClock.BindAttachments(employeeState, attachments);
                    View?.LoadAttachments(_attachmentsHelper.GetOrderedClockEventAttachments(_localClockEventId));
                }
            }
            catch (FileSizeExceededException e)
            {
                // A FileSizeExceededException shows its own message. Any other exception shows the
                // generic text and is reported.
                View?.OnError(e.Message);
            }
            catch (Exception e)
            {
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                _reportingService.HandledException(e);
            }
            View?.HideLoading();
        }

        private void LoadAttachmentsOnView()
        {
            View.LoadAttachments(_attachmentsHelper.GetOrderedClockEventAttachments(_localClockEventId));
        }
    }
}
