/*
 * Registers the comment screens with Autofac, mapping each view interface to a newly created
 * fragment per resolve.
 */
using Autofac;
using VelraNia.Mobile.Droid.Comments;
using VelraNia.Mobile.UI.Comments;

namespace VelraNia.Mobile.Droid.Features.Comments
{
    public class CommentsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned keeps Autofac from disposing fragments, so their lifetime stays with
            // Android's fragment manager.
            builder.Register(ctx => new AddEditCommentFragment())
                .As<IAddEditCommentView>()
                .ExternallyOwned();

            builder.Register(ctx => new MentionListViewFragment())
                .As<IMentionListView>()
                .ExternallyOwned();

            builder.Register(ctx => new CommentIndexMentionDetailsFragment())
                .As<IMentionDetailsView>()
                .ExternallyOwned();
        }
    }
}
