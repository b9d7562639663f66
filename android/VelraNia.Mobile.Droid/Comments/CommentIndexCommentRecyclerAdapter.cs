/*
 * Feeds a RecyclerView with comment rows, choosing between a full row and a short placeholder for
 * deleted comments. Comments sit in a dictionary that is looked up by adapter position. Binding a
 * full row colours it by focus and sync state and draws the author avatar. It also builds the
 * message text through CommentHelper, sorts attachments into an image strip and a file list with
 * their own adapters, and shows an options menu and a not-mentioned notice when they apply. User
 * actions are not handled here; taps are pushed into the subjects passed to the constructor.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using static VelraNia.Mobile.Storage.FileContentType;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexCommentRecycleAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type codes returned by GetItemViewType and checked in OnCreateViewHolder.
        /// </summary>
        private static int CELL_ACTIVE = 1;
        private static int CELL_DELETED = 2;

        private readonly Subject<int> _onAvatarTapped;
        private readonly Subject<int> _onCommentOptionTapped;
        private readonly Subject<(int commentId, int mentionEmployeeId)> _onMentionTapped;
        private readonly Subject<(int commentId, string value)> _onCommentOptionValueTapped;
        private readonly Subject<Guid> _onAttachmentTapped;
        private Context _context;
        /// <summary>
        /// Id of the comment to highlight; null means no comment is focused.
        /// </summary>
        private int? _commentId;
        private Employee _employee;
        private bool _isFollowing;

        public override int ItemCount => _comments.Count;

        /// <summary>
        /// Looked up by adapter position in every method, so its keys have to match the positions 0
        /// to ItemCount - 1.
        /// </summary>
        private Dictionary<int, Comment> _comments = new Dictionary<int, Comment>();

        public CommentIndexCommentRecycleAdapter(
            Context context,
            IEnumerable<Comment> data,
            Employee employee,
            int? commentId,
            bool isFollowing,
            Subject<int> onAvatarTapped,
            Subject<int> onCommentOptionTapped,
            Subject<(int commentId, string value)> onCommentOptionValueTapped,
            Subject<(int commentId, int mentionEmployeeId)> onMentionTapped,
            Subject<Guid> onAttachmentTapped)
        {
            _context = context;
            _comments = data.IndexedByRow();
            _employee = employee;
            _commentId = commentId;
            _isFollowing = isFollowing;

            _onAvatarTapped = onAvatarTapped;
            _onCommentOptionTapped = onCommentOptionTapped;
            _onCommentOptionValueTapped = onCommentOptionValueTapped;
            _onMentionTapped = onMentionTapped;
            _onAttachmentTapped = onAttachmentTapped;
        }

        public override int GetItemViewType(int position)
        {
            // A position out of range, or one whose comment is null, is treated as deleted and
            // gets the placeholder row.
            if (position >= 0 && position < ItemCount && _comments[position] != null && _comments[position].DateDeleted == null)
            {
                return CELL_ACTIVE;
            }

            return CELL_DELETED;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (CELL_ACTIVE.Equals(viewType))
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.comment_index_comment_row, parent, false);
                return new CommentIndexCommentRecyclerViewHolder(itemView);
            }
            else
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.comment_index_comment_deleted_row, parent, false);
                return new CommentIndexCommentDeletedRecyclerViewHolder(itemView);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            if (position >= 0 && position < ItemCount)
            {
                if (viewHolder is CommentIndexCommentRecyclerViewHolder holder)
                {
                    var comment = _comments[position];

                    // A focused comment takes priority over sync state; otherwise an unsynced
                    // comment gets the offline colour and the offline notice below.
                    if (_commentId != null
                        && _commentId == comment.CommentId)
                    {
                        Android.Graphics.Color backgroundColor = Common.Utils.GetResourceColor(_context, Resource.Color.cs_background_highlighted);
                        holder.Container.SetBackgroundColor(backgroundColor);
                    }
                    else
                    {
                        Android.Graphics.Color backgroundColor = comment.IsSynced
                            ? Common.Utils.GetResourceColor(_context, Resource.Color.cs_background_first)
                            : Common.Utils.GetResourceColor(_context, Resource.Color.cs_status_offline);
                        holder.Container.SetBackgroundColor(backgroundColor);
                    }

                    holder.OfflineMessage.Visibility = (comment.IsSynced) ? ViewStates.Gone : ViewStates.Visible;

                    holder.Avatar.Text = comment.EmployeeAvatar;
                    if (!string.IsNullOrEmpty(comment.EmployeeColor))
                    {
                        // Mutate gives this row its own drawable state, so tinting one avatar does
                        // not recolour others loaded from the same resource.
                        GradientDrawable bgShape = (GradientDrawable)holder.Avatar.Background.Mutate();
                        bgShape.SetTint((int)Color.ParseColor(comment.EmployeeColor));
                    }
                    else
                    {
                        // Clearing the tint matters because a recycled holder may still carry the
                        // previous author's colour.
                        holder.Avatar.Background.Mutate().SetTintList(null);
                    }
                    // Listeners are replaced on each bind so the lambda captures this row's
                    // comment, not one from an earlier binding of a recycled holder.
                    holder.Avatar.SetOnClickListener(new OnClickListener((a) => _onAvatarTapped.OnNext(comment.EmployeeId)));
                    holder.Name.Text = comment.EmployeeName;
                    holder.Date.Text = comment.DateCreatedText;

                    if (comment.MessageParts != null)
                    {
                        // Mentions of the signed-in employee come out bold, and taps on mentions
                        // report this comment's id.
                        var messageSpannable = CommentHelper.GetMessageText(holder.ItemView.Context, _employee.EmployeeId, comment, _onMentionTapped);
                        holder.Text.SetText(messageSpannable, TextView.BufferType.Spannable);
                        // LinkMovementMethod lets the mention click spans and the links added by
                        // Linkify receive taps.
                        holder.Text.MovementMethod = LinkMovementMethod.Instance;
                        holder.Text.LinksClickable = true;
                        holder.Text.AutoLinkMask = MatchOptions.All;
                        Linkify.AddLinks(holder.Text, MatchOptions.All);
                    }

                    // Shown to the owner or an administrator; Invisible rather than Gone keeps the
                    // button's space in the layout for everyone else.
                    holder.More.Visibility = (comment.IsOwner || _employee.Role == CSRole.Administrator) ? ViewStates.Visible : ViewStates.Invisible;
                    holder.More.SetOnClickListener(new OnClickListener((a) =>
                    {
                        PopupMenu menu = new PopupMenu(holder.ItemView.Context, holder.More);
                        menu.Inflate(Resource.Menu.comment_index_menu);

                        IMenuItem editItem = menu.Menu.FindItem(Resource.Id.action_edit);
                        editItem.SetTitle(LocalizedStrings.Edit);

                        IMenuItem deleteItem = menu.Menu.FindItem(Resource.Id.action_delete);
                        deleteItem.SetTitle(LocalizedStrings.Delete);

                        menu.MenuItemClick += (sender, e) =>
                        {
                            if (e.Item.ItemId == Resource.Id.action_edit)
                            {
                                // Edit and delete are reported as the strings "edit" and "delete"
                                // together with the comment id.
                                _onCommentOptionValueTapped.OnNext((comment.CommentId, "edit"));
                            }
                            else if (e.Item.ItemId == Resource.Id.action_delete)
                            {
                                _onCommentOptionValueTapped.OnNext((comment.CommentId, "delete"));
                            }
                        };

                        // Edit stays hidden unless the viewer owns the comment, so an
                        // administrator who is not the owner sees only Delete.
                        IMenuItem canEditMenu = menu.Menu.FindItem(Resource.Id.action_edit);
                        canEditMenu.SetVisible(comment.IsOwner);

                        menu.Show();
                    }));

                    // attachments
                    var imageFiles = new List<CommentAttachment>();
                    var nonImageFiles = new List<CommentAttachment>();

                    // Null entries, entries without an attachment and deleted ones are dropped,
                    // and the rest are ordered newest first by the attachment's creation date.
                    var sortedCommentAttachments = comment.Attachments
                        .EmptyIfNull()
                        .Where(a => a != null && a.Attachment != null && a.DateDeleted == null)
                        .OrderByDescending(a => a.Attachment.DateCreated);

                    foreach (var commentAttachment in sortedCommentAttachments)
                    {
                        if (commentAttachment?.Attachment != null)
                        {
                            if (commentAttachment.Attachment.Type == FileType.Image)
                            {
                                imageFiles.Add(commentAttachment);
                            }
                            else
                            {
                                nonImageFiles.Add(commentAttachment);
                            }
                        }
                    }

                    // Each bind builds new layout managers and adapters: images scroll
                    // horizontally, other files are listed vertically, and both report taps
                    // through the same attachment subject.
                    holder.ViewableFiles.SetLayoutManager(new LinearLayoutManager(_context, LinearLayoutManager.Horizontal, false));
                    holder.ViewableFiles.SetAdapter(new CommentIndexImageRecyclerAdapter(imageFiles, _onAttachmentTapped));

                    holder.NonViewableFiles.SetLayoutManager(new LinearLayoutManager(_context, LinearLayoutManager.Vertical, false));
                    holder.NonViewableFiles.SetAdapter(new CommentIndexFileRecyclerAdapter(nonImageFiles, _onAttachmentTapped));

                    // The notice shows only on the focused comment when the viewer is neither
                    // among its recipients nor following, and it replaces the text the holder set
                    // at creation.
                    if (_commentId != null
                        && _commentId == comment.CommentId
                        && !comment.RecipientEmployeeIds.Contains(_employee.EmployeeId)
                        && !_isFollowing)
                    {
                        holder.NotMentionedText.Text = LocalizedStrings.ThisCommentHasBeenUpdatedAndYourMentionWasRemoved;
                        holder.NotMentionedContainer.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        holder.NotMentionedContainer.Visibility = ViewStates.Gone;
                    }
                }
                else if (viewHolder is CommentIndexCommentDeletedRecyclerViewHolder deletedHolder)
                {
                    // Deleted rows show a fixed localized message in place of the author's name.
                    deletedHolder.Name.Text = LocalizedStrings.ThisCommentWasDeleted;
                }
            }
        }
    }
}
