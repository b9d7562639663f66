/*
 * Wires the attestation feature into the Autofac container: domain mappers, data access objects
 * and the attestation service are each registered as a factory lambda that resolves its
 * dependencies only when the component is requested. Because resolution happens at request time,
 * the order of registrations inside Load does not matter. None of these registrations is marked
 * SingleInstance, so each resolve builds a new object.
 */
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Models.Attestation;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Core.Attestation
{
    public class AttestationModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new SurveyQuestionDomainMapper())
                .As<IDomainMapper<SurveyQuestion, SurveyQuestionModel>>();

            // The survey mapper takes the survey-question mapper registered above as a constructor
            // argument, so resolving IDomainMapper<Survey, SurveyModel> also needs that
            // registration to resolve.
            builder.Register(ctx => new SurveyDomainMapper(ctx.Resolve<IDomainMapper<SurveyQuestion, SurveyQuestionModel>>()))
                .As<IDomainMapper<Survey, SurveyModel>>();

            builder.Register(ctx => new ChoiceDomainMapper())
                .As<IDomainMapper<Choice, ChoiceModel>>();

            // Same composition as the survey mapper: the question mapper is built around the
            // choice mapper.
            builder.Register(ctx => new QuestionDomainMapper(ctx.Resolve<IDomainMapper<Choice, ChoiceModel>>()))
                .As<IDomainMapper<Question, QuestionModel>>();

            builder.Register(ctx => new QuestionDataAccess(ctx.Resolve<IVelraNiaDatabase>(), ctx.Resolve<IDataAccess<Choice>>()))
                .As<IDataAccess<Question>>();

            // Data access forms a chain: survey needs survey-question, which needs question, which
            // needs choice, so resolving IDataAccess<Survey> builds the whole chain anew each
            // time.
            builder.Register(ctx => new SurveyQuestionDataAccess(ctx.Resolve<IVelraNiaDatabase>(), ctx.Resolve<IDataAccess<Question>>()))
                .As<IDataAccess<SurveyQuestion>>();

            builder.Register(ctx => new SurveyDataAccess(ctx.Resolve<IVelraNiaDatabase>(), ctx.Resolve<IDataAccess<Group>>(), ctx.Resolve<IDataAccess<Job>>(),
                ctx.Resolve<IDataAccess<SurveyGroupLink>>(), ctx.Resolve<IDataAccess<SurveyJobLink>>(), ctx.Resolve<IDataAccess<SurveyQuestion>>()))
                .As<IDataAccess<Survey>>();

            // The service receives eleven data access objects, the survey and question mappers and
            // the reporting service; each is transient here, so all are rebuilt whenever
            // IAttestationService is resolved.
            builder.Register(ctx => new AttestationService(ctx.Resolve<IDataAccess<SurveyGroupLink>>(), ctx.Resolve<IDataAccess<SurveyJobLink>>(),
                ctx.Resolve<IDataAccess<Survey>>(), ctx.Resolve<IDataAccess<Question>>(), ctx.Resolve<IDataAccess<EmployeeGroup>>(), ctx.Resolve<IDataAccess<ClockEvent>>(),
                ctx.Resolve<IDataAccess<SurveyQuestion>>(), ctx.Resolve<IDataAccess<Choice>>(), ctx.Resolve<IDataAccess<Response>>(), ctx.Resolve<IDataAccess<Group>>(),
                ctx.Resolve<IDataAccess<Job>>(), ctx.Resolve<IDomainMapper<Survey, SurveyModel>>(), ctx.Resolve<IDomainMapper<Question, QuestionModel>>(), ctx.Resolve<IReportingService>()))
                .As<IAttestationService>();
        }
    }
}
