/*
 * Registers the time-clock and announcement services with Autofac for their interfaces. Both are
 * marked AutoActivate and SingleInstance, so each is built once when the container is built rather
 * than on first resolve. Each factory resolves its dependencies from the context and passes them
 * straight to a constructor.
 */
using Autofac;
using VelraNia.Mobile.Core.TimeTracking;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Core.TimeTracking
{
    public class TimeTrackingModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx =>
                  {
                      var kvs = ctx.Resolve<IKeyValueStore>();
                      var da = ctx.Resolve<IDataAccess<Domain.ClockEvent>>();
                      var dr = ctx.Resolve<IDataAccess<Domain.ClockEventRecord>>();
                      var dfa = ctx.Resolve<IDataAccess<Domain.ClockEventFaceAttachment>>();
                      var amd = ctx.Resolve<ApplicationMessageDispatcher>();
                      var rs = ctx.Resolve<IReportingService>();
                      var es = ctx.Resolve<IEmployeeService>();
                      var js = ctx.Resolve<IJobService>();
                      // Resolved as a factory, so TimeClock can obtain the user each time it
                      // invokes it rather than capturing one user at registration.
                      var cp = ctx.Resolve<System.Func<Domain.Authentication.User>>();
                      var pnv = ctx.Resolve<IPushObjectEventNotification>();
                      var lg = ctx.Resolve<Serilog.ILogger>();

                      return new TimeClock(kvs, da, dr, dfa, amd, rs, es, js, lg, cp, pnv);
                  }).As<ITimeClock>()
                    .AutoActivate()
                    .SingleInstance();

            builder.Register(ctx =>
                  {
                      // The announcement API and key-value store come from other registrations and
                      // must exist when the container is built, because this service is
                      // auto-activated.
                      var api = ctx.Resolve<WebApi.ClockEvent.IAnnouncementApi>();
                      var kvs = ctx.Resolve<IKeyValueStore>();

                      return new AnnouncementService(api, kvs);
                  }).As<IAnnouncementService>()
                  .AutoActivate()
                  .SingleInstance();
        }
    }
}
