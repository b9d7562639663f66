/*
 * Registers with Autofac the Android attestation presenter and the fragment type behind each
 * attestation view interface, so shared UI code can resolve them by interface. The presenter
 * receives a Func<Activity> resolved from the container rather than an activity instance.
 */
using Autofac;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Views;

namespace VelraNia.Mobile.Droid.Attestation
{
    /// <summary>
    /// DI module to handle init of the attestation UI View classes
    /// </summary>
    public class AttestationModule : Module
    {
        // Provide DI
        protected override void Load(ContainerBuilder builder)
        {
            // Attestation presenter
            builder.Register((ctx, paramz) =>
                new AndroidQuestionPresenter(
                    ctx.Resolve<Mobile.Services.Attestation.IAttestationService>(),
                    ctx.Resolve<Mobile.Services.Mapping.IDomainMapper<Domain.Attestation.SurveyQuestion, UI.Attestation.Models.UIQuestion>>(),
                    ctx.Resolve<Mobile.Services.Mapping.IDomainMapper<Domain.Attestation.Response, UI.Attestation.Models.UserResponse>>(),
                    ctx.Resolve<UI.IViewFactory>(),
                    ctx.Resolve<Mobile.Services.DataPersistence.IKeyValueStore>(),
                    ctx.Resolve<System.Func<Android.App.Activity>>()
                )
            ).As<IQuestionPresenter>();

            // Each registration builds a new fragment per resolve. ExternallyOwned stops Autofac
            // from disposing them, leaving their lifetime to the Android fragment manager that
            // hosts them.
            builder.Register(ctx => new QuestionContainerFragment()).As<IQuestionContainerView>().ExternallyOwned();
            // PushQuestionView casts the view to QuestionFragment, so IQuestionView must resolve
            // to this type.
            builder.Register(ctx => new QuestionFragment()).As<IQuestionView>().ExternallyOwned();
            builder.Register(ctx => new SingleSelectResponseFragment()).As<ISingleSelectAnswerView>().ExternallyOwned();
            builder.Register(ctx => new TextResponseFragment()).As<ITextAnswerView>().ExternallyOwned();
            // Whatever is registered here must derive from AndroidX DialogFragment, or
            // AndroidQuestionPresenter.PresentFirstTimeView faults the response target.
            builder.Register(ctx => new FirstTimeFragment()).As<IFirstTimeView>().ExternallyOwned();
        }
    }
}
