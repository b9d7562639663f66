/*
 * Autofac module that binds each of eighteen web API interfaces to a mock class from the MockApi
 * namespaces, each built with a parameterless constructor. Loading the module into a
 * ContainerBuilder adds all of these bindings in one step, so any consumer that resolves one of
 * these interfaces from the container receives the mock.
 */
using Autofac;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.WebApi.MockApi;
using VelraNia.Mobile.WebApi.MockApi.Auth;
using VelraNia.Mobile.WebApi.MockApi.ClockEvents;
using VelraNia.Mobile.WebApi.MockApi.Customers;
using VelraNia.Mobile.WebApi.MockApi.Employee;
using VelraNia.Mobile.WebApi.MockApi.Feedback;
using VelraNia.Mobile.WebApi.MockApi.Job;
using VelraNia.Mobile.WebApi.MockApi.Registration;
using VelraNia.Mobile.WebApi.MockApi.Reminders;
using VelraNia.Mobile.WebApi.MockApi.Schedule;
using VelraNia.Mobile.WebApi.MockApi.Storage;
using VelraNia.Mobile.WebApi.MockApi.TaskCode;
using VelraNia.Mobile.WebApi.MockApi.TimeOff;
using VelraNia.Mobile.WebApi.MockApi.TimeSheet;

namespace VelraNia.Mobile.Core
{
    public class MockedWebAPIModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is given, so Autofac's default applies and each resolve creates a new
            // mock; state held by one mock instance is not shared between consumers. If another
            // module also registers these interfaces, Autofac resolves whichever registration came
            // last.
            builder.Register(ctx => new MockAttestationApi()).As<IAttestationApi>();
            builder.Register(ctx => new MockAuthApi()).As<IAuthApi>();
            builder.Register(ctx => new MockClockEventApi()).As<IClockEventApi>();
            builder.Register(ctx => new MockClockEventSyncApi()).As<IClockEventSyncApi>();
            builder.Register(ctx => new MockEmployeeApi()).As<IEmployeeApi>();
            builder.Register(ctx => new MockJobApi()).As<IJobApi>();
            builder.Register(ctx => new MockCustomerApi()).As<ICustomerApi>();          
            // The schedule mock is exposed as IScheduleEventApi, whose name differs from the
            // mock's.
            builder.Register(ctx => new MockScheduleApi()).As<IScheduleEventApi>();
            builder.Register(ctx => new MockStorageApi()).As<IStorageApi>();
            builder.Register(ctx => new MockTaskApi()).As<ITaskApi>();
            builder.Register(ctx => new MockTimeOffApi()).As<ITimeOffApi>();
            builder.Register(ctx => new MockTimeSheetApi()).As<ITimeSheetApi>();
            builder.Register(ctx => new MockFeedbackApi()).As<IFeedbackApi>();
            builder.Register(ctx => new MockFeedbackScoreApi()).As<IFeedbackScoreApi>();
            builder.Register(ctx => new MockVersionApi()).As<IVersionApi>();
            builder.Register(ctx => new MockGroupApi()).As<IGroupApi>();
            builder.Register(ctx => new MockRegistrationApi()).As<IRegistrationApi>();
            builder.Register(ctx => new MockRemindersApi()).As<IRemindersApi>();
        }
    }
}
