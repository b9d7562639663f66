/*
 * Drives the add/edit comment screen: it wires view events to handlers when the view appears,
 * releases them when it completes, and saves the comment through the comment service when OK is
 * tapped. The comment body is kept as an ordered list of message parts (text, URL-like text and
 * employee mentions), paired with _previousDisplayText, the plain text those parts render to,
 * which is the baseline each edit from the view is diffed against. Typing "@" or the mention
 * button records an insertion point and opens the mentions list; choosing an employee inserts a
 * mention part there, while cancelling puts the "@" back as plain text. Attachments picked by the
 * user are created through the attachment service and collected in _resultAttachment, and those
 * removed in the attachments screen are remembered so leaving an edit can ask for their deletion
 * to be undone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Attachments.AttachmentExceptions;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Employees;

namespace VelraNia.Mobile.UI.Comments
{
    public class AddEditCommentViewDriver : ViewDriver<IAddEditCommentView>
    {
        private readonly ICommentService _commentService;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly IReportingService _reportingService;
        private readonly INetworkStatus _networkStatus;
        /// <summary>
        /// Invoked only when OK is tapped, so the user is read at save time; a user that is not an
        /// AuthenticatedUser makes the save do nothing.
        /// </summary>
        private readonly Func<User> _getUser;
        private readonly IEmployeeService _employeeService;
        /// <summary>
        /// A null CommentId means a new comment is being created; a value means an existing comment
        /// is loaded in SetDefaults and updated on save.
        /// </summary>
        private readonly AddEditCommentParams _addEditCommentParams;

        /// <summary>
        /// Subscription handles for the view's event streams; null means not subscribed.
        /// OnViewAppearedAsync subscribes only those still null, and OnViewCompleted disposes and
        /// nulls them all, so appearing again never adds a second handler.
        /// </summary>
        private IDisposable _onCameraTapped;
        private IDisposable _onCancelTapped;
        private IDisposable _onGalleryTapped;
        private IDisposable _onAddFilesTapped;
        private IDisposable _onMentionButtonTapped;
        private IDisposable _onAttachmentsTapped;
        private IDisposable _onUserSelectedAttachmentReceived;
        private IDisposable _onOkButtonTapped;
        private IDisposable _onMentionUserFromUserListSelected;
        private IDisposable _onCommentTextChanged;
        private IDisposable _attachmentPermissionStatusResult;
        private IDisposable _employeePickerCancelled;

        /// <summary>
        /// Only the view's AttachmentPermissionStatusResult sets this; until it reports true, the
        /// camera, gallery and file actions ask for permissions instead.
        /// </summary>
        private bool _permissionGranted;
        /// <summary>
        /// Number shown in the attachments label by SetAttachmentText; updated alongside
        /// _resultAttachment when attachments are loaded, added or removed.
        /// </summary>
        private int _attachmentCount;
        /// <summary>
        /// Text-element index in _previousDisplayText where the next mention goes, or -1 when no
        /// mention is pending. Set by the mention button or by typing "@", and reset to -1 once a
        /// mention is inserted or the picker is cancelled.
        /// </summary>
        private int _insertMentionLocation = -1;
        /// <summary>
        /// Plain text rendered from _commentMessageParts as last seen; OnCommentTextChangedAsync
        /// compares each new text from the view against it to find what changed. It is left
        /// unchanged while a mention is pending, so a freshly typed "@" is not part of it.
        /// </summary>
        private string _previousDisplayText = string.Empty;
        /// <summary>
        /// Ordered parts of the comment body; their display texts, concatenated, give the text
        /// shown in the editor.
        /// </summary>
        private List<CommentMessagePart> _commentMessageParts = new List<CommentMessagePart>();
        /// <summary>
        /// Attachments saved with the comment: the undeleted ones of an existing comment plus any
        /// added here. Removing one in the attachments screen replaces this field with a new
        /// filtered list.
        /// </summary>
        private List<Attachment> _resultAttachment = new List<Attachment>();

        /// <summary>
        /// Attachments removed in the attachments screen; PopTheView passes their ids to
        /// UndoDeleteAttachmentsFromComment when an existing comment is left without saving.
        /// </summary>
        private readonly List<Attachment> _deletedAttachments = new List<Attachment>();

        public AddEditCommentViewDriver(
            AddEditCommentParams addEditCommentParams,
            IAddEditCommentView view,
            ICommentService commentService,
            IAttachmentServiceV2 attachmentServiceV2,
            Func<User> getUser,
            IEmployeeService employeeService,
            INetworkStatus networkStatus,
            IReportingService reportingService)
        {
            _addEditCommentParams = addEditCommentParams;
            _getUser = getUser;
            _commentService = commentService;
            _attachmentService = attachmentServiceV2;
            _employeeService = employeeService;
            _reportingService = reportingService;
            _networkStatus = networkStatus;

            SetView(view);
        }
        /// <summary>
        /// Runs each time the view appears. Each subscription is created only when its handle is
        /// null, so reappearing before OnViewCompleted keeps one handler per event, and SetDefaults
        /// runs on every appearance to push the current state back to the view.
        /// </summary>
        protected override async Task OnViewAppearedAsync(IAddEditCommentView view)
        {
            if(_employeePickerCancelled == null)
            {
                _employeePickerCancelled = view.EmployeePickerCanceled.Subscribe(OnEmployeePickerCancelled);
            }

            if (_onCameraTapped == null)
            {
                _onCameraTapped = view.OnCameraTapped.Subscribe(async obj => await OnCameraTapped(obj));
            }

            if (_onCancelTapped == null)
            {
                _onCancelTapped = view.OnCancelTapped.Subscribe(OnCancelTapped);
            }

            if (_onGalleryTapped == null)
            {
                _onGalleryTapped = view.OnGalleryTapped.Subscribe(async obj => await OnGalleryTapped(obj));
            }

            if (_onAddFilesTapped == null)
            {
                _onAddFilesTapped = view.OnAddFilesTapped.Subscribe(OnAddFilesTapped);
            }

            if (_onMentionButtonTapped == null)
            {
                _onMentionButtonTapped = view.OnMentionButtonTapped.Subscribe(OnMentionButtonTapped);
            }

            if (_onAttachmentsTapped == null)
            {
                _onAttachmentsTapped = view.OnAttachmentsTapped.Subscribe(OnAttachmentsTapped);
            }

            if (_onUserSelectedAttachmentReceived == null)
            {
                _onUserSelectedAttachmentReceived = view.OnUserSelectedAttachmentReceived.Subscribe(async attachment => await OnUserSelectedAttachmentReceived(attachment));
            }

            if (_onOkButtonTapped == null)
            {
                _onOkButtonTapped = view.OnOkButtonTapped.Subscribe(async _ => await OnOkButtonTapped());
            }

            if (_onMentionUserFromUserListSelected == null)
            {
                _onMentionUserFromUserListSelected = view.OnMentionUserFromUserListSelected.Subscribe(async empId => await OnMentionUserFromUserListSelected(empId));
            }

            if (_onCommentTextChanged == null)
            {
                // Handled synchronously; each change is diffed against the baseline left by the
                // previous one.
                _onCommentTextChanged = view.OnCommentTextChanged.Subscribe(newText => OnCommentTextChangedAsync(newText));
            }

            if (_attachmentPermissionStatusResult == null)
            {
                // Subscribing before CheckPermissions lets the handler receive the result of that
                // check; the check runs again only after OnViewCompleted has cleared this handle.
                _attachmentPermissionStatusResult = view.AttachmentPermissionStatusResult.Subscribe(permission =>
                {
                    _permissionGranted = permission;
                });

                view?.CheckPermissions();
            }

            // An upload still running when the view appears gets its loading dialog shown again.
            if (_attachmentService.UploadInProgress)
            {
                View?.ShowLoadingDialog(LocalizedStrings.LoadingAttachments);
            }

            await SetDefaults();

            await base.OnViewAppearedAsync(view);
        }

        private void OnEmployeePickerCancelled(object sender)
        {
            var str = new StringInfo(_previousDisplayText);
            var location = _insertMentionLocation;
            var newText = string.Empty;

            if (location > str.LengthInTextElements)
            {
                location = str.LengthInTextElements;
            }

            if (location > 0)
            {
                newText += str.SubstringByTextElements(0, location);
            }
            else
            {
                location = 0;
            }

            newText += '@';
            if (location < str.LengthInTextElements)
            {
                newText += str.SubstringByTextElements(location);
            }

            // Cleared before the replay so the change handler sees no pending mention and adopts
            // the new text as its baseline.
            _insertMentionLocation = -1;
            OnCommentTextChangedAsync(newText, true);
        }

        /// <summary>
        /// Loads the stored comment only when editing, and fills parts and attachments from it only
        /// while the local lists are still empty, so changes made before the view reappeared are
        /// kept. Attachments with DateDeleted set are left out.
        /// </summary>
        private async Task SetDefaults()
        {
            if (_addEditCommentParams.CommentId != null)
            {
                var commentData = await _commentService.GetComment(_addEditCommentParams.CommentId.Value);

                if (_commentMessageParts.Count == 0)
                {
                    _commentMessageParts = commentData.MessageParts?.ToList();
                }

                if (!commentData.Attachments.IsNullOrEmpty() &&
                    _resultAttachment.IsNullOrEmpty())
                {
                    _resultAttachment =
                        commentData
                            .Attachments
                            .Where(a => !a.DateDeleted.HasValue)
                            .Select(a => a.Attachment)
                            .ToList();
                    _attachmentCount = _resultAttachment.Count();
                }

                // SetAttachmentText writes nothing when the count is zero.
                SetAttachmentText();
            }
            else if (!_resultAttachment.IsNullOrEmpty())
            {
                _attachmentCount = _resultAttachment.Count();
                SetAttachmentText();
            }

            // Rebuilds the baseline from the parts so the next text change is diffed against
            // exactly what the view is given.
            _previousDisplayText = _commentService.GetCommentPlainText(_commentMessageParts);

            View?.SetCommentEntity(new CommentEntityParams(_addEditCommentParams.CommentAssociationType, _addEditCommentParams.AssociationId, _addEditCommentParams.AssociationGuid));
            // The cursor goes to the end of the text, measured in UTF-16 chars.
            View?.SetCommentMessageParts(_commentMessageParts, _previousDisplayText.Length);

            // The OK bar is hidden only when there is neither text nor any attachment.
            if (_commentMessageParts.Count == 0 && !_resultAttachment.Any())
            {
                View?.HideCommentsOkButtonBar();
            }
            else
            {
                View?.ShowCommentOkButtonBar();
            }
        }

        /// <summary>
        /// Disposes each subscription and clears its handle, which is what lets the next
        /// OnViewAppearedAsync subscribe again.
        /// </summary>
        protected override void OnViewCompleted()
        {
            _onCameraTapped?.Dispose();
            _onCameraTapped = null;
            _onCancelTapped?.Dispose();
            _onCancelTapped = null;
            _onGalleryTapped?.Dispose();
            _onGalleryTapped = null;
            _onAddFilesTapped?.Dispose();
            _onAddFilesTapped = null;
            _onMentionButtonTapped?.Dispose();
            _onMentionButtonTapped = null;
            _onAttachmentsTapped?.Dispose();
            _onAttachmentsTapped = null;
            _onUserSelectedAttachmentReceived?.Dispose();
            _onUserSelectedAttachmentReceived = null;
            _onOkButtonTapped?.Dispose();
            _onOkButtonTapped = null;
            _onMentionUserFromUserListSelected?.Dispose();
            _onMentionUserFromUserListSelected = null;
            _onCommentTextChanged?.Dispose();
            _onCommentTextChanged = null;
            _attachmentPermissionStatusResult?.Dispose();
            _attachmentPermissionStatusResult = null;
            _employeePickerCancelled?.Dispose();
            _employeePickerCancelled = null;
        }
        /// <summary>
        /// Network reachability is checked before permissions, so an offline tap shows the network
        /// error even without permission; the gallery and file actions use the same order.
        /// </summary>
        private async Task OnCameraTapped(object sender)
        {
            if (!_networkStatus.GetInternetReachability())
            {
                View.OnError(LocalizedStrings.ANetworkConnectionIsRequiredToUploadAttachments);
                return;
            }

            if (_permissionGranted)
            {
                await View.TakePicture();
            }
            else
            {
                View.AskPermissionsRequired();
            }
        }

        /// <summary>
        /// Only message parts decide whether to confirm: with no parts the view closes at once,
        /// even if attachments were added; otherwise a discard dialog is shown and its choice goes
        /// to DialogResult.
        /// </summary>
        private async void OnCancelTapped(object sender)
        {
            if (_commentMessageParts.IsNullOrEmpty())
            {
                await PopTheView();

                return;
            }

            View.ShowDiscardDialog(
                LocalizedStrings.DiscardChanges,
                LocalizedStrings.AreYourSureYouWantToDiscardYourChanges,
                LocalizedStrings.Discard,
                LocalizedStrings.KeepEditing,
                async (keepEditing) => await DialogResult(keepEditing));
        }

        /// <summary>
        /// keepEditing true leaves the screen open; false closes it through PopTheView.
        /// </summary>
        private async Task DialogResult(bool keepEditing)
        {
            if (!keepEditing)
            {
                await PopTheView();
            }
        }

        /// <summary>
        /// When an existing comment had attachments removed in the attachments screen, their ids go
        /// to UndoDeleteAttachmentsFromComment before the view closes. A new comment skips this,
        /// having no id.
        /// </summary>
        private async Task PopTheView()
        {
            if (!_deletedAttachments.IsNullOrEmpty() && _addEditCommentParams.CommentId.HasValue)
            {
                // Task.Run moves the service call off the calling thread; it is awaited, so the
                // view closes only after the call returns.
                await Task.Run(async () =>
                {
                    await _commentService.UndoDeleteAttachmentsFromComment(
                        _addEditCommentParams.CommentId.Value,
                        _deletedAttachments.Select(a => a.AttachmentId));
                });
            }

            View?.PopView();
        }

        private async Task OnGalleryTapped(object sender)
        {
            if (!_networkStatus.GetInternetReachability())
            {
                View.OnError(LocalizedStrings.ANetworkConnectionIsRequiredToUploadAttachments);
                return;
            }

            if (_permissionGranted)
            {
                await View.OpenGallery();
            }
            else
            {
                View.AskPermissionsRequired();
            }
        }

        private void OnAddFilesTapped(object sender)
        {
            if (!_networkStatus.GetInternetReachability())
            {
                View.OnError(LocalizedStrings.ANetworkConnectionIsRequiredToUploadAttachments);
                return;
            }

            if (_permissionGranted)
            {
                View.AddFiles();
            }
            else
            {
                View.AskPermissionsRequired();
            }
        }

        /// <summary>
        /// The view may send a Tuple&lt;int, int&gt; whose first item is the cursor position; the
        /// second item is ignored. With any other sender the earlier location, possibly -1, is
        /// kept.
        /// </summary>
        private void OnMentionButtonTapped(object sender)
        {
            if (sender is Tuple<int, int> locationAndAttachments)
            {
                var (location, _) = locationAndAttachments;
                _insertMentionLocation = location;
            }

            View.ShowMentionsList();
        }

        /// <summary>
        /// Hands the view the current attachment list with a removal callback. The callback records
        /// the removed attachment in _deletedAttachments, then replaces _resultAttachment with a
        /// new list without that id and updates the count, so the list already given to the view is
        /// not changed by it. The label is not refreshed here; SetDefaults calls SetAttachmentText
        /// when the view appears again.
        /// </summary>
        private void OnAttachmentsTapped(object sender)
        {
            var commentEntityParams = new CommentEntityParams(
                _addEditCommentParams.CommentAssociationType,
                _addEditCommentParams.AssociationId,
                _addEditCommentParams.AssociationGuid,
                null,
                null,
                _resultAttachment,
                (id) =>
                {
                    //Add the deleted attachment to the list of deleted attachments
                    _deletedAttachments.Add(_resultAttachment.Where(a => a.AttachmentId == id).FirstOrDefault());
                    _resultAttachment = _resultAttachment.Where(a => a.AttachmentId != id).ToList();
                    _attachmentCount = _resultAttachment.Count();
                });

            View.ShowAttachments(commentEntityParams);
        }
        
        /// <summary>
        /// Creates attachments for the picked files while a loading dialog is shown. An empty
        /// result shows a generic error and returns early, so it hides the dialog itself; otherwise
        /// the new attachments are appended, the count and label updated and the OK bar shown. A
        /// FileSizeExceededException shows its own message, any other exception a generic one and
        /// is reported; either way the dialog is hidden afterwards.
        /// </summary>
        private async Task OnUserSelectedAttachmentReceived(IEnumerable<FileResolution.FileSelectionResult> fileSelectionResults)
        {
            View?.ShowLoadingDialog(LocalizedStrings.LoadingAttachments);

            try
            {
                var addedAttachments = await _attachmentService.CreateAttachments(fileSelectionResults);

                if (addedAttachments.IsNullOrEmpty())
                {
                    View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                    View?.HideLoadingDialog();
                    return;
                }

                _resultAttachment.AddRange(addedAttachments);
                _attachmentCount += addedAttachments.Count();
                SetAttachmentText();
                View?.ShowCommentOkButtonBar();
            }
            catch (FileSizeExceededException ex)
            {
                View?.OnError(ex.Message);
            }
            catch (Exception ex)
            {
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                _reportingService.HandledException(ex);
            }

            View?.HideLoadingDialog();
        }

        /// <summary>
        /// The whole save runs inside Task.Run and is awaited, so an exception thrown there reaches
        /// the catch below, which hides the dialog, shows a generic error and reports it. A user
        /// that is not an AuthenticatedUser ends the save silently, with no dialog and no pop. The
        /// stored message comes from MessagePartsToString, not from the plain display text.
        /// </summary>
        private async Task OnOkButtonTapped()
        {
            try
            {
            await Task.Run(async () =>
            {
                if (!(_getUser.Invoke() is AuthenticatedUser user))
                {
                    return;
                }

                View?.ShowLoadingDialog(LocalizedStrings.SavingDotDotDot);

                var commentText = _commentService.MessagePartsToString(_commentMessageParts);
                var isCreate = _addEditCommentParams?.CommentId == null;

                // Create: a new Comment owned by the current employee and tied to the association
                // from the params is added together with every collected attachment.
                if (isCreate)
                {
                    if (_addEditCommentParams != null)
                    {
                        var comment = new Comment
                        {
                            EmployeeId = user.EmployeeId,
                            EmployeeColor = user.Employee.Color,
                            EmployeeName = user.Employee.FullName,
                            IsOwner = true,
                            Message = commentText,
                            AssociationType = _addEditCommentParams.CommentAssociationType,
                            AssociationId = _addEditCommentParams.AssociationId,
                            AssociationGuid = _addEditCommentParams.AssociationGuid
                        };

                        await _commentService.AddComment(comment, _resultAttachment);
                    }
                }
                else
                {
                    // Edit: the stored comment is fetched again, its message replaced, the whole
                    // attachment list passed to AddAttachmentsToComment, and then the comment
                    // updated.
                    var comment = await _commentService.GetComment(_addEditCommentParams.CommentId.Value);
                    comment.Message = commentText;

                    await _commentService.AddAttachmentsToComment(comment, _resultAttachment);
                    await _commentService.UpdateComment(comment);
                }

                // One analytics event per save, typed Add or Edit; the view closes only after the
                // save calls have returned without throwing.
                _reportingService.Event("Comment Changed", new Dictionary<string, string> { { "Type", isCreate ? "Add" : "Edit" } });
                View?.HideLoadingDialog();
                View?.PopView();
            });
            }
            catch (Exception ex)
            {
                View?.HideLoadingDialog();
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Looks up the chosen employee and inserts a mention part, displayed with the employee's
        /// full name, at _insertMentionLocation. Part positions are found by comparing each part's
        /// Length with that text-element location, while the cursor position is summed from
        /// DisplayText lengths in UTF-16 chars. Afterwards the baseline is rebuilt from the parts,
        /// the pending location cleared and the view given the new parts and cursor.
        /// </summary>
        private async Task OnMentionUserFromUserListSelected(int employeeId)
        {
            var newTextLocation = await Task.Run(async () =>
            {
                var employee = await _employeeService.GetEmployeeAsync(employeeId);
                var fullName = employee.FullName;
                var mention = new CommentMessageMention(string.Empty, fullName, CommentMentionType.Employee, employee.EmployeeId);
                var mentionPart = new CommentMessagePart(string.Empty, CommentMessagePartType.Mention, mention);
                var str = new StringInfo(_previousDisplayText);
                var mentionLocation = _insertMentionLocation;
                var newTextLocation = 0;

                // At the end of the text the mention is appended and the cursor goes after it.
                if (mentionLocation == str.LengthInTextElements) //At the end of the text
                {
                    _commentMessageParts.Add(mentionPart);
                    newTextLocation = _previousDisplayText.Length + mentionPart.DisplayText.Length;
                }
                else
                {
                    var replaceStartPosition = 0;        //Chars replaced
                    var mentionPosition = 0;             //Chars until mention
                    var mentionPartsListPosition = 0;    //List position where mention was inserted

                    // Walks the parts and stops at the first one whose span reaches past the
                    // location; mentionPartsListPosition is its index, mentionPosition its start
                    // in text elements and replaceStartPosition its start in chars.
                    foreach (var msgPart in _commentMessageParts)
                    {
                        var partLength = msgPart.Length;
                        if (mentionPosition + partLength > mentionLocation)
                        {
                            //Already found position to insert
                            break;
                        }

                        mentionPartsListPosition++;
                        mentionPosition += partLength;
                        replaceStartPosition += msgPart.DisplayText.Length;
                    }

                    newTextLocation = replaceStartPosition + mentionPart.DisplayText.Length;

                    // Location on a part boundary: the mention goes before that part, leaving both
                    // neighbours intact.
                    if (mentionLocation == mentionPosition)
                    {
                        _commentMessageParts.Insert(mentionPartsListPosition, mentionPart);
                    }
                    else//Location is in the middle of the message part
                    {
                        // A location inside a mention cannot split it, so the new mention goes
                        // after it and the cursor moves past both.
                        var partInserted = _commentMessageParts.ElementAtOrDefault(mentionPartsListPosition);
                        if (partInserted != null && partInserted.Type == CommentMessagePartType.Mention)
                        {
                            _commentMessageParts.Insert(mentionPartsListPosition + 1, mentionPart);
                            newTextLocation += _commentMessageParts[mentionPartsListPosition].DisplayText.Length;
                        }
                        else if (partInserted != null)
                        {
                            //Could be simple text or url, set the new text and add the mention
                            var insertIndex = mentionLocation - mentionPosition;
                            // A text or URL part is split at insertIndex: the part keeps its head
                            // and the tail becomes a new text part at the next index, then the
                            // mention is inserted at that same index so it lands between them.
                            // Example: "Hello world" with location 6 becomes "Hello ", the
                            // mention, then "world", with the cursor after the mention.
                            var partInsertedLocationSplit = new StringInfo(partInserted.Text);
                            if (insertIndex > 0)
                            {
                                partInserted.Text = partInsertedLocationSplit.SubstringByTextElements(0, insertIndex);
                                if (partInsertedLocationSplit.LengthInTextElements > insertIndex)
                                {
                                    var textPart = new CommentMessagePart(partInsertedLocationSplit.SubstringByTextElements(insertIndex), CommentMessagePartType.Text);
                                    _commentMessageParts.Insert(mentionPartsListPosition + 1, textPart);
                                }
                            }

                            _commentMessageParts.Insert(mentionPartsListPosition + 1, mentionPart);

                            // The cursor ends after the head plus the mention.
                            newTextLocation += partInserted.DisplayText.Length;
                        }
                    }
                }

                _previousDisplayText = _commentService.GetCommentPlainText(_commentMessageParts);
                _insertMentionLocation = -1;

                return newTextLocation;
            });

            // Runs after Task.Run completes, applying the new parts and cursor to the view.
            View?.HideMentionsList();
            View?.SetCommentMessageParts(_commentMessageParts, newTextLocation);
        }

        /// <summary>
        /// Keeps _commentMessageParts in step with text edited in the view. It finds the first and
        /// last parts whose display text changed, narrows that to the exact changed text elements,
        /// and then either records a typed "@" as a pending mention or rewrites, merges or removes
        /// the affected parts. ignoreMention is set only by the picker-cancel replay so the
        /// restored "@" is stored as text.
        /// </summary>
        private void OnCommentTextChangedAsync(string newText, bool ignoreMention = false)
        {
            // Whitespace-only text hides the OK bar only when there are no attachments; the length
            // shown is in UTF-16 chars.
            if (string.IsNullOrWhiteSpace(newText))
            {
                if (_resultAttachment.Count == 0)
                {
                    View.HideCommentsOkButtonBar();
                }

                View.SetCommentsLengthAndLimit(0);
            }
            else
            {
                View.ShowCommentOkButtonBar();
                View.SetCommentsLengthAndLimit(newText.Length);
            }

            // Only a fully empty text resets the parts and the baseline; whitespace-only text
            // still goes through the diff.
            if (string.Empty.Equals(newText))
            {
                _commentMessageParts.Clear();
                _previousDisplayText = string.Empty;
                return;
            }

            //Don't modify any parts if the nothing has change (needed for mentions)
            if (_previousDisplayText == newText)
            {
                return;
            }

            int? newTextLocation = null;
            var replacedWithMention = false;

            var previousInformation = new StringInfo(_previousDisplayText);
            var newTextInfo = new StringInfo(newText);

            // One entry per part, holding its display text and its length in text elements, so
            // indexes here match _commentMessageParts.
            var displayTextPartList = _commentMessageParts.Select(a => new CommentPartItem(a.DisplayText, a.Length)).ToList();

            // The forward scan never moves past the last part, so at least one part is left as the
            // changed candidate.
            var maxPositionForChangeForward = displayTextPartList.Count - 1;
            var positionForChangeForward = 0;

            var changePositionListForward = 0;
            var changePositionStart = 0;

            //Look for the change position forward
            foreach (var part in displayTextPartList)
            {
                // Counts the leading parts whose display text reappears unchanged at the same
                // offset of the new text. Afterwards changePositionListForward is the first
                // changed part, changePositionStart its start in text elements and
                // positionForChangeForward its start in UTF-16 chars.
                var textPartLength = Math.Min(part.Length, newTextInfo.LengthInTextElements - changePositionStart);
                if (textPartLength <= 0 ||
                    changePositionListForward == maxPositionForChangeForward ||
                    !part.Text.Equals(newTextInfo.SubstringByTextElements(changePositionStart, textPartLength)))
                {
                    break;
                }

                changePositionListForward++;
                changePositionStart += part.Length;
                positionForChangeForward += part.Text.Length;
            }

            // Matches whole parts from the end inward without reaching index 0 or crossing the
            // forward index; positionForChangeBackwards ends as the last changed part and
            // positionForChangeBackwardString as the length of the unchanged suffix in text
            // elements.
            var positionForChangeBackwards = maxPositionForChangeForward;
            var positionForChangeBackwardString = 0;

            displayTextPartList.Reverse();

            //Look for the change position backward
            foreach (var part in displayTextPartList)
            {
                var textPartLength = Math.Min(part.Length, newTextInfo.LengthInTextElements - positionForChangeBackwardString);
                if (textPartLength <= 0 ||
                    positionForChangeBackwards == 0 ||
                    positionForChangeBackwards <= changePositionListForward ||
                    !part.Text.Equals(newTextInfo.SubstringByTextElements(newTextInfo.LengthInTextElements - positionForChangeBackwardString - textPartLength, textPartLength)))
                {
                    break;
                }

                positionForChangeBackwards--;
                positionForChangeBackwardString += part.Length;
            }

            // Refines the change to single text elements. newTextEndChange moves forward from the
            // changed part's start while old and new text match; the two end indexes move back
            // from just before the suffix while they match, so the inserted span in the new text
            // ends at prevTextEndChangeForward, inclusive.
            var newTextEndChange = changePositionStart;
            var prevTextEndChangeForward = newTextInfo.LengthInTextElements - 1 - positionForChangeBackwardString;
            var prevTextEndChangeBackwards = previousInformation.LengthInTextElements - 1 - positionForChangeBackwardString;
            var newTextPositionForChangeForward = positionForChangeForward;

            while (newTextEndChange < prevTextEndChangeForward
                && newTextEndChange < newTextInfo.LengthInTextElements
                && newTextEndChange < previousInformation.LengthInTextElements
                && previousInformation.SubstringByTextElements(newTextEndChange, 1) == newTextInfo.SubstringByTextElements(newTextEndChange, 1))
            {
                newTextPositionForChangeForward += previousInformation.SubstringByTextElements(newTextEndChange, 1).Length;
                newTextEndChange++;
            }

            while (prevTextEndChangeForward > newTextEndChange
                && prevTextEndChangeBackwards >= 0
                && prevTextEndChangeForward >= 0
                && previousInformation.SubstringByTextElements(prevTextEndChangeBackwards, 1) == newTextInfo.SubstringByTextElements(prevTextEndChangeForward, 1))
            {
                prevTextEndChangeBackwards--;
                prevTextEndChangeForward--;
            }

            // partText holds the inserted elements, and only when the text grew. Example: baseline
            // "ab" in one text part, new text "ab@": neither scan moves, newTextEndChange walks to
            // 2, prevTextEndChangeForward is 3 - 1 - 0 = 2, so partLength is 1 and partText is
            // "@", which makes 2 the pending mention location.
            var newTextLonger = previousInformation.LengthInTextElements < newTextInfo.LengthInTextElements;
            var partLength = prevTextEndChangeForward - newTextEndChange + 1;
            var partText = newTextLonger && partLength > 0 ? newTextInfo.SubstringByTextElements(newTextEndChange, partLength) : string.Empty;

            //Check if the new text is a mention
            if ("@".Equals(partText) && !ignoreMention)
            {
                // Part updates are skipped here, so the parts and the baseline still lack this
                // "@"; it returns as text only if the picker is cancelled.
                _insertMentionLocation = newTextEndChange;
            }
            else
            {
                //Remove the changes part list
                for (var removePos = changePositionListForward + 1; removePos <= positionForChangeBackwards; removePos++)
                {
                    // Every changed part after the first is removed; the first changed part alone
                    // will hold the new text between the unchanged prefix and suffix.
                    _commentMessageParts.RemoveAt(changePositionListForward + 1);
                }

                var existingPart = _commentMessageParts.ElementAtOrDefault(changePositionListForward);
                // When text grew next to a mention, the edit moves to a neighbouring part instead
                // of the mention: typed just before it, the previous part becomes the one to edit
                // and the mention joins the unchanged suffix; typed just after it, the next part
                // becomes the one to edit and its length leaves the suffix. At index 0 the
                // previous part is null, so the index is clamped to 0 and a new text part is
                // inserted there below.
                if (existingPart != null && existingPart.Type == CommentMessagePartType.Mention && newTextLonger)
                {
                    //Check if the mention has inserted text before or after
                    if (newTextEndChange == changePositionStart) //Before
                    {
                        /*
                            OLD TEXT: ab <MENTION>
                            NEW TEXT: ab c<MENTION>
                        */
                        positionForChangeBackwardString += existingPart.Length;
                        changePositionListForward--;
                        existingPart = _commentMessageParts.ElementAtOrDefault(changePositionListForward);
                        changePositionStart = changePositionStart - (existingPart == null ? 0 : existingPart.Length);

                        if (changePositionListForward < 0)
                        {
                            changePositionListForward = 0;
                        }
                    }
                    else if (newTextEndChange == changePositionStart + existingPart.Length) //After
                    {
                        /*
                            OLD TEXT: ab <MENTION>
                            NEW TEXT: ab <MENTION>z
                        */
                        changePositionStart += existingPart.Length;
                        changePositionListForward++;
                        existingPart = _commentMessageParts.ElementAtOrDefault(changePositionListForward);
                        positionForChangeBackwardString -= (existingPart == null ? 0 : existingPart.Length);
                    }
                }

                // newTextLeft is the new text between the unchanged prefix and suffix, which
                // becomes the content of the part being edited; if nothing is left, that part is
                // removed.
                var newTextLeftLength = newTextInfo.LengthInTextElements - changePositionStart - positionForChangeBackwardString;
                var newTextLeft = newTextLeftLength > 0 ? new StringInfo(newText).SubstringByTextElements(changePositionStart, newTextLeftLength) : string.Empty;

                if (newTextLeftLength <= 0)
                {
                    _commentMessageParts.RemoveAt(changePositionListForward);
                }
                else if (existingPart != null)
                {
                    /*  This happen when:
                        - Text was added or removed in normal text part.
                        - Text was added or removed in url part.
                        - Text was added or removed before or after a Mention or url
                    */
                    if (existingPart.Type == CommentMessagePartType.Mention)
                    {
                        // A change inside a mention's span breaks it: with text added, the mention
                        // turns into a text part holding only the typed text; with text removed,
                        // the mention is dropped. The plain text is regenerated from the parts and
                        // the view reset, with the cursor placed after the change.
                        if (newTextLonger)
                        {
                            existingPart.Type = CommentMessagePartType.Text;
                            existingPart.Text = partText;
                            newTextLocation = positionForChangeForward + partText.Length;
                        }
                        else
                        {
                            _commentMessageParts.RemoveAt(changePositionListForward);
                            newTextLocation = positionForChangeForward;
                        }

                        //Need to regenerate the new text after removing the mention to prevent emojis issue
                        newText = _commentService.GetCommentPlainText(_commentMessageParts);
                        replacedWithMention = true;
                    }
                    else
                    {
                        // Text and URL parts keep their type and take the new text.
                        existingPart.Text = newTextLeft;
                    }
                }
                else
                {
                    // No part at this index, such as text typed right after a final mention: the
                    // text is appended to a preceding non-mention part, or else inserted as a new
                    // text part and the view reset.
                    var appendedToPrevious = false;

                    if (changePositionListForward > 0)
                    {
                        var previousPart = _commentMessageParts.ElementAtOrDefault(changePositionListForward - 1);
                        if (previousPart != null && previousPart.Type != CommentMessagePartType.Mention)
                        {
                            previousPart.Text += newTextLeft;
                            appendedToPrevious = true;
                        }
                    }

                    if (!appendedToPrevious)
                    {
                        var textPart = new CommentMessagePart(newTextLeft, CommentMessagePartType.Text);
                        _commentMessageParts.Insert(changePositionListForward, textPart);
                        replacedWithMention = true;
                    }
                }
            }

            // While a mention is pending the baseline is kept and the mentions list shown;
            // otherwise the new text becomes the baseline, and the parts are pushed back to the
            // view only when they were restructured.
            if (_insertMentionLocation != -1)
            {
                View?.ShowMentionsList();
            }
            else
            {
                _previousDisplayText = newText;

                if (replacedWithMention)
                {
                    View?.SetCommentMessageParts(_commentMessageParts, newTextLocation);
                }
            }
        }

        /// <summary>
        /// Formats the label with the singular string for exactly one attachment and the plural
        /// string for more; with none it leaves the label as it is.
        /// </summary>
        private void SetAttachmentText()
        {
            if (_attachmentCount > 0 && _attachmentCount == 1)
            {
                View?.SetAttachmentsText(string.Format(LocalizedStrings.IntAttachment, _attachmentCount));
            }
            else if (_attachmentCount > 0)
            {
                View?.SetAttachmentsText(string.Format(LocalizedStrings.intAttachments, _attachmentCount));
            }
        }
    }
}
