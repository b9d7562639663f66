/*
 * Registers the reminder screens' view drivers and the reminder validator with an Autofac
 * container builder. The trigger drivers take their trigger as a runtime parameter, and the edit
 * driver is given Func factories for them. Autofac builds each such Func, passing its argument as
 * a TypedParameter. Every driver here is externally owned, so the container never disposes it.
 */
using System.Linq;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Drivers;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;
using Autofac;

namespace VelraNia.Mobile.UI.Reminders
{
    public class RemindersModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ViewDrivers

            builder.Register((ctx, paramz) => new ActionBasedTriggerViewDriver(
                   ctx.Resolve<IActionBasedTriggerView>(),
                   ctx.Resolve<IReportingService>(),
                   paramz.TypedAs<Domain.Reminders.BehaviorTrigger>()))
                .AsSelf()
                .ExternallyOwned();


            // Built from the behavior and calendar trigger validators, so a reminder's trigger is
            // checked by whichever validator matches its type.
            builder.Register(ctx => new Validation.ReminderValidator(
                    ctx.Resolve<Validation.IValidator<Domain.Reminders.BehaviorTrigger>>(),
                    ctx.Resolve<Validation.IValidator<Domain.Reminders.CalendarTrigger>>()))
                .As<Validation.IValidator<Domain.Reminders.Reminder>>();

            builder.Register(ctx => new ReminderIndexViewDriver(
                    ctx.Resolve<IReminderIndexView>(),
                    ctx.Resolve<Services.Reminders.IReminderService>(),
                    ctx.Resolve<Services.Reminders.IReminderDefaults>(),
                    ctx.Resolve<Domain.Authentication.User>(),
                    ctx.Resolve<System.Func<Navigation.IAppNavigationService>>(),
                    ctx.Resolve<IReportingService>()))
                .As<ViewDriver<IReminderIndexView>>()
                .ExternallyOwned();

            // The reminder comes from the first TypedParameter, if any. With none, or one whose
            // value isn't a Reminder, the driver gets null.
            builder.Register((ctx, paramz) => new ReminderEditViewDriver(
                    ctx.Resolve<IReminderEditView>(),
                    ctx.Resolve<System.Func<Domain.Reminders.BehaviorTrigger, ActionBasedTriggerViewDriver>>(),
                    ctx.Resolve<System.Func<Domain.Reminders.CalendarTrigger, CalendarBasedTriggerViewDriver>>(),
                    ctx.Resolve<Services.Reminders.IReminderService>(),
                    ctx.Resolve<Domain.Authentication.User>(),
                    ctx.Resolve<IReportingService>(),
                    paramz.OfType<TypedParameter>().FirstOrDefault()?.Value as Domain.Reminders.Reminder))
                .As<ViewDriver<IReminderEditView>>()
                .ExternallyOwned();


            // TypedAs pulls the CalendarTrigger passed through the Func factory used by the edit
            // driver registration.
            builder.Register((ctx, paramz) => new CalendarBasedTriggerViewDriver(
                   ctx.Resolve<ICalendarBasedTriggerView>(),
                   paramz.TypedAs<Domain.Reminders.CalendarTrigger>(),
                   ctx.Resolve<IReportingService>()))
                .AsSelf()
                .ExternallyOwned();

        }
    }
}
