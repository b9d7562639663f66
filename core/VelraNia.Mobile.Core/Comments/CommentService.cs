/*
 * Stores comments, their attachment links and follower records locally and synchronizes them with
 * a comment web API. Local edits only set flags (IsNew, IsSynced, DateDeleted, IsDeleted) and
 * save. SyncSendComments later pushes flagged rows and clears the flags on what the server
 * confirms, while SyncNewComments and SyncEntityComments pull server changes back into storage.
 * Every web API call runs one at a time behind a single-permit semaphore. Message text carries
 * inline mention and bullet markup that GetMessageDetails splits into typed parts, and
 * MessagePartsToString writes parts back into that markup; subscribers to CommentAddedUpdatedEvent
 * are signalled after a comment is added, updated or deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.WebApi;
using Serilog;

namespace VelraNia.Mobile.Core.Comments
{
    /// <summary>
    /// Most public methods wrap their storage work in Task.Run, so callers can await them without
    /// blocking the calling thread on database access.
    /// </summary>
    public class CommentService : ICommentService
    {
        /// <summary>
        /// Matches a whole inline mention: an @ sign, a bracketed display name, then a
        /// parenthesized type letter and digit id, as in @[Ann](E:12).
        /// </summary>
        private const string ExpressionMentionString = "\\@\\[(.*?)\\]\\([E,C]:[\\d]+\\)";
        private const string ExpressionMentionNameString = "\\@\\[(.*?)\\]";
        /// <summary>
        /// Matches only the parenthesized type and id part of a mention, such as (E:12);
        /// GetCommentMessageMentionFromString strips the parentheses from this match.
        /// </summary>
        private const string ExpressionMentionTypeString = "\\([E,C]:[\\d]+\\)";
        /// <summary>
        /// A line that starts with one or more spaces, then digits or a #, any single character, a
        /// space and the item text. The leading spaces are required, so a line starting directly
        /// with 1. is plain text.
        /// </summary>
        private const string ExpressionOrderedString = "^( )+([\\d]+|#). (.*?)$";
        /// <summary>
        /// A line that starts with one or more spaces followed by a dash and a space; as with
        /// ordered bullets, an unindented dash line stays plain text.
        /// </summary>
        private const string ExpressionUnorderedString = "^( )+[-] (.*?)$";

        private readonly IDataAccess<Comment> _commentDa;
        private readonly IDataAccess<CommentAttachment> _commentAttachmentDa;
        private readonly IDataAccess<CommentFollower> _commentFollowerDa;
        private readonly IDataAccess<Attachment> _attachmentDa;
        private readonly IDomainMapper<Comment, CommentModel> _commentDomainMapper;
        private readonly IDomainMapper<CommentAttachment, CommentAttachmentModel> _commentAttachmentDomainMapper;
        private readonly IDomainMapper<CommentFollower, CommentFollowerModel> _commentFollowerDomainMapper;
        private readonly IEmployeeService _employeeService;
        private readonly IReportingService _reportingService;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly ISyncSettingsService _syncSettingsService;

        /// <summary>
        /// Guards every web API call so that only one request sequence runs at a time.
        /// SemaphoreSlim is not reentrant, so a method holding it must not call another method that
        /// also waits on it.
        /// </summary>
        private readonly SemaphoreSlim _commentWebApiSemaphore;
        private readonly ICommentWebApi _commentWebApi;

        private readonly IKeyValueStore _keyValueStore;

        /// <summary>
        /// Invoked on each use, so every method reads the user signed in at that moment rather than
        /// one captured at construction.
        /// </summary>
        private readonly Func<User> _userFunc;
        /// <summary>
        /// Turns the type letter of a mention into its mention type; a letter that is not a key
        /// here makes the lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, CommentMentionType> _typeMap = new Dictionary<string, CommentMentionType> { { "E", CommentMentionType.Employee }, { "C", CommentMentionType.Client } };
        /// <summary>
        /// Each pattern gets a 10 second match timeout; a match running longer throws
        /// RegexMatchTimeoutException instead of hanging the calling task.
        /// </summary>
        private readonly Regex _mentionExpression = new Regex(ExpressionMentionString, RegexOptions.None, TimeSpan.FromSeconds(10));
        private readonly Regex _mentionName = new Regex(ExpressionMentionNameString, RegexOptions.None, TimeSpan.FromSeconds(10));
        private readonly Regex _typeExpression = new Regex(ExpressionMentionTypeString, RegexOptions.None, TimeSpan.FromSeconds(10));
        /// <summary>
        /// The ordered and unordered patterns have no Multiline option because they only test a
        /// single substring already cut out by _allExpressions, where ^ and $ mean its start and
        /// end.
        /// </summary>
        private readonly Regex _orderedExpression = new Regex(ExpressionOrderedString, RegexOptions.None, TimeSpan.FromSeconds(10));
        private readonly Regex _unorderedExpression = new Regex(ExpressionUnorderedString, RegexOptions.None, TimeSpan.FromSeconds(10));
        /// <summary>
        /// The mention, ordered-bullet and unordered-bullet patterns joined by alternation in one
        /// regex so GetMessageDetails finds them in message order in a single scan. Multiline makes
        /// ^ and $ match at each line, so bullets are found on any line of the message.
        /// </summary>
        private readonly Regex _allExpressions = new Regex("\\@\\[(.*?)\\]\\([E,C]:[\\d]+\\)|^( )+([\\d]+|#). (.*?)$|^( )+[-] (.*?)$", RegexOptions.Multiline, TimeSpan.FromSeconds(10));
        /// <summary>
        /// A BehaviorSubject replays its latest value to each new subscriber, so a late subscriber
        /// immediately receives false, or true once any comment change has been signalled.
        /// </summary>
        private readonly BehaviorSubject<bool> _commentAddedUpdatedEvent = new BehaviorSubject<bool>(false);
        private readonly INetworkStatus _networkStatus;

        private readonly ILogger _logger;

        public IObservable<bool> CommentAddedUpdatedEvent => _commentAddedUpdatedEvent;

        public CommentService(
            IDataAccess<Comment> commentDa,
            IDataAccess<CommentAttachment> commentAttachmentDa,
            IDataAccess<CommentFollower> commentFollowerDa,
            ICommentWebApi commentWebApi,
            IDomainMapper<Comment, CommentModel> commentDomainMapper,
            IDomainMapper<CommentAttachment, CommentAttachmentModel> commentAttachmentDomainMapper,
            IDomainMapper<CommentFollower, CommentFollowerModel> commentFollowerDomainMapper,
            IDataAccess<Attachment> attachmentDa,
            IKeyValueStore keyValueStore,
            INetworkStatus networkStatus,
            IEmployeeService employeeService,
            IAttachmentServiceV2 attachmentService,
            ISyncSettingsService syncSettingsService,
            Func<User> user,
            IReportingService reportingService,
            ILogger logger)
        {
            _commentDa = commentDa;
            _commentAttachmentDa = commentAttachmentDa;
            _commentFollowerDa = commentFollowerDa;
            _attachmentDa = attachmentDa;
            _commentDomainMapper = commentDomainMapper;
            _commentAttachmentDomainMapper = commentAttachmentDomainMapper;
            _commentFollowerDomainMapper = commentFollowerDomainMapper;
            _employeeService = employeeService;
            _attachmentService = attachmentService;
            _reportingService = reportingService;
            _syncSettingsService = syncSettingsService;

            // Initial count 1 and maximum 1: one holder at a time, and a Release while the count
            // is already 1 would throw SemaphoreFullException, which ReleaseSemaphore guards
            // against.
            _commentWebApiSemaphore = new SemaphoreSlim(1, 1);
            _commentWebApi = commentWebApi;

            _keyValueStore = keyValueStore;
            _networkStatus = networkStatus;

            _logger = logger;

            _userFunc = user;
        }

        public async Task<Comment> GetComment(int commentId)
        {
            // Loads one comment and fills in the display fields that are not stored: parsed
            // message parts, whether the current user owns it, and the employee ids mentioned in
            // it.
            return await Task.Run(async () =>
            {
                var comment = _commentDa.Find(_ => _.CommentId == commentId);
                if (comment != null)
                {
                    // -1 stands for no signed-in employee, so IsOwner is false for an
                    // unauthenticated user unless a comment's EmployeeId is itself -1.
                    var employeeId = -1;
                    if (_userFunc() is AuthenticatedUser authenticatedUser)
                        employeeId = authenticatedUser.EmployeeId;

                    // Passing null instead of a name dictionary makes each employee mention fetch
                    // its employee through GetEmployeeAsync, which suits one comment but would
                    // repeat lookups across many.
                    comment.MessageParts = await GetMessageDetails(comment.Message, null);
                    comment.IsOwner = comment.EmployeeId == employeeId;
                    // Only employee mentions that resolved to a mention part count as recipients;
                    // client mentions and mentions of unknown employees never appear in
                    // MessageParts, so they are left out here.
                    comment.RecipientEmployeeIds = comment.MessageParts.Where(a => a.Type == CommentMessagePartType.Mention && a.Mention.Type == CommentMentionType.Employee).Select(a => a.Mention.Id).ToList();                    
                }

                return comment;
            });
        }

        public async Task<IEnumerable<Comment>> GetComments(CommentAssociationType? associationType, int? associationId = null, Guid? associationGuid = null)
        {           
            // Blob URLs are refreshed before the comments are read so the attachment links shown
            // with them are current.
            await _attachmentService.RefreshBlobUrl();

            var commentList = await GetCommentList(associationType, associationId, associationGuid);            
            // Newest first: comments created at 10:05 and 09:30 come back in that order.
            var data = commentList.OrderByDescending(a => a.DateCreated).ToList();
            if (data.IsNullOrEmpty())
                return Enumerable.Empty<Comment>();

            return await Task.Run(async () =>
            {
                var employeeId = -1;
                if (_userFunc() is AuthenticatedUser authenticatedUser)
                    employeeId = authenticatedUser.EmployeeId;

                // Built once for the whole list so each employee mention resolves by dictionary
                // lookup instead of one GetEmployeeAsync call per mention. If GetEmployees
                // returned two entries with the same EmployeeId, ToDictionary would throw
                // ArgumentException.
                var employeeFullNameDictionary = _employeeService.GetEmployees().ToDictionary(a => a.EmployeeId, a => a.FullName);

                foreach (var comment in data)
                {
                    comment.MessageParts = await GetMessageDetails(comment.Message, employeeFullNameDictionary);
                    comment.IsOwner = comment.EmployeeId == employeeId;
                    comment.RecipientEmployeeIds = comment.MessageParts.Where(a => a.Type == CommentMessagePartType.Mention && a.Mention.Type == CommentMentionType.Employee).Select(a => a.Mention.Id).ToList();
                }

                return data;
            });
        }

        /// <summary>
        /// Collects the attachments of the matching comments, skipping soft-deleted comments and
        /// soft-deleted attachment links, then loads the Attachment rows whose ids are in that set.
        /// </summary>
        public async Task<IEnumerable<Attachment>> GetAttachmentsForComment(CommentAssociationType? associationType, int? associationId = null, Guid? associationGuid = null)
        {
            var commentList = await GetCommentList(associationType, associationId, associationGuid);
            
            var data = commentList.ToList();
            if (data.IsNullOrEmpty())
                return Enumerable.Empty<Attachment>();

            return await Task.Run(() =>
            {
                // The HashSet removes duplicates, so an attachment linked from two comments is
                // requested once, and it makes the Contains test in the next query a constant-time
                // check.
                var attachmentIdSet = data.Where(a => a.DateDeleted == null)
                                          .SelectMany(a => a.Attachments
                                                           .Where(b => b.DateDeleted == null)
                                                           .Select(e => e.AttachmentId))
                                          .ToHashSet();

                var query = _attachmentDa.Get()
                                         .Where(a => attachmentIdSet.Contains(a.AttachmentId));

                return query;
            });
        }

        /// <summary>
        /// Saves a new comment locally, marked as new and unsynced, then tries to push it at once;
        /// if the push fails or the device is offline, the flags keep it queued for the next sync.
        /// Returns true once the comment is stored, whatever the push outcome.
        /// </summary>
        public async Task<bool> AddComment(Comment comment, IEnumerable<Attachment> attachmentList)
        {
            if (comment == null)
                return false;

            return await Task.Run(async () =>
            {
                comment.IsSynced = false;
                comment.IsNew = true;
                // DateCreated is set from the device clock in UTC; GetComments sorts by it and
                // PurgeCommentsBefore compares against it.
                comment.DateCreated = DateTime.UtcNow;

                var mentionList = await GetCommentMessageMentionListFromMessage(comment.Message);
                // Recipients are worked out from the raw message text before saving, so they match
                // the mentions the message holds at this moment.
                comment.RecipientEmployeeIds = mentionList.Where(a => a.Type == CommentMentionType.Employee).Select(a => a.Id).ToList();

                _commentDa.Insert(comment);

                if (!attachmentList.IsNullOrEmpty())
                {
                    // Built after Insert so each link takes the CommentId the comment holds after
                    // being inserted; the links are stored on the comment by the second save that
                    // follows.
                    List<CommentAttachment> commentAttachmentList =
                        attachmentList.Select(a => new CommentAttachment
                        {
                            CommentId = comment.CommentId,
                            EmployeeId = comment.EmployeeId,
                            AttachmentId = a.AttachmentId,
                            Attachment = a,
                            IsSynced = false,
                            DateDeleted = null
                        }).ToList();

                    comment.Attachments = commentAttachmentList;
                    _commentDa.Update(comment);
                }

                // Runs the full send pass, which also pushes any other pending comment, attachment
                // and follower changes, not just this comment.
                await SyncSendComments();

                _commentAddedUpdatedEvent.OnNext(true);

                return true;
            });
        }

        /// <summary>
        /// Attaches further files to an existing comment, skipping any whose AttachmentId is
        /// already linked, so calling it twice with the same attachment adds it only once. Nothing
        /// is sent to the server and no event is raised; the new links stay unsynced until the next
        /// SyncSendComments.
        /// </summary>
        public async Task<bool> AddAttachmentsToComment(Comment comment, IEnumerable<Attachment> attachmentList)
        {
            if (comment == null || attachmentList.IsNullOrEmpty())
                return false;

            return await Task.Run(() =>
            {
                var existingAttachmentIdList = new HashSet<Guid>();

                if (comment?.Attachments != null)
                    existingAttachmentIdList = comment.Attachments.Select(a => a.AttachmentId).ToHashSet();

                var commentAttachmentList =
                    attachmentList.Where(a => !existingAttachmentIdList.Contains(a.AttachmentId))
                                  .Select(a => new CommentAttachment
                                  {
                                      CommentId = comment.CommentId,
                                      EmployeeId = comment.EmployeeId,
                                      AttachmentId = a.AttachmentId,
                                      Attachment = a,
                                      IsSynced = false,
                                      DateDeleted = null
                                  }).ToList();

                comment.Attachments.AddRange(commentAttachmentList);
                _commentDa.Update(comment);

                return true;
            });
        }

        /// <summary>
        /// Saves an edited comment as unsynced and recomputes its mention recipients from the new
        /// text, then pushes pending changes and signals subscribers.
        /// </summary>
        public async Task<bool> UpdateComment(Comment comment)
        {
            if (comment == null)
                return false;

            return await Task.Run(async () =>
            {
                comment.IsSynced = false;
                comment.DateUpdated = DateTime.UtcNow;

                var mentionList = await GetCommentMessageMentionListFromMessage(comment.Message);
                comment.RecipientEmployeeIds = mentionList.Where(a => a.Type == CommentMentionType.Employee).Select(a => a.Id).ToList();

                _commentDa.Update(comment);

                await SyncSendComments();

                _commentAddedUpdatedEvent.OnNext(true);

                return true;
            });
        }

        /// <summary>
        /// Soft-deletes a comment: it stays in storage with DateDeleted set until the server
        /// confirms the delete during SyncSendComments.
        /// </summary>
        public async Task<bool> DeleteComment(Comment comment)
        {
            if (comment == null)
                return false;

            return await Task.Run(async () =>
            {
                var currentDateTimeOffset = DateTime.UtcNow;
                comment.DateDeleted = currentDateTimeOffset;
                comment.IsSynced = false;

                foreach (var attachment in comment.Attachments)
                {
                    attachment.IsSynced = true;
                    // Keeps the attachment's previous deletion date so that if the server does not
                    // confirm the comment delete, SyncSendComments can restore each attachment to
                    // exactly its earlier state.
                    attachment.PreviousDateDeleted = attachment.DateDeleted;
                    attachment.DateDeleted = currentDateTimeOffset;
                }

                _commentDa.Update(comment);

                await SyncSendComments();

                _commentAddedUpdatedEvent.OnNext(true);

                return true;
            });
        }

        /// <summary>
        /// Removes one attachment from a comment. A comment still marked IsNew has never reached
        /// the server, so the link is simply dropped; otherwise it is soft-deleted and left
        /// unsynced so SyncSendComments sends the deletion.
        /// </summary>
        public async Task<bool> DeleteAttachmentFromComment(Comment comment, Attachment attachment)
        {
            if (comment == null || attachment == null)
                return false;

            return await Task.Run(() =>
            {
                // Lazily evaluated: the filter runs again when the loop below enumerates it, still
                // against the unchanged Attachments list in that branch.
                var commentAttachmentList = comment.Attachments.Where(a => a.AttachmentId == attachment.AttachmentId);
                if (!commentAttachmentList.IsNullOrEmpty())
                {
                    var currentDateTimeOffset = DateTime.UtcNow;

                    if (comment.IsNew)
                    {
                        comment.Attachments = comment.Attachments.Where(a => a.AttachmentId != attachment.AttachmentId).ToList();
                    }
                    else
                    {
                        foreach (CommentAttachment commentAttachment in commentAttachmentList)
                        {
                            commentAttachment.DateDeleted = currentDateTimeOffset;
                            commentAttachment.IsSynced = false;
                        }
                    }
                }

                // The comment is saved and true returned even when no link matched the attachment.
                _commentDa.Update(comment);

                return true;
            });
        }

        /// <summary>
        /// Resolves a bare attachment id to its link and owning comment, then hands both to the
        /// other overload. If the link exists but its comment does not, the overload receives null
        /// and returns false.
        /// </summary>
        public async Task<bool> DeleteAttachmentFromComment(Guid attachmentId)
        {
            return await Task.Run(async () =>
            {
                CommentAttachment foundAttachment = _commentAttachmentDa.Get(_ => _.AttachmentId == attachmentId).FirstOrDefault();
                if (foundAttachment != null)
                {
                    Comment foundComment = _commentDa.Get(_ => _.CommentId == foundAttachment.CommentId).FirstOrDefault();
                    return await DeleteAttachmentFromComment(foundComment, foundAttachment.Attachment);
                }

                return false;
            });
        }

        /// <summary>
        /// Hard-deletes every local comment created before the cutoff, whatever its sync state;
        /// nothing is sent to the server. Returns true only if at least one comment was removed.
        /// </summary>
        public async Task<bool> PurgeCommentsBefore(DateTime cutoffDateTime)
        {
            return await Task.Run(() =>
            {
                bool updateValue = false;

                var commentList = _commentDa.Get(_ => _.DateCreated < cutoffDateTime);

                if (!commentList.IsNullOrEmpty())
                {
                    _commentDa.DeleteAll(commentList);
                    updateValue = true;
                }

                return updateValue;
            });
        }

        /// <summary>
        /// Makes an employee follow an entity, identified by association id when given, otherwise
        /// by association GUID. An existing follower record, even one marked deleted, is revived
        /// rather than duplicated; otherwise a new unsynced record is inserted. With neither id nor
        /// GUID the lookup is skipped and a new record with both empty is always inserted.
        /// </summary>
        public async Task<bool> AddFollowerToEntity(CommentAssociationType associationType, int? associationId, Guid? associationGuid, int employeeId)
        {
            return await Task.Run(async () =>
           {
               bool returnValue = false;
               CommentFollower commentFollower = null;

               if (associationId.HasValue)
               {
                   commentFollower = _commentFollowerDa.Get().Where(a => a.AssociationId.HasValue).FirstOrDefault(a => a.AssociationType == associationType && a.AssociationId.Value == associationId.Value && a.EmployeeId == employeeId);
               }
               else if (associationGuid.HasValue)
               {
                   commentFollower = _commentFollowerDa.Get().Where(a => a.AssociationGuid.HasValue).FirstOrDefault(a => a.AssociationType == associationType && a.AssociationGuid.Value == associationGuid.Value && a.EmployeeId == employeeId);
               }

               if (commentFollower != null)
               {
                   commentFollower.IsDeleted = false;
                   commentFollower.IsSynced = false;
                   _commentFollowerDa.Update(commentFollower);
                   await SyncSendComments();
                   returnValue = true;
               }
               else
               {
                   commentFollower = new CommentFollower
                   {
                       EmployeeId = employeeId,
                       AssociationId = associationId,
                       AssociationGuid = associationGuid,
                       AssociationType = associationType,
                       IsSynced = false,
                       IsDeleted = false
                   };

                   // Success depends on Insert returning a value above zero; the send pass runs
                   // either way.
                   returnValue = _commentFollowerDa.Insert(commentFollower) > 0;
                   await SyncSendComments();
               }

               return returnValue;
           });
        }

        /// <summary>
        /// Marks the employee's follower record as deleted instead of removing it; SyncSendComments
        /// removes the row locally only after the server accepts the unfollow. Returns false when
        /// no matching record exists.
        /// </summary>
        public async Task<bool> DeleteFollowerFromEntity(CommentAssociationType associationType, int? associationId, Guid? associationGuid, int employeeId)
        {
            return await Task.Run(async () =>
             {
                 bool returnValue = false;

                 CommentFollower commentFollower = null;

                 if (associationId.HasValue)
                 {
                     commentFollower = _commentFollowerDa.Get().Where(a => a.AssociationId.HasValue).FirstOrDefault(a => a.AssociationType == associationType && a.AssociationId.Value == associationId.Value && a.EmployeeId == employeeId);
                 }
                 else if (associationGuid.HasValue)
                 {
                     commentFollower = _commentFollowerDa.Get().Where(a => a.AssociationGuid.HasValue).FirstOrDefault(a => a.AssociationType == associationType && a.AssociationGuid.Value == associationGuid.Value && a.EmployeeId == employeeId);
                 }

                 if (commentFollower != null)
                 {
                     commentFollower.IsDeleted = true;
                     commentFollower.IsSynced = false;
                     _commentFollowerDa.Update(commentFollower);
                     await SyncSendComments();
                     returnValue = true;
                 }

                 return returnValue;
             });
        }

        /// <summary>
        /// Returns the current user's follower records, including ones flagged IsDeleted and not
        /// yet synced; with no signed-in user the id is -1 and only records stored with EmployeeId
        /// -1 would match.
        /// </summary>
        public IEnumerable<CommentFollower> GetCurrentUserFollowingEntity()
        {
            var data = _commentFollowerDa.Get();

            var employeeId = -1;
            if (_userFunc() is AuthenticatedUser authenticatedUser)
                employeeId = authenticatedUser.EmployeeId;

            var value = data.Where(cfd => cfd.EmployeeId == employeeId);

            return value;
        }

        #region SYNC
        /// <summary>
        /// Full two-way sync: first pushes local changes, then pulls comment and attachment changes
        /// since the last sync time, then refreshes followers, and finally stores the new sync
        /// time. Returns true if any pulled section changed local data. Exceptions from the web
        /// calls are not caught here and propagate to the caller after the semaphore is released.
        /// </summary>
        public async Task<bool> SyncNewComments()
        {
            if (!_networkStatus.GetInternetReachability())
                return false;

            if (!(_userFunc() is AuthenticatedUser))
                return false;

            return await Task.Run(async () =>
             {
                 bool returnValue = false;

                 // Called before this method takes the semaphore, because SyncSendComments
                 // acquires the same semaphore itself and would wait forever if it were already
                 // held here.
                 await SyncSendComments();

                 var semaphoreReleased = false;
                 try
                 {
                     await _commentWebApiSemaphore.WaitAsync();

                     // Captured before the pull so that anything changed on the server while the
                     // pull runs falls after this time and is fetched again on the next sync.
                     var currentDateTime = DateTime.UtcNow;

                     //COMMENT SYNC
                     var commentSyncPackage = await _commentWebApi.GetCommentsAsync(_syncSettingsService.GetSettings().LastSyncNewComments);
                     var commentResults = ProcessCommentSyncPackage(commentSyncPackage);

                     //COMMENTATTACHMENT SYNC
                     var attachmentSyncPackage = await _commentWebApi.GetAttachmentsAsync(_syncSettingsService.GetSettings().LastSyncNewComments);
                     var attachmentResults = ProcessAttachmentSyncPackage(attachmentSyncPackage);

                     // Released before SyncFollowing because that method waits on the same
                     // semaphore; the flag stops the finally block from releasing a second time.
                     ReleaseSemaphore(_commentWebApiSemaphore);
                     semaphoreReleased = true;

                     //Follower status just locally update the comment follwer with newly fetch information.
                     var followingResults = await SyncFollowing();
                     // The new sync time is only stored after all three pulls succeed; if any of
                     // them throws, the next sync repeats from the old time.
                     _syncSettingsService.GetSettings().LastSyncNewComments = currentDateTime;

                     await _syncSettingsService.SaveSettingsAsync();

                     if (commentResults || attachmentResults || followingResults)
                     {
                         returnValue = true;
                     }

                     _keyValueStore.Set("HasMutatedComment", false);
                 }
                 finally
                 {
                     if (!semaphoreReleased)
                         ReleaseSemaphore(_commentWebApiSemaphore);
                 }

                 return returnValue;
             });
        }

        /// <summary>
        /// Fetches the server's follower list and reconciles local follower records with it;
        /// returns false when offline or signed out. Unlike the other sync methods it runs on the
        /// caller's thread and does not catch exceptions.
        /// </summary>
        public async Task<bool> SyncFollowing()
        {
            if (!_networkStatus.GetInternetReachability())
                return false;

            if (!(_userFunc() is AuthenticatedUser))
                return false;

            try
            {
                await _commentWebApiSemaphore.WaitAsync();

                var assocationDatePackage = await _commentWebApi.GetFollowingAsync();

                return ProcessCommentFollower(assocationDatePackage);
            }
            finally
            {
                ReleaseSemaphore(_commentWebApiSemaphore);
            }
        }
        /// <summary>
        /// Pulls the comments of one entity, optionally within a date range, after first pushing
        /// local changes. The server list is applied as updates only, through
        /// ProcessCommentSyncPackage.
        /// </summary>
        public async Task<bool> SyncEntityComments(CommentAssociationType associationType, int? associationId, Guid? associationGuid, DateTime? startDateTime = null, DateTime? endDateTime = null)
        {
            if (!_networkStatus.GetInternetReachability())
                return false;

            return await Task.Run(async () =>
            {
                await SyncSendComments();

                try
                {
                    await _commentWebApiSemaphore.WaitAsync();

                    // The association GUID is not passed to the web API, so an entity known only
                    // by GUID is requested with a null association id.
                    var commentModelList = await _commentWebApi.GetCommentsAsync(associationType, associationId, startDateTime, endDateTime);

                    var syncPackage = new SyncPackage<CommentModel>
                    {
                        Inserts = null,
                        Updates = commentModelList,
                        Deletes = null
                    };

                    var result = ProcessCommentSyncPackage(syncPackage);

                    return result;
                }
                finally
                {
                    ReleaseSemaphore(_commentWebApiSemaphore);
                }
            });
        }

        /// <summary>
        /// Pushes all pending local changes in a fixed order: confirmed comment deletes, attachment
        /// deletes, comment updates, new comments, new attachments, then follower changes. Rows the
        /// server confirms are marked synced; unconfirmed ones keep their flags and are retried
        /// next time, except comment deletes. Returns false when offline or when any server
        /// response comes back empty; exceptions are logged and reported, and the value built up so
        /// far is returned.
        /// </summary>
        public async Task<bool> SyncSendComments()
        {
            var returnValue = false;

            if (!_networkStatus.GetInternetReachability())
                return returnValue;

            return await Task.Run(async () =>
            {
                await _commentWebApiSemaphore.WaitAsync();

                // Starts optimistic; each step that receives an empty server response sets it to
                // false but the remaining steps still run.
                returnValue = true;

                //COMMENTS
                var commentInsertList = new List<Comment>();
                var commentAttachmentInsertList = new List<CommentAttachment>();

                try
                {
                    // Deletions only for comments that already exist on the server; a new comment
                    // that was deleted before its first push still has IsNew set and is not in
                    // this list.
                    var commentToDeleteList = _commentDa.Get(_ => _.IsSynced == false && _.IsNew == false && _.DateDeleted != null).EmptyIfNull().ToList();

                    if (!commentToDeleteList.IsNullOrEmpty())
                    {
                        var deletedCommentIdResponse = await _commentWebApi.DeleteCommentsAsync(commentToDeleteList.Select(a => _commentDomainMapper.MapToModel(a)));

                        // An empty or null reply is treated as no confirmations, which sends every
                        // comment in the list down the revert branch.
                        if (deletedCommentIdResponse.IsNullOrEmpty())
                        {
                            deletedCommentIdResponse = Enumerable.Empty<int>();
                            returnValue = false;
                        }

                        // Example: deletes sent for comments 5, 6 and 7 with the reply [5, 7]
                        // leave 5 and 7 deleted and synced, while 6 is restored with DateDeleted
                        // cleared and its attachments reset to their previous deletion dates.
                        foreach (var item in commentToDeleteList)
                        {
                            if (deletedCommentIdResponse.Contains(item.CommentId))
                            {
                                item.IsSynced = true;
                                item.IsNew = false;
                                // Collected into one list and saved together by the UpdateAll
                                // further down, after the update step has added its rows too.
                                commentInsertList.Add(item);
                            }
                            else
                            {
                                //DELETE NOT CONFIRMED BY SERVER. REVERT THE FLAGS
                                item.IsSynced = true;
                                item.IsNew = false;
                                item.DateDeleted = null;

                                foreach (CommentAttachment commentAttachment in item.Attachments)
                                {
                                    commentAttachment.DateDeleted = commentAttachment.PreviousDateDeleted;
                                    commentAttachment.IsSynced = true;
                                }

                                commentInsertList.Add(item);
                            }
                        }
                    }

                    //COMMENTATTACHMENT
                    var commentAttachmentToDeleteList = _commentAttachmentDa.Get(_ => _.IsSynced == false && _.DateDeleted != null).EmptyIfNull().ToList();

                    if (!commentAttachmentToDeleteList.IsNullOrEmpty())
                    {
                        var deletedCommentAttachmentIdResponse = await _commentWebApi.DeleteAttachmentsAsync(commentAttachmentToDeleteList.Select(a => _commentAttachmentDomainMapper.MapToModel(a)));

                        if (deletedCommentAttachmentIdResponse.IsNullOrEmpty())
                        {
                            returnValue = false;
                        }
                        else
                        {
                            foreach (var item in commentAttachmentToDeleteList.Where(a => deletedCommentAttachmentIdResponse.Contains(a.AttachmentId)))
                            {
                                item.IsSynced = true;
                                commentAttachmentInsertList.Add(item);
                            }
                        }
                    }

                    //COMMENTS
                    var commentToUpdateList = _commentDa.Get(_ => _.IsSynced == false && _.IsNew == false && _.DateDeleted == null).EmptyIfNull().ToList();

                    if (!commentToUpdateList.IsNullOrEmpty())
                    {
                        var updatedCommentIdResponse = await _commentWebApi.UpdateCommentsAsync(commentToUpdateList.Select(a => _commentDomainMapper.MapToModel(a)));

                        if (updatedCommentIdResponse.IsNullOrEmpty())
                        {
                            updatedCommentIdResponse = Enumerable.Empty<int>();
                            returnValue = false;
                        }

                        // Comments the server does not confirm remain unsynced and are resent next
                        // time.
                        foreach (var item in commentToUpdateList.Where(a => updatedCommentIdResponse.Contains(a.CommentId)))
                        {
                            item.IsSynced = true;
                            item.IsNew = false;
                            commentInsertList.Add(item);
                        }
                    }

                    if (!commentInsertList.IsNullOrEmpty())
                    {
                        _commentDa.UpdateAll(commentInsertList);
                    }

                    // New comments are queried after the saves above, so they are selected from
                    // the stored state, not from the in-memory lists.
                    var commentToAddList = _commentDa.Get(_ => _.IsSynced == false && _.IsNew == true).EmptyIfNull().ToList();

                    if (!commentToAddList.IsNullOrEmpty())
                    {
                        var serverIdResponseList = await _commentWebApi.AddCommentsAsync(commentToAddList.Select(a => _commentDomainMapper.MapToModel(a)));
                        if (serverIdResponseList.IsNullOrEmpty())
                        {
                            returnValue = false;
                        }
                        else
                        {
                            // The server pairs each local id with its server id, for example
                            // RemoteId -3 to ServerId 812. A duplicate RemoteId in the reply makes
                            // ToDictionary throw, which the catch block logs.
                            var commentIdToServerIdMap = serverIdResponseList.ToDictionary(a => a.RemoteId, a => a.ServerId);

                            var oldCommentList = commentToAddList.Where(a => commentIdToServerIdMap.ContainsKey(a.CommentId)).EmptyIfNull().ToList();
                            if (!oldCommentList.IsNullOrEmpty())
                            {
                                // Rows are deleted under their local ids before the ids are
                                // rewritten, so no row remains under the local id once the
                                // rewritten comments are stored under the server ids.
                                _commentDa.DeleteAll(oldCommentList);

                                foreach (var item in oldCommentList)
                                {
                                    var localCommentId = item.CommentId;
                                    var serverCommentId = commentIdToServerIdMap[localCommentId];
                                    item.CommentId = serverCommentId;

                                    // Attachment links follow their comment to the server id so
                                    // they still point at it after the rewrite.
                                    foreach (CommentAttachment commentAttachment in item.Attachments)
                                    {
                                        commentAttachment.CommentId = serverCommentId;
                                        commentAttachment.IsSynced = true;
                                    }

                                    item.IsSynced = true;
                                    item.IsNew = false;
                                }

                                _commentDa.InsertOrReplaceAll(oldCommentList);
                            }
                        }
                    }

                    //COMMENTATTACHMENT        
                    var commentAttachmentToAddList = _commentAttachmentDa.Get(_ => _.IsSynced == false && _.DateDeleted == null).EmptyIfNull().ToList();

                    if (!commentAttachmentToAddList.IsNullOrEmpty())
                    {
                        var addedCommentAttachmentIdResponse = await _commentWebApi.AddAttachmentsAsync(commentAttachmentToAddList.Select(a => _commentAttachmentDomainMapper.MapToModel(a)));

                        if (addedCommentAttachmentIdResponse.IsNullOrEmpty())
                        {
                            returnValue = false;
                        }
                        else
                        {
                            foreach (var item in commentAttachmentToAddList.Where(a => addedCommentAttachmentIdResponse.Contains(a.AttachmentId)))
                            {
                                item.IsSynced = true;
                                commentAttachmentInsertList.Add(item);
                            }
                        }
                    }

                    if (!commentAttachmentInsertList.IsNullOrEmpty())
                    {
                        _commentAttachmentDa.UpdateAll(commentAttachmentInsertList);
                    }

                    // Follower changes are sent one web call per record rather than in a batch.
                    var commentFollowerSendList = _commentFollowerDa.Get(_ => _.IsSynced == false).EmptyIfNull().ToList();

                    if (!commentFollowerSendList.IsNullOrEmpty())
                    {
                        var commentFollowerInsertList = new List<CommentFollower>();
                        var commentFollowerDeleteList = new List<CommentFollower>();

                        foreach (var commentFollower in commentFollowerSendList)
                        {
                            // Records identified only by association GUID are skipped and stay
                            // unsynced, because UpdateFollowAsync is called with an integer
                            // association id.
                            if (!commentFollower.AssociationId.HasValue)
                                continue;

                            if (commentFollower.IsDeleted)
                            {
                                var flag = await _commentWebApi.UpdateFollowAsync(commentFollower.AssociationType, commentFollower.AssociationId.Value, false);
                                if (flag)
                                {
                                    // A confirmed unfollow removes the record from local storage;
                                    // a refused one keeps it flagged deleted and unsynced for a
                                    // later retry.
                                    commentFollowerDeleteList.Add(commentFollower);
                                }
                            }
                            else
                            {
                                var flag = await _commentWebApi.UpdateFollowAsync(commentFollower.AssociationType, commentFollower.AssociationId.Value, true);
                                if (flag)
                                {
                                    commentFollower.IsSynced = true;
                                    commentFollowerInsertList.Add(commentFollower);
                                }
                            }
                        }

                        if (!commentFollowerInsertList.IsNullOrEmpty())
                        {
                            _commentFollowerDa.UpdateAll(commentFollowerInsertList);
                        }
                        if (!commentFollowerDeleteList.IsNullOrEmpty())
                        {
                            _commentFollowerDa.DeleteAll(commentFollowerDeleteList);
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e,"CommentService.SyncSendComments");
                    _reportingService.HandledException(e);
                }
                finally
                {
                    ReleaseSemaphore(_commentWebApiSemaphore);
                }

                return returnValue;
            });
        }

        /// <summary>
        /// Asks the server whether notifications exist after the given time; offline, or on any
        /// exception, which is reported, it returns false.
        /// </summary>
        public async Task<bool> HasNewNotifications(DateTime lastSyncDateTime)
        {
            if (!_networkStatus.GetInternetReachability())
                return false;

            return await Task.Run(async () =>
                      {
                          var returnValue = false;

                          try
                          {
                              await _commentWebApiSemaphore.WaitAsync();

                              returnValue = await _commentWebApi.HasNewNotificationSince(lastSyncDateTime);
                          }
                          catch (Exception e)
                          {
                              _reportingService.HandledException(e);
                          }
                          finally
                          {
                              ReleaseSemaphore(_commentWebApiSemaphore);
                          }

                          return returnValue;
                      });
        }
        #endregion SYNC

        public string MessagePartsToString(IEnumerable<CommentMessagePart> parts)
        {
            var stringBuilder = new System.Text.StringBuilder();
            if (!parts.IsNullOrEmpty())
            {
                // Reverse of _typeMap; a mention type missing from this map would make the lookup
                // throw KeyNotFoundException.
                var typeMap = new Dictionary<CommentMentionType, string> { { CommentMentionType.Employee, "E" }, { CommentMentionType.Client, "C" } };
                foreach (CommentMessagePart item in parts)
                {
                    switch (item.Type)
                    {
                        case CommentMessagePartType.Mention:
                            stringBuilder.Append($"@[@{item.Mention.Name}]({typeMap[item.Mention.Type]}:{item.Mention.Id})");
                            break;
                        case CommentMessagePartType.PlainText:
                        case CommentMessagePartType.OrderedTextBullet:
                        case CommentMessagePartType.UnorderedTextBullet:
                            stringBuilder.Append(item.DisplayText);
                            break;
                        default:
                            break;
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Concatenates each part's display text, so a mention appears as its stored text with no
        /// type or id added. The loop does not check parts for null.
        /// </summary>
        public string GetCommentPlainText(IEnumerable<CommentMessagePart> parts)
        {
            var stringBuilder = new System.Text.StringBuilder();
            foreach (CommentMessagePart item in parts)
            {
                stringBuilder.Append(item.DisplayText);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Applies a server package to local comments: inserts go through InsertOrReplaceAll so an
        /// insert already stored locally is overwritten, updates through UpdateAll, and deletes
        /// remove the mapped rows. Returns true if any of the three sections had entries; a null
        /// package changes nothing.
        /// </summary>
        private bool ProcessCommentSyncPackage(SyncPackage<CommentModel> syncPackage)
        {
            var returnValue = false;

            if (syncPackage != null)
            {
                if (!syncPackage.Inserts.IsNullOrEmpty())
                {
                    var commentList = syncPackage.Inserts.Select(a => _commentDomainMapper.MapToEntity(a));
                    _commentDa.InsertOrReplaceAll(commentList);
                    returnValue = true;
                }

                if (!syncPackage.Updates.IsNullOrEmpty())
                {
                    var commentList = syncPackage.Updates.Select(a => _commentDomainMapper.MapToEntity(a));
                    _commentDa.UpdateAll(commentList);
                    returnValue = true;
                }

                if (!syncPackage.Deletes.IsNullOrEmpty())
                {
                    var commentList = syncPackage.Deletes.Select(a => _commentDomainMapper.MapToEntity(a));
                    _commentDa.DeleteAll(commentList);
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same as ProcessCommentSyncPackage for attachment links, except that inserts go through
        /// InsertAll rather than InsertOrReplaceAll.
        /// </summary>
        private bool ProcessAttachmentSyncPackage(SyncPackage<CommentAttachmentModel> syncPackage)
        {
            var returnValue = false;

            if (syncPackage != null)
            {
                if (!syncPackage.Inserts.IsNullOrEmpty())
                {
                    var commentAttachmentList = syncPackage.Inserts.Select(a => _commentAttachmentDomainMapper.MapToEntity(a));
                    _commentAttachmentDa.InsertAll(commentAttachmentList);
                    returnValue = true;
                }

                if (!syncPackage.Updates.IsNullOrEmpty())
                {
                    var commentAttachmentList = syncPackage.Updates.Select(a => _commentAttachmentDomainMapper.MapToEntity(a));
                    _commentAttachmentDa.UpdateAll(commentAttachmentList);
                    returnValue = true;
                }

                if (!syncPackage.Deletes.IsNullOrEmpty())
                {
                    var commentAttachmentList = syncPackage.Deletes.Select(a => _commentAttachmentDomainMapper.MapToEntity(a));
                    _commentAttachmentDa.DeleteAll(commentAttachmentList);
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Treats the package's Inserts as the server's full list of current follows. Only records
        /// already synced locally are compared, so pending local follows and unfollows are neither
        /// overwritten nor removed. Matching uses employee, association type and association id;
        /// the GUID is ignored.
        /// </summary>
        private bool ProcessCommentFollower(SyncPackage<CommentFollowerModel> syncPackage)
        {
            var returnValue = false;

            if (syncPackage != null)
            {
                //GET SYNCED FOLLOWS
                var commentFollowerTable = _commentFollowerDa.Get(_ => _.IsSynced == true).ToList();
                var commentFollowerInsertDataList = new List<CommentFollower>();

                if (!syncPackage.Inserts.IsNullOrEmpty())
                {
                    commentFollowerInsertDataList = syncPackage.Inserts.Select(a => _commentFollowerDomainMapper.MapToEntity(a)).ToList();
                    returnValue = true;
                }
                if (!syncPackage.Updates.IsNullOrEmpty())
                {
                    var commentFollowerList = syncPackage.Updates.Select(a => _commentFollowerDomainMapper.MapToEntity(a));
                    _commentFollowerDa.UpdateAll(commentFollowerList);
                    returnValue = true;
                }
                // Deletes are not applied; they only count as a change for the return value, since
                // removal happens through the comparison below.
                if (!syncPackage.Deletes.IsNullOrEmpty())
                {
                    returnValue = true;
                }

                //ADD FOLLOWS RETURNED BY SERVER THAT ARE NOT STORED LOCALLY (SYNC DOWN)
                var commentFollowerInsertList = commentFollowerInsertDataList.Where(cf => commentFollowerTable.Where(a => a.EmployeeId == cf.EmployeeId
                                                                                                                       && a.AssociationType == cf.AssociationType
                                                                                                                       && a.AssociationId == cf.AssociationId).IsNullOrEmpty());

                //REMOVE FOLLOWS NOT RETURNED BY SERVER (SYNC DOWN)
                var commentFollowerDeleteList = commentFollowerTable.Where(cf => commentFollowerInsertDataList.Where(a => a.EmployeeId == cf.EmployeeId
                                                                                                                      && a.AssociationType == cf.AssociationType
                                                                                                                      && a.AssociationId == cf.AssociationId).IsNullOrEmpty());

                if (!commentFollowerDeleteList.IsNullOrEmpty())
                {
                    _commentFollowerDa.DeleteAll(commentFollowerDeleteList);
                }

                if (!commentFollowerInsertList.IsNullOrEmpty())
                {
                    _commentFollowerDa.InsertAll(commentFollowerInsertList);
                }
            }

            return returnValue;
        }

        #region MENTIONS
        /// <summary>
        /// Finds every mention in the raw message and resolves it. Each employee mention is fetched
        /// through GetEmployeeAsync, and client mentions or unknown employees are left out. A null
        /// message makes Regex.Match throw.
        /// </summary>
        public Task<IEnumerable<CommentMessageMention>> GetCommentMessageMentionListFromMessage(string message)
        {
            return Task.Run(async () =>
            {
                var mentionList = new List<CommentMessageMention>();
                var mentionMatch = _mentionExpression.Match(message);

                while (mentionMatch.Success)
                {
                    var mentionText = message.Substring(mentionMatch.Index, mentionMatch.Length);
                    var mention = await GetCommentMessageMentionFromString(mentionText, null);

                    if (mention != null)
                    {
                        mentionList.Add(mention);
                    }

                    // The next search starts right after the current match, so matches never
                    // overlap and each mention is read once.
                    mentionMatch = _mentionExpression.Match(message, mentionMatch.Index + mentionMatch.Length);
                }

                if (mentionList.IsNullOrEmpty())
                    return Enumerable.Empty<CommentMessageMention>();

                return mentionList.AsEnumerable();
            });
        }

        /// <summary>
        /// Splits a message into ordered parts: text between matches becomes PlainText, and each
        /// match becomes a bullet or mention part. Example: Hi @[Ann](E:12) there gives PlainText
        /// "Hi ", a Mention part and PlainText " there". A match that yields no part, such as a
        /// client mention, still advances the position, so its text is dropped from the result.
        /// </summary>
        public async Task<IEnumerable<CommentMessagePart>> GetMessageDetails(string message, Dictionary<int, string> employeeFullNameDictionary)
        {
            var parts = new List<CommentMessagePart>();
            var allMatch = _allExpressions.Match(message);

            var previousindex = 0;

            while (allMatch.Success)
            {
                var diff = allMatch.Index - previousindex;
                if (diff > 0)
                {
                    parts.Add(new CommentMessagePart(message.Substring(previousindex, diff), CommentMessagePartType.PlainText));
                }

                var text = message.Substring(allMatch.Index, allMatch.Length);

                // Bullets are tested before mentions because _allExpressions does not report which
                // alternative matched.
                if (_orderedExpression.IsMatch(text))
                {
                    // For "  1. Buy milk" the first ". " is at index 3, so the part text is "Buy
                    // milk". The pattern's dot accepts any character, so a matched line such as "
                    // 1) x" has no ". ", yields -1 and adds no part.
                    var index = text.IndexOf(". ");

                    if (index > 0)
                    {
                        // Bullet parts carry only the item text; the leading spaces and the number
                        // or # are not kept, and 1 is passed as the last argument for every
                        // bullet.
                        parts.Add(new CommentMessagePart(text.Substring(index + 2), CommentMessagePartType.OrderedTextBullet, null, 1));
                    }
                }
                else if (_unorderedExpression.IsMatch(text))
                {
                    var index = text.IndexOf("- ");

                    if (index > 0)
                    {
                        parts.Add(new CommentMessagePart(text.Substring(index + 2), CommentMessagePartType.UnorderedTextBullet, null, 1));
                    }
                }
                else
                {
                    var mention = await GetCommentMessageMentionFromString(text, employeeFullNameDictionary);

                    if (mention != null)
                    {
                        parts.Add(new CommentMessagePart(text, CommentMessagePartType.Mention, mention));
                    }
                }

                // Moves past the match, so the gap check at the top of the loop measures only the
                // plain text that lies between matches.
                previousindex = allMatch.Index + allMatch.Length;
                allMatch = _allExpressions.Match(message, allMatch.Index + allMatch.Length);
            }

            // Anything after the last match, or the whole message when nothing matched, becomes a
            // final plain-text part; an empty message gives no parts.
            var remaining = message.Length - previousindex;
            if (remaining > 0)
            {
                parts.Add(new CommentMessagePart(message.Substring(previousindex, remaining), CommentMessagePartType.PlainText));
            }

            return parts.AsEnumerable();
        }

        /// <summary>
        /// Builds a mention from markup such as @[Ann](E:12). Only employee mentions produce a
        /// result, named from the given dictionary or, when the dictionary is null, from
        /// GetEmployeeAsync; client mentions and unknown employee ids return null.
        /// </summary>
        public Task<CommentMessageMention> GetCommentMessageMentionFromString(string mentionText, Dictionary<int, string> employeeFullNameDictionary)
        {
            return Task.Run(async () =>
            {
                CommentMessageMention mention = null;
                var typeMatch = _typeExpression.Match(mentionText);
                if (typeMatch.Success)
                {
                    // Cuts the parentheses off the type match: for (E:12) at index 9 with length 6
                    // this takes 4 characters from index 10, giving E:12.
                    var idComponent = mentionText.Substring(typeMatch.Index + 1, typeMatch.Length - 2);
                    var idParts = idComponent.Split(":");
                    if (idParts.Length == 2)
                    {
                        var type = _typeMap[idParts[0]];
                        // An id with more digits than an int can hold makes int.Parse throw
                        // OverflowException.
                        var id = int.Parse(idParts[1]);
                        switch (type)
                        {
                            case CommentMentionType.Employee:
                                if (employeeFullNameDictionary == null)
                                {
                                    var employee = await _employeeService.GetEmployeeAsync(id);
                                    if (employee != null)
                                    {
                                        mention = new CommentMessageMention(mentionText, employee.FullName, type, employee.EmployeeId);
                                    }
                                }
                                else
                                {
                                    if (employeeFullNameDictionary.TryGetValue(id, out string value))
                                    {
                                        // With a dictionary, the name comes from it and the
                                        // bracketed name in the text is ignored; ids missing from
                                        // the dictionary give no mention.
                                        mention = new CommentMessageMention(mentionText, value, type, id);
                                    }
                                }
                                break;
                            case CommentMentionType.Client:
                                break;
                            default:
                                break;
                        }
                    }
                }

                return mention;
            });
        }
        #endregion

        #region GETCOMMENTLIST

        /// <summary>
        /// Picks the comment query by how much of the association is given: type plus id, type plus
        /// GUID, type alone, or, when the type is null, all comments with id and GUID ignored. The
        /// id takes precedence when both id and GUID are supplied.
        /// </summary>
        private async Task<IEnumerable<Comment>> GetCommentList(CommentAssociationType? associationType, int? associationId = null, Guid? associationGuid = null)
        {
            return await Task.Run(() =>
            {
                if (associationType != null)
                {
                    // The enum is cast to byte because stored comments keep the association type
                    // as a byte code.
                    byte associationTypeCode = (byte)associationType;

                    if (associationId.HasValue)
                    {
                        return _commentDa.Get(_ => _.AssociationTypeCode == associationTypeCode && _.AssociationId == associationId.Value);
                    }
                    else if (associationGuid.HasValue)
                    {
                        return _commentDa.Get(_ => _.AssociationTypeCode == associationTypeCode && _.AssociationGuid == associationGuid.Value);
                    }
                    else
                    {
                        return _commentDa.Get(_ => _.AssociationTypeCode == associationTypeCode);
                    }
                }

                return _commentDa.Get();
            });
        }
        #endregion GETCOMMENTLIST

        /// <summary>
        /// True only for a record that is not flagged deleted, so an unfollow waiting to sync
        /// already reads as not following. Returns false when neither id nor GUID is given.
        /// </summary>
        public async Task<bool> CheckIfEntityFollowerExists(CommentAssociationType associationType, int? associationId, Guid? associationGuid, int employeeId)
        {
            return await Task.Run(() =>
             {
                 byte associationTypeCode = (byte)associationType;
                 CommentFollower commentFollower = null;

                 if (associationId.HasValue)
                 {
                     commentFollower = _commentFollowerDa.Find(_ => _.AssociationTypeCode == associationTypeCode && _.AssociationId == associationId.Value && _.EmployeeId == employeeId && _.IsDeleted == false);
                 }
                 else if (associationGuid.HasValue)
                 {
                     commentFollower = _commentFollowerDa.Find(_ => _.AssociationTypeCode == associationTypeCode && _.AssociationGuid == associationGuid.Value && _.EmployeeId == employeeId && _.IsDeleted == false);
                 }

                 return commentFollower != null;
             });
        }

        /// <summary>
        /// True when any attachment link with this attachment id was added by the employee, whether
        /// or not the link is soft-deleted.
        /// </summary>
        public async Task<bool> IsEmployeeOwnerOfAttachment(int employeeId, Guid attachmentId)
        {
            return await Task.Run(() =>
            {
                return _commentAttachmentDa.Get(_ => _.AttachmentId == attachmentId && _.EmployeeId == employeeId).Any();
            });
        }

        /// <summary>
        /// Restores soft-deleted attachment links of a comment by clearing DateDeleted and marking
        /// them unsynced, so the next SyncSendComments sends them as adds. Returns false for
        /// comment id 0, an empty id list or an unknown comment, and true otherwise, even when no
        /// link matched.
        /// </summary>
        public async Task<bool> UndoDeleteAttachmentsFromComment(int commentId, IEnumerable<Guid> attachmentIds)
        {
            if (commentId == 0 || attachmentIds.IsNullOrEmpty())
                return false;

            return await Task.Run(() =>
            {
                var comment = _commentDa.Get(_ => _.CommentId == commentId).FirstOrDefault();
                if (comment == null)
                    return false;

                var commentAttachmentList = comment.Attachments.Where(a => attachmentIds.Contains(a.AttachmentId));
                if (!commentAttachmentList.IsNullOrEmpty())
                {
                    foreach (CommentAttachment commentAttachment in commentAttachmentList)
                    {
                        commentAttachment.DateDeleted = null;
                        commentAttachment.IsSynced = false;
                    }
                }

                _commentDa.Update(comment);

                return true;
            });
        }

        /// <summary>
        /// Counts the entity's comments that are not soft-deleted; returns 0 when neither an
        /// association id nor a GUID is given.
        /// </summary>
        public int GetCommentsCount(CommentAssociationType associationType, int? associationId, Guid? associationGuid)
        {
            var associationTypeCode = (byte)associationType;
            if (associationId.HasValue)
            {
                return _commentDa.Get(_ => _.DateDeleted == null
                        && _.AssociationTypeCode == associationTypeCode && _.AssociationId == associationId.Value).Count();
            }

            if (associationGuid.HasValue)
            {
                return _commentDa.Get(_ => _.DateDeleted == null
                        && _.AssociationTypeCode == associationTypeCode && _.AssociationGuid == associationGuid.Value).Count();
            }
            return 0;
        }

        /// <summary>
        /// Releases only when the count is 0, meaning the permit is taken; since the maximum is 1,
        /// releasing at count 1 would throw SemaphoreFullException. This lets SyncNewComments
        /// release early and still call release again safely from its finally block.
        /// </summary>
        private void ReleaseSemaphore(SemaphoreSlim semaphore)
        {
            if (semaphore != null && semaphore.CurrentCount == 0)
            {
                semaphore.Release();
            }
        }
    }
}
