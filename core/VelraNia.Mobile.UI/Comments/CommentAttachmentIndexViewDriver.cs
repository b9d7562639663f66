/*
 * Shows the attachments of one comment association, taken either from a list handed in by the
 * caller or fetched from the comment and job services. Each time the view appears, the driver
 * re-subscribes to attachment taps and fills the view with models ordered newest first. It also
 * subscribes once to the comment service's added/updated event and fetches the current employee. A
 * tapped attachment opens a details screen. That screen's delete callback records the removal and
 * reports the id through the optional callback, so the next appearance hides it from the supplied
 * list. OnViewCompleted releases both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using VelraNia.Locale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;

namespace VelraNia.Mobile.UI.Comments
{
    public class CommentAttachmentIndexViewDriver : ViewDriver<ICommentAttachmentIndexView>
    {
        private IDisposable _onAttachmentTapped;
        private IDisposable _commentUpdatedObs;
        private readonly CommentAssociationType _associationType;
        private readonly int? _associationId;
        private Guid? _associationGuid;
        /// <summary>
        /// Attachments supplied by the caller. When non-empty, the driver works in add/edit mode:
        /// it never fetches from services on appearance, and it ignores comment events.
        /// </summary>
        private readonly List<Attachment> _attachmentList;
        /// <summary>
        /// Attachments removed through the details screen during this driver's lifetime. They are
        /// needed because _attachmentList is never shrunk, so every re-mapping must filter them out
        /// again.
        /// </summary>
        private readonly List<AttachmentModel> _deletedAttachment = new List<AttachmentModel>();
        /// <summary>
        /// Models currently shown in the view. Tap handling looks attachments up here, so it must
        /// be filled before any tap arrives.
        /// </summary>
        private List<AttachmentModel> _loadedAttachments;
        private Employee _employee;
        private readonly Action<Guid> _attachmentDeleted;
        /// <summary>
        /// Set once the supplied-list path has run. It stays true afterwards and blocks reloads
        /// triggered by comment events.
        /// </summary>
        private bool _isFromAddEditView;
        private readonly IJobService _jobService;
        private readonly ICommentService _commentService;
        private readonly Func<User> _getUser;
        private readonly IEmployeeService _employeeService;
        private readonly IDomainMapper<Attachment, AttachmentModel> _attachmentDomainMapper;

        public CommentAttachmentIndexViewDriver(ICommentAttachmentIndexView view,
            CommentAssociationType associationType,
            int? associationId,
            Guid? associationGuid,
            ICommentService commentService,
            IJobService jobService,
            Func<User> getUser,
            IEmployeeService employeeService,
            IDomainMapper<Attachment, AttachmentModel> attMobileDomainMapper,
            IEnumerable<Attachment> attachmentList = null,
            Action<Guid> attachmentDeleted = null)
        {
            _associationType = associationType;
            _associationId = associationId;
            _associationGuid = associationGuid;
            _commentService = commentService;
            _jobService = jobService;
            _getUser = getUser;
            // Null and empty input both become an empty list, so later IsNullOrEmpty checks alone
            // decide between add/edit mode and fetch mode.
            _attachmentList = attachmentList.IsNullOrEmpty() ? new List<Attachment>() : attachmentList.ToList();
            _employeeService = employeeService;
            _attachmentDeleted = attachmentDeleted;
            _attachmentDomainMapper = attMobileDomainMapper;
            SetView(view);
        }

        protected override async Task OnViewAppearedAsync(ICommentAttachmentIndexView view)
        {
            // To prevent adding multiple handlers subscribing to the Observable
            _onAttachmentTapped?.Dispose();
            _onAttachmentTapped = view?.OnAttachmentTapped?.Subscribe(async id => await OnAttachmentTapped(id));
            var user = _getUser() as AuthenticatedUser;
            if (_attachmentList.IsNullOrEmpty())
            {
                await LoadAttachments(view);
            }
            else
            {
                // The supplied list is re-mapped on every appearance rather than cached. Items are
                // ordered by descending DateCreated before mapping.
                _loadedAttachments = _attachmentList.OrderByDescending(a => a.DateCreated).Select(a => _attachmentDomainMapper.MapToModel(a)).ToList();
                if (_deletedAttachment.Any())
                {
                    // Removed ids go into a set, so filtering costs one lookup per loaded model.
                    var list = _deletedAttachment.Select(a => a.AttachmentId).ToHashSet();
                    _loadedAttachments = _loadedAttachments.Where(a => !list.Contains(a.AttachmentId)).ToList();
                }
                view?.SetAttachments(_loadedAttachments);
                _isFromAddEditView = true;
                view?.CalledFromAddEdit(true);
            }
            // The employee is fetched only after the attachments are shown. A tap handled before
            // this completes finds _employee null, and delete stays disabled for that tap.
            _employee = await _employeeService.GetEmployeeAsync(user.EmployeeId);
            // The event subscription survives repeated appearances and is recreated only after
            // OnViewCompleted has disposed it and set it to null.
            if (_commentUpdatedObs == null)
            {
                _commentUpdatedObs = _commentService.CommentAddedUpdatedEvent.Subscribe(async isUpdated =>
                {
                    // Only fetch mode reloads on a comment update; add/edit mode keeps its
                    // supplied list.
                    if (!_isFromAddEditView && isUpdated)
                    {
                        await LoadAttachments(view);
                    }
                });
            }
            view?.SetSearchHint(LocalizedStrings.SearchAttachments);
        }

        private async Task LoadAttachments(ICommentAttachmentIndexView v)
        {
            // Fetching and mapping run on the thread pool. The result replaces _loadedAttachments
            // before the view is updated.
            _loadedAttachments = await Task.Run(async () =>
            {
                var data = new List<Attachment>();
                // Job attachments are included only when a job service was given. Their lookup
                // uses _associationId as the job key.
                if (_jobService != null)
                {
                    var comments = await _commentService.GetComments(_associationType, _associationId, _associationGuid);
                    // Collects the ids of comment attachments that carry a DateDeleted, so job
                    // attachments removed through a comment are left out of the list.
                    var deletedCommentsAttachments = comments.SelectMany(a => a.Attachments)
                        .Where(a => a.DateDeleted.HasValue)
                        .EmptyIfNull()
                        .Select(a => a.AttachmentId)
                        .ToHashSet();

                    var jobAttachments = _jobService.GetJobAttachments(_associationId.Value)
                        .Where(a => !deletedCommentsAttachments.Contains(a.AttachmentId));
                    data.AddRange(jobAttachments);
                }
                // Comment attachments whose id is already present from the job list are skipped,
                // so each id appears once and the job copy wins.
                var existingIdList = data.Select(a => a.AttachmentId).ToHashSet();
                var att = (await _commentService.GetAttachmentsForComment(_associationType, _associationId, _associationGuid)).Where(a => !existingIdList.Contains(a.AttachmentId));
                data.AddRange(att);
                return data.OrderByDescending(a => a.DateCreated).Select(a => _attachmentDomainMapper.MapToModel(a)).ToList();
            });
            v?.SetAttachments(_loadedAttachments);
            v?.CalledFromAddEdit(false);
        }

        protected override void OnViewCompleted()
        {
            _onAttachmentTapped?.Dispose();
            _onAttachmentTapped = null;
            _commentUpdatedObs?.Dispose();
            _commentUpdatedObs = null;
        }

        private async Task OnAttachmentTapped(Guid attachmentId)
        {
            var isdelete = false;
            var attachment = _loadedAttachments.FirstOrDefault(a => a.AttachmentId == attachmentId);
            var parameters = new AttachmentDetailsParams(attachment, AttachmentSourceType.CommentAttachment,
                            isDeletedSuccessfully =>
                            {
                                if (isDeletedSuccessfully)
                                {
                                    // A successful delete copies the matching model into
                                    // _deletedAttachment, then notifies the caller with the id.
                                    _deletedAttachment.AddRange(_loadedAttachments.Where(a => a.AttachmentId == attachmentId));
                                    _attachmentDeleted?.Invoke(attachmentId);
                                }
                            });
            if (_employee != null)
            {
                var isAttachmentOwner = await _commentService.IsEmployeeOwnerOfAttachment(_employee.EmployeeId, attachment.AttachmentId);
                // Delete is offered to administrators, to the attachment's owner, and in add/edit
                // mode whenever a supplied list exists.
                isdelete = _employee.Role == CSRole.Administrator || isAttachmentOwner || !_attachmentList.IsNullOrEmpty();
            }
            View?.ShowAttachmentDetails(parameters, isdelete);
        }
    }
}
