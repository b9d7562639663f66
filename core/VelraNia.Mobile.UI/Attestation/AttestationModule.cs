/*
 * Registers the attestation question flow with an Autofac container. It registers mappers between
 * attestation domain types and UI models, a helper built from presenter, reporting and clock
 * services, and view drivers for the question container, single questions, text answers,
 * single-select answers and the first-time screen. Each driver registration takes its view and
 * services from the container and its per-screen data from a typed parameter that the caller
 * supplies at resolve time. ChoiceDomainUIMapper converts choices to and from single-select items
 * field by field.
 */
using Autofac;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Drivers;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Helpers;
using AttestationDomain = VelraNia.Mobile.Domain.Attestation;

namespace VelraNia.Mobile.UI.Attestation
{
    public class AttestationModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new ResponseDomainUIMapper())
                .As<IDomainMapper<AttestationDomain.Response, Models.UserResponse>>();

            builder.Register(ctx => new ChoiceDomainUIMapper())
                .As<IDomainMapper<Choice, SingleSelectItem>>();

            // The question mapper gets the choice mapper from the container, so the choice mapper
            // registration above must be present for this resolve to succeed.
            builder.Register(ctx => new SurveyQuestionDomainUIMapper(ctx.Resolve<IDomainMapper<AttestationDomain.Choice, SingleSelectItem>>()))
                .As<IDomainMapper<SurveyQuestion, UIQuestion>>();

            builder.Register(ctx =>
            {
                var questionPresenter = ctx.Resolve<IQuestionPresenter>();
                var reportingService = ctx.Resolve<IReportingService>();
                var timeClock = ctx.Resolve<ITimeClock>();
                return new AttestationHelper(questionPresenter, reportingService, timeClock);
            }).As<IAttestationHelper>();

            // Drivers are externally owned, so the container never disposes them and whoever
            // resolves a driver is responsible for its cleanup.
            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IQuestionContainerView>();
                var viewFactory = ctx.Resolve<IViewFactory>();
                var reportingService = ctx.Resolve<IReportingService>();
                var user = ctx.Resolve<Domain.Authentication.User>();
                // A QuestionContainerParams instance must be passed when resolving; its Target,
                // Questions and Switching values go straight to the driver.
                var p = paramz.TypedAs<QuestionContainerParams>();
                return new QuestionContainerViewDriver(view, p.Target, viewFactory, reportingService, user, p.Questions, p.Switching);
            }).As<ViewDriver<IQuestionContainerView>>()
              .ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IQuestionView>();
                var p = paramz.TypedAs<QuestionViewParams>();
                var viewFactory = ctx.Resolve<IViewFactory>();
                return new QuestionViewDriver(view, p.Question, p.CurrentResponse, p.Observer, viewFactory);
            }).As<ViewDriver<IQuestionView>>()
              .ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<ITextAnswerView>();
                var p = paramz.TypedAs<TextAnswerViewParams>();
                return new TextAnswerViewDriver(view, p.CurrentAnswer);
            }).As<ViewDriver<ITextAnswerView>>()
               .ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<ISingleSelectAnswerView>();
                var p = paramz.TypedAs<SingleSelectAnswerViewParams>();
                return new SingleSelectAnswerViewDriver(view, p.Items);
            }).As<ViewDriver<ISingleSelectAnswerView>>()
               .ExternallyOwned();

			// The first-time driver needs only its view, so any parameters passed at resolve time
			// are ignored.
			builder.Register((ctx, paramz) => new FirstTimeViewDriver(ctx.Resolve<IFirstTimeView>()))
			   .As<ViewDriver<IFirstTimeView>>()
			   .ExternallyOwned();
        }
	}

    public class ChoiceDomainUIMapper : IDomainMapper<AttestationDomain.Choice, SingleSelectItem>
    {
        /// <summary>
        /// As an explicit interface implementation, this mapping is reachable only through an
        /// IDomainMapper reference; Ordinal on the item becomes Order on the choice.
        /// </summary>
        AttestationDomain.Choice IDomainMapper<AttestationDomain.Choice, SingleSelectItem>.MapToEntity(SingleSelectItem model)
        {
            return new AttestationDomain.Choice
            {
                Id = model.Id,
                DisplayText = model.DisplayText,
                Order = model.Ordinal,
                QuestionId = model.QuestionId
            };
        }

        /// <summary>
        /// The arguments are positional (id, question id, text, order), so a choice with Order 2
        /// becomes an item with Ordinal 2 and maps back to Order 2.
        /// </summary>
        SingleSelectItem IDomainMapper<AttestationDomain.Choice, SingleSelectItem>.MapToModel(Domain.Attestation.Choice entity)
        {
            return new SingleSelectItem(entity.Id, entity.QuestionId, entity.DisplayText, entity.Order);
        }
    }
}
