/*
 * Registers the attestation presenter and its Android views with the Autofac container. The
 * presenter is built from services resolved from the same container. Each view registration
 * constructs a new fragment and exposes it only through its view interface. The fragments are
 * marked externally owned, so the container does not dispose them and their lifetime follows the
 * Android fragment manager that hosts them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Autofac;
using AndroidX.Fragment.App;
using Autofac.Core;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;

namespace VelraNia.Support.Droid.Attestation
{
    public class AttestationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The parameters passed at resolve time are ignored; every dependency comes from the
            // container context.
            builder.Register<AndroidQuestionPresenter>((IComponentContext ctx, IEnumerable<Parameter> paramz) =>
            {
                var attestationService = ctx.Resolve<IAttestationService>();
                var questionMapper = ctx.Resolve<IDomainMapper<SurveyQuestion, UIQuestion>>();
                var responseMapper = ctx.Resolve<IDomainMapper<Response, UserResponse>>();
                var viewFactory = ctx.Resolve<IViewFactory>();
                var reportingService = ctx.Resolve<ReportingService>();
                var keyValueStore = ctx.Resolve<IKeyValueStore>();
                // Resolved as a factory rather than as an Activity, so the presenter gets the
                // activity when it calls the delegate instead of one captured at construction.
                var activityProvider = ctx.Resolve<Func<Activity>>();
                return new AndroidQuestionPresenter(attestationService, questionMapper, responseMapper,
                    viewFactory, reportingService, keyValueStore, activityProvider);
            })
                .As<IQuestionPresenter>();

            builder.Register<QuestionContainerFragment>((IComponentContext ctx) =>
            {
                return new QuestionContainerFragment();
            })
                .As<IQuestionContainerView>()
                .ExternallyOwned();
            
            builder.Register<QuestionFragment>((IComponentContext ctx) =>
            {
                return new QuestionFragment();
            })
                .As<IQuestionView>()
                .ExternallyOwned();
            
            builder.Register<SingleSelectResponseFragment>((IComponentContext ctx) =>
            {
                return new SingleSelectResponseFragment();
            })
                .As<ISingleSelectAnswerView>()
                .ExternallyOwned();
            
            builder.Register<TextResponseFragment>((IComponentContext ctx) =>
            {
                return new TextResponseFragment();
            })
                .As<ITextAnswerView>()
                .ExternallyOwned();
            
            builder.Register<FirstTimeFragment>((IComponentContext ctx) =>
            {
                return new FirstTimeFragment();
            })
                .As<IFirstTimeView>()
                .ExternallyOwned();
        }
    }
}
