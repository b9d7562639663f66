/*
 * Drives the communication screen: it wires view events to handlers, marks which tab is selected,
 * and routes the Comment, Contact and Attachment buttons to their flows. Tab, button and
 * attachment-added subscriptions are made each time the view appears, and camera, file, gallery
 * and permission ones when it is ready. All of them are disposed on completion, and each is
 * disposed before being replaced. The attachment flow runs from the button tap through a network
 * check and the view's permission check to the option dialog. The files added there are uploaded
 * and attached to a new comment with an empty message for the view model's association. The tab
 * service's current tab is shared state: it is written on tab tap and read on each appearance.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using AttachmentExceptions = VelraNia.Mobile.Services.Attachments.AttachmentExceptions;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.Services.Jobs;
using User = VelraNia.Mobile.Domain.Authentication.User;

namespace VelraNia.Mobile.UI.Comments
{
    public class CommunicationIndexViewDriver : ViewDriver<ICommunicationIndexView>
    {
        private IDisposable _onTabTapped;
        private IDisposable _onButtonTapped;
        private IDisposable _onViewHorizontallyScrolled;

        private IDisposable _onAttachmentAdded;
        private IDisposable _takePictureTapped;
        private IDisposable _addFilesTapped;
        private IDisposable _permissionStatusResult;
        private IDisposable _openGalleryTapped;

        /// <summary>
        /// Opaque view object handed to the view on every appearance when it is not null.
        /// </summary>
        private readonly object _buttonView;
        private readonly IViewFactory _viewFactory;
        private readonly ICommunicationIndexViewsModel _communicationIndexViewModels;
        private readonly INetworkStatus _netWorkStatus;

        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly ICommentService _commentService;
        private readonly IReportingService _reportingService;
        private readonly Func<User> _getUser;
        private readonly ICommunicationTabService _tabService;
        private readonly IJobService _jobService;
        private readonly ICustomerService _customerService;


        /// <summary>
        /// buttonView may be null, in which case SetButtonView is not called on appearance.
        /// </summary>
        public CommunicationIndexViewDriver(ICommunicationIndexView view,
            ICommunicationIndexViewsModel viewsModel,
            object buttonView,
            INetworkStatus networkStatus,
            IAttachmentServiceV2 attachmentService,
            ICommentService commentService,
            IViewFactory viewFactory,
            Func<User> getUser,
            IReportingService reportingService,
            ICommunicationTabService tabService,
            IJobService jobService,
            ICustomerService customerService)
        {
            _getUser = getUser;
            _communicationIndexViewModels = viewsModel;
            _buttonView = buttonView;
            _viewFactory = viewFactory;
            _netWorkStatus = networkStatus;
            _attachmentService = attachmentService;
            _commentService = commentService;
            _reportingService = reportingService;
            _tabService = tabService;
            _jobService = jobService;
            _customerService = customerService;

            SetView(view);
        }

        protected override void OnViewAppeared(ICommunicationIndexView view)
        {
            // This runs on every appearance, so each old subscription is disposed before
            // resubscribing; otherwise handlers would fire once per earlier appearance.
            _onTabTapped?.Dispose();
            _onTabTapped = view.OnTabTapped.Subscribe(OnTabTapped);

            _onButtonTapped?.Dispose();
            // The async lambda becomes an async void action, so the observable does not wait for
            // the navigation work to finish.
            _onButtonTapped = view.OnButtonTapped.Subscribe(async buttonText => { await OnButtonTapped(buttonText); });

            _onViewHorizontallyScrolled?.Dispose();
            _onViewHorizontallyScrolled = view.OnViewHorizontallyScrolled.Subscribe(OnViewHorizontallyScrolled);

            if (_buttonView != null)
                view.SetButtonView(_buttonView);

            // There are two passes. The first runs only when CurrentTabId is not Default: it
            // selects the entries whose TabId matches it and clears every other one. If nothing
            // was selected, the second pass selects the entry whose mapping key equals CurrentTab
            // and clears the rest. For example, with CurrentTabId at Default the first loop is
            // skipped and selection falls to the key equal to CurrentTab.
            var selected = false;
            if (_tabService.CurrentTabId != CommunicationTabId.Default)
            {
                foreach (var communicationTab in _communicationIndexViewModels?.TabMapping)
                {
                    if (communicationTab.Value.TabId == _tabService.CurrentTabId)
                    {
                        communicationTab.Value.IsSelected = true;
                        selected = true;
                        continue;
                    }
                    communicationTab.Value.IsSelected = false;
                }
            }
            // This branch is reached when CurrentTabId is Default or when no tab carries it.
            if (!selected)
            {
                foreach (var communicationTab in _communicationIndexViewModels?.TabMapping)
                {
                    if (communicationTab.Key == _tabService.CurrentTab)
                    {
                        communicationTab.Value.IsSelected = true;
                        continue;
                    }
                    communicationTab.Value.IsSelected = false;
                }
            }

            // View data is set only after the IsSelected flags are final, so the view receives the
            // chosen tab.
            view?.SetViewData(_communicationIndexViewModels);

            _onAttachmentAdded?.Dispose();
            // Unlike the camera, file and gallery events, this one is resubscribed on every
            // appearance rather than in OnViewReady.
            _onAttachmentAdded = view.OnAttachmentAdded.Subscribe(async items => { await OnAttachmentAdded(items); });
        }

        /// <summary>
        /// Subscribes the attachment-picking events; each is disposed first, so a repeated call
        /// leaves a single subscription.
        /// </summary>
        protected override void OnViewReady(ICommunicationIndexView view)
        {
            _permissionStatusResult?.Dispose();
            _permissionStatusResult = view.PermissionStatusResult.Subscribe(OnPermissionStatusResult);

            _takePictureTapped?.Dispose();
            _takePictureTapped = view.TakePictureTapped.Subscribe(async _ => { await TakePictureTapped(); });

            _addFilesTapped?.Dispose();
            _addFilesTapped = view.AddFilesTapped.Subscribe(AddFilesTapped);

            _openGalleryTapped?.Dispose();
            _openGalleryTapped = view.OpenGalleryTapped.Subscribe(async _ => { await OpenGalleryTapped(); });
        }

        /// <summary>
        /// Releases every subscription and nulls the fields, so the next OnViewAppeared and
        /// OnViewReady subscribe afresh.
        /// </summary>
        protected override void OnViewCompleted()
        {
            _onTabTapped?.Dispose();
            _onTabTapped = null;
            _onButtonTapped?.Dispose();
            _onButtonTapped = null;
            _onViewHorizontallyScrolled?.Dispose();
            _onViewHorizontallyScrolled = null;

            _takePictureTapped?.Dispose();
            _takePictureTapped = null;
            _addFilesTapped?.Dispose();
            _addFilesTapped = null;
            _openGalleryTapped?.Dispose();
            _openGalleryTapped = null;
            _permissionStatusResult?.Dispose();
            _permissionStatusResult = null;
            _onAttachmentAdded?.Dispose();
            _onAttachmentAdded = null;
        }

        private async Task TakePictureTapped()
        {
            await View.TakePicture();
        }

        private void AddFilesTapped(object sender)
        {
            View.AddFiles();
        }

        private async Task OpenGalleryTapped()
        {
            await View.OpenGallery();
        }

        /// <summary>
        /// Uploads the selected files as attachments, then adds one comment with an empty message
        /// that carries them. The comment is attributed to the current user and the view model's
        /// association. Loading is shown first and hidden in finally, so it also clears on the
        /// early return and on either error. A file-size error shows its own message; any other
        /// exception shows a generic error and is reported.
        /// </summary>
        private async Task OnAttachmentAdded(IEnumerable<FileSelectionResult> fileSelectionResults)
        {
            try
            {
                View?.ShowLoading(LocalizedStrings.UploadingAttachment);

                IEnumerable<Domain.Attachment> attachments = await _attachmentService.CreateAttachments(fileSelectionResults);

                // A null or empty result from CreateAttachments counts as a failure, so no comment
                // is created.
                if (attachments.IsNullOrEmpty())
                {
                    View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                    return;
                }

                // The user is expected to be an AuthenticatedUser. Its employee id, colour and
                // full name label the comment, and IsOwner is true because the current user wrote
                // it.
                var user = _getUser?.Invoke() as AuthenticatedUser;
                var newComment = new Domain.Comment
                {
                    EmployeeId = user.EmployeeId,
                    EmployeeColor = user.Employee.Color,
                    EmployeeName = user.Employee.FullName,
                    IsOwner = true,
                    Message = string.Empty,
                    AssociationType = _communicationIndexViewModels.AssociationType,
                    AssociationId = _communicationIndexViewModels.AssociationId,
                    AssociationGuid = _communicationIndexViewModels.AssociationGuid
                };
                await _commentService.AddComment(newComment, attachments);
            }
            catch (AttachmentExceptions.FileSizeExceededException fileSizeExceededException)
            {
                View?.OnError(fileSizeExceededException.Message);
            }
            catch (Exception exception)
            {
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                _reportingService.HandledException(exception);
            }
            finally
            {
                View?.HideLoading();
            }
        }

        /// <summary>
        /// A granted permission opens the dialog for choosing an attachment option; a refusal has
        /// the view ask for the required permissions.
        /// </summary>
        private void OnPermissionStatusResult(bool permissionIsGranted)
        {
            if (permissionIsGranted)
                View.OpenDialogToChooseAttachmentOption();
            else
                View.AskPermissionsRequired();
        }

        /// <summary>
        /// Only records the index in the tab service; the IsSelected flags are rebuilt from it on
        /// the next appearance.
        /// </summary>
        private void OnTabTapped(int index)
        {
            _tabService.SetCurrentTab(index);
        }

        /// <summary>
        /// Matches the tapped label against the localized Comment, Contact and Attachment texts,
        /// lower-casing both sides so case does not matter. A null label becomes empty, and an
        /// unmatched label does nothing.
        /// </summary>
        private async Task OnButtonTapped(string button)
        {
            string buttonText = button?.ToLower() ?? string.Empty;
            if (LocalizedStrings.Comment.ToLower().Equals(buttonText))
            {
                // No existing comment id is passed, only the association taken from the view
                // model.
                AddEditCommentParams commentParams = new AddEditCommentParams()
                {
                    CommentAssociationType = _communicationIndexViewModels.AssociationType,
                    AssociationId = _communicationIndexViewModels.AssociationId,
                    AssociationGuid = _communicationIndexViewModels.AssociationGuid,
                    CommentId = null,
                };

                var addComment = _viewFactory.GetView<IAddEditCommentView>(commentParams);
                View?.NavigateToView(addComment, "Comments", LocalizedStrings.Comment);
            }
            else if (LocalizedStrings.Contact.ToLower().Equals(buttonText))
            {
                // For a Job association, the job's local customer id and server job id are passed.
                // For a Customer association, the id is treated as a server customer id and mapped
                // to the local id. Other types, an unknown customer or a job without a local
                // customer leave the customer id at 0.
                int localCustomerId = 0;
                int? serverJobId = null;

                if (_communicationIndexViewModels.AssociationType == CommentAssociationType.Job)
                {
                    var job = _jobService.GetJob(_communicationIndexViewModels.AssociationId.Value);
                    _jobService.FillCustomer(job);
                    localCustomerId = job.LocalCustomerId ?? 0;
                    serverJobId = job.JobId;
                }
                else if (_communicationIndexViewModels.AssociationType == CommentAssociationType.Customer)
                {
                    var customer = _customerService.GetCustomerByServerId(_communicationIndexViewModels.AssociationId.Value);
                    if(customer != null)
                        localCustomerId = customer.Id;
                }

                var addContact = _viewFactory.GetView<IAddEditContact>(new AddEditContactViewParam(localCustomerId, null, serverJobId));
                View?.NavigateToView(addContact, "add_edit_contact", LocalizedStrings.AddContact);
            }
            else if (LocalizedStrings.Attachment.ToLower().Equals(buttonText))
            {
                // Uploading needs a network, so without internet the user sees an error and no
                // permission check starts.
                if (!_netWorkStatus.GetInternetReachability())
                {
                    View?.OnErrorWithHeader(LocalizedStrings.NoNetwork, LocalizedStrings.ANetworkConnectionIsRequiredToUploadAttachments);
                    return;
                }

                View?.CheckPermissions();
            }
        }

        private void OnViewHorizontallyScrolled(int index)
        {
        }
    }
}
