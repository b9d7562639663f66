using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Data
{
    public static class UIModelMappings
    {
        public static CrewMemberModel ToCrewMemberModel(this CrewMember source)
        {
            var sFormat = new CrewMemberModel { DateTimeFormatInt = source.DateTimeFormatInt, Elapsed = source.Elapsed, Email = source.Email, EmployeeId = source.EmployeeId, FirstName = source.FirstName, IsClockedIn = source.IsClockedIn, IsSelected = source.IsSelected, LastName = source.LastName, Password = source.Password, StartTime = source.StartTime, IsOnBreak = source.IsOnBreak, BreakStartTime = source.BreakStartTime, BreaksDuration = source.BreaksDuration };

            if (source.IsOnBreak)
            {
                sFormat.Status = CrewMemberStatus.OnBreak;
            }
            else if (source.IsClockedIn)
            {
                sFormat.Status = CrewMemberStatus.ClockedIn;
            }
            else
            {
                sFormat.Status = CrewMemberStatus.ClockedOut;
            }

            return sFormat;
        }

        public static CrewMember ToCrewMember(this CrewMemberModel source)
        {
            var sFormat = new CrewMember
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

            return sFormat;
        }
    }
}
