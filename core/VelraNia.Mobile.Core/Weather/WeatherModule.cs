/*
 * Registers a WeatherService built from ConfigurationLoader's WeatherRoute. With no lifetime set,
 * Autofac builds a new one on each resolve.
 */
using Autofac;
using VelraNia.Mobile.Weather;

namespace VelraNia.Mobile.Core.Weather
{
    internal class WeatherModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .Register(ctx => new WeatherService(ctx.Resolve<ConfigurationLoader>().WeatherRoute))
                .As<IWeatherService>()
                .AsSelf();
        }
    }
}
