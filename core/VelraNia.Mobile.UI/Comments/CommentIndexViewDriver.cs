/*
 * Drives the comment list for one associated entity. On appearance it routes the view's tap
 * observables to handlers and subscribes once to the comment service's added/updated event. When
 * the view is ready, it syncs comments if a stored flag is set, then loads the list. The handlers
 * open the add/edit screen, offer edit or delete by authorship or administrator role, delete
 * confirmed comments and reload, and show mention or attachment details. A CommentId in the
 * parameters marks a comment to scroll to. It is coordinated with the communication tab service's
 * CommentIdScroll, so the same target is applied only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using VelraNia.Locale;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using D = VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Comments
{
    public class CommentIndexViewDriver : ViewDriver<ICommentIndexView>
    {
        private IDisposable _onAddCommentTapped;
        private IDisposable _onCommentOptionTapped;
        private IDisposable _onCommentOptionValueTapped;
        private IDisposable _onAvatarTapped;
        private IDisposable _onMentionTapped;
        private IDisposable _onAttachmentTapped;
        private IDisposable _onDeleteConfirm;
        private IDisposable _commentAddedObs;

        /// <summary>
        /// Holds the association keys and the optional target CommentId. Its CommentId is cleared
        /// at runtime once the target has been handled.
        /// </summary>
        private readonly CommentEntityParams _commentEntityParameters;
        private readonly ICommentService _commentService;
        private readonly IEmployeeService _employeeService;
        private readonly IViewFactory _viewFactory;
        private readonly Func<D.Authentication.User> _getUser;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IDomainMapper<D.Attachment, AttachmentModel> _attachmentModelDomainMapper;
        private readonly ICommunicationTabService _communicationTabService;

        public CommentIndexViewDriver(ICommentIndexView view,
            CommentEntityParams paramz,
            ICommentService commentService,
            IEmployeeService employeeService,
            IViewFactory viewFactory,
            Func<D.Authentication.User> getUser,
            IKeyValueStore keyValueStore,
            ICommunicationTabService communicationTabService,
            IDomainMapper<D.Attachment, AttachmentModel> attMobileDomainMapper)

        {
            _commentEntityParameters = paramz;
            _communicationTabService = communicationTabService;
            _commentService = commentService;
            _viewFactory = viewFactory;
            _getUser = getUser;
            _employeeService = employeeService;
            _keyValueStore = keyValueStore;
            _attachmentModelDomainMapper = attMobileDomainMapper;

            SetView(view);
            // Runs at construction, before any load, so GetData and the first LoadData see
            // CommentId already adjusted.
            SetCommentId();
        }

        protected override void OnViewAppeared(ICommentIndexView view)
        {
            // Subscriptions are taken from the View property, while the event handler reloads into
            // the view passed to this method.
            var currentView = View;
            if (currentView != null)
            {
                // To prevent adding multiple handlers subscribing to the Observable
                _onAddCommentTapped?.Dispose();
                _onAddCommentTapped = currentView.OnAddCommentTapped.Subscribe(OnAddCommentTapped);
                _onCommentOptionTapped?.Dispose();
                _onCommentOptionTapped = currentView.OnCommentOptionTapped.Subscribe(async commentId => await OnCommentOptionTapped(commentId));
                _onCommentOptionValueTapped?.Dispose();
                _onCommentOptionValueTapped = currentView.OnCommentOptionValueTapped.Subscribe(OnCommentOptionValueTapped);
                _onAvatarTapped?.Dispose();
                _onAvatarTapped = currentView.OnAvatarTapped.Subscribe(OnAvatarTapped);
                _onMentionTapped?.Dispose();
                _onMentionTapped = currentView.OnMentionTapped.Subscribe(async mention => await OnMentionTapped(mention));
                _onAttachmentTapped?.Dispose();
                _onAttachmentTapped = currentView.OnAttachmentTapped.Subscribe(async attachmentId => await OnAttachmentTapped(attachmentId));
                _onDeleteConfirm?.Dispose();
                _onDeleteConfirm = currentView.OnDeleteConfirm.Subscribe(async _ => await OnDeleteConfirm(_));
                currentView.SetAddACommentText(LocalizedStrings.AddACommentDotDotDot);
                // Created only once until OnViewCompleted disposes it and sets it to null, so
                // repeated appearances do not stack reloads.
                if (_commentAddedObs == null)
                {
                    _commentAddedObs = _commentService.CommentAddedUpdatedEvent.Subscribe(async isUpdated =>
                    {
                        if (isUpdated)
                        {
                            currentView?.ShowLoading(LocalizedStrings.LoadingComments);
                            await LoadCommentData(view);
                            currentView?.HideLoading();
                        }
                    });
                }
            }
        }

        protected override async Task OnViewReadyAsync(ICommentIndexView view)
        {
            view.ShowLoading(LocalizedStrings.LoadingComments);
            // When the stored flag is true, the service sync runs before the first load. The flag
            // is only read here.
            if (_keyValueStore.GetBoolean("HasMutatedComment", false))
                await _commentService.SyncNewComments();
            await LoadCommentData(view);
            view?.HideLoading();
        }

        protected override void OnViewCompleted()
        {
            _onAddCommentTapped?.Dispose();
            _onAddCommentTapped = null;
            _onCommentOptionTapped?.Dispose();
            _onCommentOptionTapped = null;
            _onCommentOptionValueTapped?.Dispose();
            _onCommentOptionValueTapped = null;
            _onAvatarTapped?.Dispose();
            _onAvatarTapped = null;
            _onMentionTapped?.Dispose();
            _onMentionTapped = null;
            _onAttachmentTapped?.Dispose();
            _onAttachmentTapped = null;
            _onDeleteConfirm?.Dispose();
            _onDeleteConfirm = null;
            _commentAddedObs?.Dispose();
            _commentAddedObs = null;
        }

        private void OnAddCommentTapped(object anything)
        {
            // A null CommentId opens the add/edit screen in add mode; the edit option passes the
            // tapped id instead.
            var param = new AddEditCommentParams
            {
                CommentAssociationType = _commentEntityParameters.AssociationType,
                AssociationId = _commentEntityParameters.AssociationId,
                AssociationGuid = _commentEntityParameters.AssociationGuid,
                CommentId = null
            };
            var view = _viewFactory.GetView<IAddEditCommentView>(param);
            View?.NavigateToView(view, "Comments", LocalizedStrings.Comment);
        }

        private void OnAvatarTapped(int employeeId)
        {
        }

        private async Task OnMentionTapped((int, int) mention)
        {
            // Only the second tuple element is used, as the employee id to look up.
            var employeeId = mention.Item2;
            var mentionedEmployee = await _employeeService.GetEmployeeAsync(employeeId);
            View?.ShowMentionDetails(new MentionDetailsParam { Employee = mentionedEmployee });
        }

        private async Task OnCommentOptionTapped(int commentId)
        {
            var currentUser = _getUser();
            var comment = await _commentService.GetComment(commentId);
            if (comment == null)
                return;
            // Authors get edit and delete, and non-author administrators get delete only. Everyone
            // else gets no options, and the view is not called.
            if (comment.EmployeeId == currentUser.EmployeeId)
            {
                View?.ShowCommentOption(commentId, new List<string> { "edit", "delete" });
            }
            else if ((await _employeeService.GetEmployeeAsync(currentUser.EmployeeId)).Role == D.CSRole.Administrator)
            {
                View?.ShowCommentOption(commentId, new List<string> { "delete" });
            }
        }

        private void OnCommentOptionValueTapped((int id, string option) option)
        {
            var (id, value) = option;
            View?.HideCommentOption(id);
            // A null option becomes an empty string that matches neither branch. Lowercasing lets
            // "Edit" or "DELETE" match.
            var command = (value == null) ? string.Empty : value.ToLower();

            if ("edit".Equals(command))
            {
                var param = new AddEditCommentParams
                {
                    CommentAssociationType = _commentEntityParameters.AssociationType,
                    AssociationId = _commentEntityParameters.AssociationId,
                    AssociationGuid = _commentEntityParameters.AssociationGuid,
                    CommentId = id
                };
                var view = _viewFactory.GetView<IAddEditCommentView>(param);
                View?.NavigateToView(view, "Comments", LocalizedStrings.Comment);
            }
            else if ("delete".Equals(command))
                View?.ShowDeleteDialog(id);
        }

        private async Task OnDeleteConfirm(int commentId)
        {
            View?.ShowLoading(LocalizedStrings.LoadingComments);
            var comment = await _commentService.GetComment(commentId);
            // If the comment is no longer found, nothing is deleted or reloaded, but the loading
            // indicator is still hidden.
            if (comment != null)
            {
                await _commentService.DeleteComment(comment);
                await LoadCommentData(View);
            }
            View?.HideLoading();
        }

        private async Task LoadCommentData(ICommentIndexView view)
        {
            var data = await GetData();
            var user = _getUser();
            // For an unauthenticated user the comments are fetched but never handed to the view.
            if (user.IsAuthenticated)
            {
                var employeeId = user.EmployeeId;
                var employee = await _employeeService.GetEmployeeAsync(employeeId);
                // Tells the view whether this employee already follows the entity.
                var entityExists = await _commentService.CheckIfEntityFollowerExists(_commentEntityParameters.AssociationType, _commentEntityParameters.AssociationId, _commentEntityParameters.AssociationGuid, employeeId);
                view?.LoadData(data, employee, _commentEntityParameters.CommentId, entityExists);

                //Resetting this to avoid reupdating Comment ID
                if (_commentEntityParameters.CommentId != null && _commentEntityParameters.CommentId == _communicationTabService.CommentIdScroll)
                {
                    // Once the target comment has been shown, later reloads from events or
                    // deletions keep the current position. GetData also stops keeping a deleted
                    // target.
                    _commentEntityParameters.CommentId = null;
                }

            }
        }

        private async Task OnAttachmentTapped(Guid attachmentId)
        {
            // Lookups run on the thread pool. The tuple is deconstructed by position, so its
            // element name attModel does not matter.
            var (paramz, isdelete) = await Task.Run(async () =>
            {
                var isdelete = false;
                VelraNia.Mobile.UI.TimeTracking.Attachments.Models.AttachmentDetailsParams paramz = null;
                var user = _getUser();
                if (user is AuthenticatedUser authenticatedUser)
                {
                    // All attachments of the association are re-fetched, and the tapped one is
                    // picked by id. No cached list is used.
                    var allAttachments = await _commentService.GetAttachmentsForComment(_commentEntityParameters.AssociationType, _commentEntityParameters.AssociationId, _commentEntityParameters.AssociationGuid);
                    var selectedAttachment = allAttachments.FirstOrDefault(a => a.AttachmentId == attachmentId);

                    if (selectedAttachment != null)
                    {
                        var employee = await _employeeService.GetEmployeeAsync(authenticatedUser.EmployeeId);
                        var attModel = _attachmentModelDomainMapper.MapToModel(selectedAttachment);
                        // The null callback means a delete made from this screen is not reported
                        // back to this driver.
                        paramz = new AttachmentDetailsParams(attModel, AttachmentSourceType.CommentAttachment, null);

                        if (employee != null)
                        {
                            // Administrators skip the ownership query; others may delete only
                            // attachments they own.
                            isdelete = employee.Role == D.CSRole.Administrator;
                            if (!isdelete)
                            {
                                isdelete = await _commentService.IsEmployeeOwnerOfAttachment(employee.EmployeeId, attModel.AttachmentId).ConfigureAwait(false);
                            }
                        }
                    }
                }
                return (attModel: paramz, isdelete);
            });

            // paramz stays null for an unauthenticated user or an unknown attachment id, and then
            // nothing is shown.
            if (paramz != null)
            {
                View?.ShowAttachmentDetails(paramz, isdelete);
            }
        }



        private async Task<IEnumerable<D.Comment>> GetData()
        {
            var result = await _commentService.GetComments(_commentEntityParameters.AssociationType, _commentEntityParameters.AssociationId, _commentEntityParameters.AssociationGuid);
            // Null or empty results become an empty sequence, so callers never receive null.
            if (result.IsNullOrEmpty())
            {
                return Enumerable.Empty<D.Comment>();
            }
            else if (_commentEntityParameters.CommentId != null)
                return result.Where(a => !a.DateDeleted.HasValue || a.CommentId == _commentEntityParameters.CommentId.Value);
            else
                return result.Where(a => !a.DateDeleted.HasValue);
        }

        private void SetCommentId()
        {
            // For example, parameter 5 with CommentIdScroll null stores 5 and keeps the target. A
            // later driver with parameter 5 finds 5 stored and clears its own target. A null
            // parameter resets the stored value.
            if (_commentEntityParameters.CommentId != null && _commentEntityParameters.CommentId != _communicationTabService.CommentIdScroll)
            {
                _communicationTabService.CommentIdScroll = _commentEntityParameters.CommentId;
            }
            else if (_commentEntityParameters.CommentId != null && _commentEntityParameters.CommentId == _communicationTabService.CommentIdScroll)
            {
                _commentEntityParameters.CommentId = null;
            }
            else
            {
                _communicationTabService.CommentIdScroll = null;
            }
        }

    }
}
