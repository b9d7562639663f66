using System;
using Android.App;
using Android.Runtime;
using Autofac;
using VelraNia.FeatureFlags;
using VelraNia.FeatureFlags.Providers;
using VelraNia.Mobile.Core;

namespace VelraNia.Mobile.Droid
{
    [Application]
    public class MainApplication : Application
    {
        public static MainApplication Instance { get; private set; }

        public MainApplication()
        {
        }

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
            builder.RegisterInstance(new FeatureSetFactory<Mobile.Core.Features>(new EnabledByDefaultResolutionStrategy())
                .GetFeatureSetFromProvider(new JsonFeatureProvider("{}")));

            // Building the container activates the ServiceInjector (CoreModule)
            var container = builder.Build();
            new App(container);

            App.Instance.OnStart();
        }
    }
}
