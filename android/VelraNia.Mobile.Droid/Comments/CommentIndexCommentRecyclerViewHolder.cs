/*
 * Looks up the views of a full comment row once, when the row is created, and exposes them for the
 * adapter to fill on each bind. Container is the row root itself, used for the background colour.
 * The offline and not-mentioned labels get their localized text here; the adapter later toggles
 * their visibility and may swap the not-mentioned text.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Comments
{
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
            // A null view leaves every property null, and nothing is looked up.
            if (itemView != null)
            {
                Container = itemView;
                OfflineMessage = itemView.FindViewById<TextView>(Resource.Id.offlineMessage);
                Avatar = itemView.FindViewById<TextView>(Resource.Id.avatar);
                Name = itemView.FindViewById<TextView>(Resource.Id.name);
                Date = itemView.FindViewById<TextView>(Resource.Id.date);
                Text = itemView.FindViewById<TextView>(Resource.Id.text);
                // More is a TextView used as the options button; the adapter anchors the popup
                // menu to it.
                More = itemView.FindViewById<TextView>(Resource.Id.more);
                ViewableFiles = itemView.FindViewById<RecyclerView>(Resource.Id.viewable_files);
                NonViewableFiles = itemView.FindViewById<RecyclerView>(Resource.Id.non_viewable_files);
                NotMentionedContainer = itemView.FindViewById<View>(Resource.Id.notMentionedContainer);
                NotMentionedText = itemView.FindViewById<TextView>(Resource.Id.notMentionedText);

                OfflineMessage.Text = LocalizedStrings.OfflineCommentNotVisibleToOtherPeople;
                NotMentionedText.Text = LocalizedStrings.NotMentioned;
            }
        }
    }
}
