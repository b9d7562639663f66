/*
 * Copies crew member data field by field between the domain CrewMember and the bindable
 * CrewMemberModel. Mapping to the model also derives Status from the flags. Mapping back carries
 * only the listed fields, so Status, State and JobAndTask are not carried over.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Data
{
    public static class UIModelMappings
    {
        public static CrewMemberModel ToCrewMemberModel(this CrewMember source)
        {
            var crewMemberModel = new CrewMemberModel { DateTimeFormatInt = source.DateTimeFormatInt, Elapsed = source.Elapsed, Email = source.Email, EmployeeId = source.EmployeeId, FirstName = source.FirstName, IsClockedIn = source.IsClockedIn, IsSelected = source.IsSelected, LastName = source.LastName, Password = source.Password, StartTime = source.StartTime, IsOnBreak = source.IsOnBreak, BreakStartTime = source.BreakStartTime, BreaksDuration = source.BreaksDuration };

            // IsOnBreak takes precedence over IsClockedIn. A member with both flags true maps to
            // OnBreak, and one with neither maps to ClockedOut.
            if (source.IsOnBreak)
            {
                crewMemberModel.Status = CrewMemberStatus.OnBreak;
            }
            else if (source.IsClockedIn)
            {
                crewMemberModel.Status = CrewMemberStatus.ClockedIn;
            }
            else
            {
                crewMemberModel.Status = CrewMemberStatus.ClockedOut;
            }

            return crewMemberModel;
        }

        public static CrewMember ToCrewMember(this CrewMemberModel source)
        {
            // This field list mirrors the forward mapping. A field added to one mapping must be
            // added to the other, or it is lost on a round trip.
            var crewMember = new CrewMember
            {
                DateTimeFormatInt = source.DateTimeFormatInt,
                Elapsed = source.Elapsed,
                Email = source.Email,
                EmployeeId = source.EmployeeId,
                FirstName = source.FirstName,
                IsClockedIn = source.IsClockedIn,
                IsSelected = source.IsSelected,
                LastName = source.LastName,
                Password = source.Password,
                StartTime = source.StartTime,
                BreakStartTime = source.BreakStartTime,
                IsOnBreak = source.IsOnBreak,
                BreaksDuration = source.BreaksDuration
            };

            return crewMember;
        }
    }
}
