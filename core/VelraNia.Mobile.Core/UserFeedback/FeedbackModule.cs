/*
 * Registers FeedbackService for IFeedbackService. There is no SingleInstance, so each resolve
 * builds a new instance over the key-value store, which holds all its state.
 */
using Autofac;
using VelraNia.Mobile.Core.UserFeedback;
using VelraNia.Mobile.Services.UserFeedback;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Core.UserFeedback
{
    public class FeedbackModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new FeedbackService(ctx.Resolve<Services.DataPersistence.IKeyValueStore>()))
                   .As<IFeedbackService>();
        }
    }
}
