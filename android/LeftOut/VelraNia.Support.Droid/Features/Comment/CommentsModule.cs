/*
 * Registers the comment fragments under their view interfaces with Autofac as ExternallyOwned, so
 * the container never disposes them and Android's fragment handling keeps their lifetime.
 */
using Autofac;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Support.Droid.Comments;

namespace VelraNia.Support.Droid.Features.Comment {
    public class CommentsModule : Module {
        protected override void Load(ContainerBuilder builder) {
            builder.RegisterType<AddEditCommentFragment>().As<IAddEditCommentView>().ExternallyOwned();

            // Employee list related
            builder.RegisterType<MentionListViewFragment>().As<IMentionListView>().ExternallyOwned();
            builder.RegisterType<CommentIndexMentionDetailsFragment>().As<IMentionDetailsView>().ExternallyOwned();
        }
    }
}
