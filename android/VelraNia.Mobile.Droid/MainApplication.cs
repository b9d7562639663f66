using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using Autofac;
using Autofac.Features.AttributeFilters;
using VelraNia.FeatureFlags;
using VelraNia.FeatureFlags.Providers;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Droid
{
    /// <summary>
    /// Android creates this object once per process and calls OnCreate before any activity, service
    /// or receiver starts.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        /// <summary>
        /// Stays null until OnCreate runs.
        /// </summary>
        public static MainApplication Instance { get; private set; }

        public MainApplication()
        {
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; Java-created subclasses need this
        /// (IntPtr, JniHandleOwnership) constructor.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Instance = this;

            var installation = new AndroidInstallation();
            var builder = ContainerBootstrap.CreateBuilder(installation.PlatformAssemblies);

            builder.RegisterInstance(installation).As<PlatformInstallation>();
            builder.RegisterInstance(new PlatformInfo(installation.OS, installation.AppVersion, installation.OSVersion, installation.DeviceModel, installation.AppName));
            // Distinct keeps an assembly listed twice from being scanned twice, which would
            // register every handler twice and run OnInitialize twice.
            builder.RegisterAssemblyTypes(installation.PlatformAssemblies.Distinct().ToArray())
                .AssignableTo<ApplicationHandler>()
                .As<ApplicationHandler>()
                .WithAttributeFiltering()
                .SingleInstance();
            // The lambda runs at resolve time, not here, so App.Instance is read only when
            // something resolves App.
            builder.Register(ctx => App.Instance).AsSelf();
            builder.Register(ctx => new ReportingService(ctx.Resolve<IReportingTransport>())).AsSelf();
            builder.RegisterInstance(new FeatureSetFactory<Mobile.Core.Features>(new EnabledByDefaultResolutionStrategy())
                .GetFeatureSetFromProvider(new JsonFeatureProvider("{ \"Invoicing\": \"Disabled\" }")));
            builder.RegisterModule<AndroidModule>();

            // Building the container activates the ServiceInjector (CoreModule)
            var container = builder.Build();
            new App(container);

            // Handlers run only after App exists and get the built container. SingleInstance means
            // each one is created once.
            foreach (var handler in container.Resolve<IEnumerable<ApplicationHandler>>())
            {
                handler.OnInitialize(container);
            }

            // Runs last, after every handler has initialised.
            App.Instance.OnStart();
        }
    }
}
