/*
 * Registers a factory for crew-history data access that pairs the database with the
 * crew-member-history data access, which it uses to load and sync each record's crew member ids.
 */
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Core.CrewClock
{
    public class CrewClockModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => 
                    {
                        var db = ctx.Resolve<IVelraNiaDatabase>();
                        // This must be resolvable from the container, or resolving
                        // IDataAccess<CrewHistory> fails.
                        var crewMemberHistoryDataAccess = ctx.Resolve<IDataAccess<CrewMemberHistory>>();

                        return new CrewHistoryDataAccess(db, crewMemberHistoryDataAccess);
                    })
                .As<IDataAccess<CrewHistory>>();
        }
    }
}
