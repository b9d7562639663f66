/*
 * Registers the reminder components with Autofac. The mapper and the reminder service are
 * registered first, and ReminderDefaults is then resolved with that service, the key-value store,
 * the mapper and the localized strings.
 */
using Autofac;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Core.Reminders
{
    public class RemindersModule : AutoRegisterModule
    {
        protected override void Load(Autofac.ContainerBuilder builder)
        {
            builder
                .Register(ctx => new ReminderDomainMapper())
                .As<IDomainMapper<Domain.Reminders.Reminder, Models.RecommendedReminders.ReminderModel>>();

            // ReminderService is built from three separate data-access instances, one each for
            // reminders, behavior triggers and calendar triggers.
            builder
                .Register(ctx =>
                {
                    var reminderDa = ctx.Resolve<IDataAccess<Domain.Reminders.Reminder>>();
                    var behaviorDa = ctx.Resolve<IDataAccess<Domain.Reminders.BehaviorTrigger>>();
                    var calendarDa = ctx.Resolve<IDataAccess<Domain.Reminders.CalendarTrigger>>();
                    return new ReminderService(reminderDa, behaviorDa, calendarDa);
                })
                .As<IReminderService>()
                .SingleInstance();

            // Without SingleInstance each resolve builds a new ReminderDefaults; its lock is
            // static, so the instances still run their operations one at a time.
            builder
                .Register(ctx =>
                {
                    var service = ctx.Resolve<IReminderService>();
                    var kvs = ctx.Resolve<IKeyValueStore>();
                    var mapper = ctx.Resolve<IDomainMapper<Domain.Reminders.Reminder, Models.RecommendedReminders.ReminderModel>>();
                    var localizedStrings = ctx.Resolve<ILocalizedStrings>();
                    return new ReminderDefaults(service, kvs, mapper, localizedStrings);
                })
                .As<IReminderDefaults>();
        }
    }
}
