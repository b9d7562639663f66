/*
 * Registers four Android fragment types with Autofac against their view interfaces.
 */
using Autofac;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.Droid.Customer;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommunicationModule : Module
    {
        /// <summary>
        /// ExternallyOwned stops Autofac from disposing these fragments, leaving their lifetime to
        /// Android; by default each resolve creates a new instance.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<CommunicationIndexFragment>()
                .As<ICommunicationIndexView>()
                .ExternallyOwned();
            
            builder
                .RegisterType<CommentIndexFragment>()
                .As<ICommentIndexView>()
                .ExternallyOwned();
            
            builder
                .RegisterType<CommentAttachmentIndexFragment>()
                .As<ICommentAttachmentIndexView>()
                .ExternallyOwned();
            
            builder
                .RegisterType<ContactListFragment>()
                .As<IContactsListView>()
                .ExternallyOwned();
        }
    }
}
