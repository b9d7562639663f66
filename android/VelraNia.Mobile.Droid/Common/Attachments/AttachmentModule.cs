/*
 * Registers the attachment index and details fragments under their view interfaces;
 * ExternallyOwned means Autofac never disposes them.
 */
using Autofac;
using VelraNia.Mobile.UI.Attachments;

namespace VelraNia.Mobile.Droid.Common.Attachments
{
	public class AttachmentModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<AttachmentIndexFragment>().As<IAttachmentIndexView>().ExternallyOwned();
			builder.RegisterType<AttachmentDetailsFragment>().As<IAttachmentDetailsView>().ExternallyOwned();
		}
	}
}
