/*
 * Binds a list of comments into a RecyclerView and chooses a full comment cell or a deleted
 * placeholder cell for each row. Comments are held in a dictionary keyed by their position in the
 * input sequence, so lookups by position are dictionary reads. Taps on an avatar, a mention, an
 * attachment or an edit or delete menu entry are not handled here; they are pushed into Subjects
 * passed to the constructor for the owner to subscribe to. Each bound comment cell also builds
 * nested adapters that show image attachments horizontally and other files vertically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Storage;
using VelraNia.Support.Droid.Common;
using Square.Picasso;
using Context = Android.Content.Context;
using static VelraNia.Mobile.Extensions.EnumExtensions;
using System.Reactive.Subjects;
using static VelraNia.Mobile.Droid.Common.Utils;

namespace VelraNia.Support.Droid.Comments
{
    public class CommentIndexCommentRecycleAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// View type codes returned by GetItemViewType and checked in OnCreateViewHolder; any value
        /// other than CELL_ACTIVE gets the deleted layout.
        /// </summary>
        private static int CELL_ACTIVE = 1;
        private static int CELL_DELETED = 2;
        private readonly Subject<int> _onAvatarTapped;
        private readonly Subject<int> _onCommentOptionTapped;
        private readonly Subject<(int commentId, int mentionedEmployeeId)> _onMentionTapped;
        private readonly Subject<(int commentId, string command)> _onCommentOptionValueTapped;
        private readonly Subject<Guid> _onAttachmentTapped;

        private Context _context;
        private int? _commentId; // comment id used for highlighting and checking recipients list
        private Employee _employee;
        private bool _isFollowing;
        public override int ItemCount => _comments.Count;

        /// <summary>
        /// Keyed 0 to n-1 in input order, so ItemCount and the valid positions always match.
        /// </summary>
        private Dictionary<int, Comment> _comments = new Dictionary<int, Comment>();

        public CommentIndexCommentRecycleAdapter(Context context, IEnumerable<Comment> data, Employee employee, int? commentId, bool isFollowing,
            Subject<int> onAvatarTapped,
            Subject<int> onCommentOptionTapped,
            Subject<(int commentId, string command)> onCommentOptionValueTapped,
            Subject<(int commentId, int mentionedEmployeeId)> onMentionTapped,
            Subject<Guid> onAttachmentTapped)
        {
            {
                var i = 0;
                _context = context;
                // The key selector captures the counter i and increments it once per element as
                // ToDictionary enumerates in order. For example, three comments get keys 0, 1 and
                // 2, and null or empty data gives an empty dictionary.
                _comments = !data.IsNullOrEmpty() ? data.ToDictionary(_ => i++) : new Dictionary<int, Comment>();
            }

            _employee = employee;
            _commentId = commentId;
            _isFollowing = isFollowing;
            _onAvatarTapped = onAvatarTapped;
            _onCommentOptionTapped = onCommentOptionTapped;
            _onCommentOptionValueTapped = onCommentOptionValueTapped;
            _onMentionTapped = onMentionTapped;
            _onAttachmentTapped = onAttachmentTapped;
        }

        /// <summary>
        /// A row counts as active only when its comment exists and has no DateDeleted; null
        /// comments, deleted ones and out-of-range positions all get the deleted cell type.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position >= 0 && position < ItemCount)
            {
                var comment = _comments[position];
                if (comment != null && !comment.DateDeleted.HasValue)
                    return CELL_ACTIVE;
            }
            return CELL_DELETED;
        }
        
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Equals compares the int values here, so every view type other than CELL_ACTIVE,
            // including unknown ones, inflates the deleted layout.
            if (CELL_ACTIVE.Equals(viewType))
            {
                var cell = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_comment_index_comment_cell, parent, false);
                return new CommentIndexCommentRecyclerViewHolder(cell);
            }
            else
            {
                var cell = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_comment_index_deleted_cell, parent, false);
                return new CommentIndexCommentDeletedRecyclerViewHolder(cell);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            CommentIndexCommentRecyclerViewHolder commentIndexCommentRecyclerViewHolder;
            CommentIndexCommentDeletedRecyclerViewHolder commentIndexCommentDeletedRecyclerViewHolder;

            if (position >= 0 && position < ItemCount)
            {
                // The holder's type, not the comment, decides which branch binds it; a holder of
                // neither type is left as it is.
                if ((commentIndexCommentRecyclerViewHolder = viewHolder as CommentIndexCommentRecyclerViewHolder) == null)
                {
                    if ((commentIndexCommentDeletedRecyclerViewHolder = viewHolder as CommentIndexCommentDeletedRecyclerViewHolder) == null)
                        return;

                    commentIndexCommentDeletedRecyclerViewHolder.Name.Text = "This comment was deleted";
                }
                else
                {
                    var comment = _comments[position];
                    // The comment matching _commentId is highlighted light blue; otherwise synced
                    // comments get warm white and unsynced ones gray. Both branches set a colour
                    // because holders are recycled, so no earlier highlight carries over to
                    // another comment.
                    if (_commentId.HasValue && _commentId == comment.CommentId)
                        commentIndexCommentRecyclerViewHolder.Container.SetBackgroundColor(GetResourceColor(_context, Resource.Color.light_blue));
                    else
                        commentIndexCommentRecyclerViewHolder.Container.SetBackgroundColor(comment.IsSynced ? GetResourceColor(_context, Resource.Color.warm_white) : GetResourceColor(_context, Resource.Color.gray_10));
                    // The offline notice is shown only while the comment has not been synced.
                    commentIndexCommentRecyclerViewHolder.OfflineMessage.Visibility = comment.IsSynced ? ViewStates.Gone : ViewStates.Visible;
                    commentIndexCommentRecyclerViewHolder.Avatar.Text = comment.EmployeeAvatar;

                    // Mutate gives this avatar its own drawable state, so the tint does not spread
                    // to other views that share the background. When there is no colour the tint
                    // is cleared, so a recycled holder drops the previous comment's colour. The
                    // cast expects the avatar background to be a GradientDrawable.
                    if (!string.IsNullOrEmpty(comment.EmployeeColor))
                        ((GradientDrawable) commentIndexCommentRecyclerViewHolder.Avatar.Background.Mutate()).SetTint((int) Color.ParseColor(comment.EmployeeColor));
                    else
                        commentIndexCommentRecyclerViewHolder.Avatar.Background.Mutate().SetTintList(null);

                    // A new listener is set on every bind and replaces the one from the holder's
                    // previous comment, so a tap always reports this comment's EmployeeId.
                    commentIndexCommentRecyclerViewHolder.Avatar.SetOnClickListener(new OnClickListener(_ => _onAvatarTapped.OnNext(comment.EmployeeId)));
                    commentIndexCommentRecyclerViewHolder.Name.Text = comment.EmployeeName;
                    commentIndexCommentRecyclerViewHolder.Date.Text = comment.DateCreatedText;

                    // The text is built from the message parts using the current employee's id and
                    // the mention subject. The spannable result is then made clickable and
                    // linkified for every link kind Linkify recognizes.
                    if(comment.MessageParts != null)
                    {
                        var message = CommentHelper.GetMessageText(commentIndexCommentRecyclerViewHolder.ItemView.Context, _employee.EmployeeId, comment, _onMentionTapped);
                        commentIndexCommentRecyclerViewHolder.Text.SetText(message, TextView.BufferType.Spannable);
                        commentIndexCommentRecyclerViewHolder.Text.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                        commentIndexCommentRecyclerViewHolder.Text.LinksClickable = true;
                        commentIndexCommentRecyclerViewHolder.Text.AutoLinkMask = Android.Text.Util.MatchOptions.All;
                        Android.Text.Util.Linkify.AddLinks(commentIndexCommentRecyclerViewHolder.Text, Android.Text.Util.MatchOptions.All);
                    }

                    // The options button shows for the comment's owner or for a manager; Invisible
                    // rather than Gone keeps its space in the row.
                    commentIndexCommentRecyclerViewHolder.More.Visibility = comment.IsOwner || _employee.Role.Equals(CSRole.Managers) ? ViewStates.Visible : ViewStates.Invisible;
                    // The popup is built fresh on each tap and reports the chosen entry as the
                    // comment id with the command "edit" or "delete". The edit entry is hidden
                    // unless the current employee owns the comment.
                    commentIndexCommentRecyclerViewHolder.More.SetOnClickListener(new OnClickListener(_ =>
                    {
                        var popup = new PopupMenu(commentIndexCommentRecyclerViewHolder.ItemView.Context, commentIndexCommentRecyclerViewHolder.More);
                        popup.Inflate(Resource.Menu.toolbar_comment_options);
                        popup.MenuItemClick += (sender, e) =>
                        {
                            if (e.Item.ItemId == Resource.Id.toolbar_comment_options_edit)
                                _onCommentOptionValueTapped.OnNext((comment.CommentId, "edit"));
                            else if (e.Item.ItemId == Resource.Id.toolbar_comment_options_delete)
                                _onCommentOptionValueTapped.OnNext((comment.CommentId, "delete"));
                        };
                        popup.Menu.FindItem(Resource.Id.toolbar_comment_options_edit).SetVisible(comment.IsOwner);
                        popup.Show();
                    }));

                    var viewableFiles = new List<CommentAttachment>();
                    var nonViewableFiles = new List<CommentAttachment>();

                    // Attachments are filtered to non-null, non-deleted entries that have a file
                    // and are ordered newest first. Images go to the horizontal strip and every
                    // other type goes to the vertical file list. For example, one PDF and two
                    // images give a strip of two images, newest first, plus one file row.
                    foreach (var attachment in comment.Attachments.EmptyIfNull().Where(a => a != null && a.Attachment != null && !a.DateDeleted.HasValue).OrderByDescending(a => a.Attachment.DateCreated))
                        if(attachment?.Attachment != null)
                            if (attachment.Attachment.Type == FileContentType.FileType.Image)
                                viewableFiles.Add(attachment);
                            else
                                nonViewableFiles.Add(attachment);

                    // New layout managers and adapters are set on every bind, so the nested lists
                    // of a recycled holder show only this comment's attachments.
                    commentIndexCommentRecyclerViewHolder.ViewableFiles.SetLayoutManager(new LinearLayoutManager(_context, RecyclerView.Horizontal, false));
                    commentIndexCommentRecyclerViewHolder.ViewableFiles.SetAdapter(new CommentIndexImageRecyclerAdapter(viewableFiles, _onAttachmentTapped));
                    commentIndexCommentRecyclerViewHolder.NonViewableFiles.SetLayoutManager(new LinearLayoutManager(_context, RecyclerView.Vertical, false));
                    commentIndexCommentRecyclerViewHolder.NonViewableFiles.SetAdapter(new CommentIndexFileRecyclerAdapter(nonViewableFiles, _onAttachmentTapped));

                    // The removed-mention notice appears only on the highlighted comment, when the
                    // current employee is no longer among its recipients and _isFollowing is
                    // false. In every other case it is hidden, which also resets recycled holders.
                    if (_commentId.HasValue && _commentId.Value == comment.CommentId && !comment.RecipientEmployeeIds.Contains(_employee.EmployeeId) && !_isFollowing)
                    {
                        commentIndexCommentRecyclerViewHolder.NotMentionedText.Text = "This comment has been updated and your mention was removed";
                        commentIndexCommentRecyclerViewHolder.NotMentionedContainer.Visibility = ViewStates.Visible;
                    }
                    else
                        commentIndexCommentRecyclerViewHolder.NotMentionedContainer.Visibility = ViewStates.Gone;
                }
            }
        }
    }

    /// <summary>
    /// Looks up each child view once when the holder is created so that binding does not search the
    /// view tree. Container is the whole item view, so the background colour set while binding
    /// fills the entire row.
    /// </summary>
    public class CommentIndexCommentRecyclerViewHolder : RecyclerView.ViewHolder
    {
        public View Container { get; }
        public TextView OfflineMessage { get; }
        public TextView Avatar { get; }
        public TextView Name { get; }
        public TextView Date { get; }
        public TextView Text { get; }
        public TextView More { get; }
        public RecyclerView ViewableFiles { get; }
        public RecyclerView NonViewableFiles { get; }
        public View NotMentionedContainer { get; }
        public TextView NotMentionedText { get; }

        public CommentIndexCommentRecyclerViewHolder(View itemView) : base(itemView)
        {
            if (itemView != null)
            {
                Container = itemView;
                OfflineMessage = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_comment_offline_message);
                Avatar = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_comment_cell_avatar);
                Name = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_comment_cell_name);
                Date = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_comment_cell_date);
                Text = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_comment_cell_text);
                More = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_comment_cell_more);
                ViewableFiles = itemView.FindViewById<RecyclerView>(Resource.Id.item_comment_index_viewable_filelist);
                NonViewableFiles = itemView.FindViewById<RecyclerView>(Resource.Id.item_comment_index_nonviewable_filelist);
                NotMentionedContainer = itemView.FindViewById<View>(Resource.Id.item_comment_index_comment_not_mentioned_container);
                NotMentionedText = itemView.FindViewById<TextView>(Resource.Id.item_comment_index_comment_not_mentioned_name);
            }
        }
    }
}
