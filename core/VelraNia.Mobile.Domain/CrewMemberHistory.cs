/*
 * Row linking one crew member, by CrewMemberId, to one crew snapshot by CrewHistoryId.
 */
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class CrewMemberHistory
    {
        [PrimaryKey, AutoIncrement]
        public int CrewMemberHistoryId { get; set; }

        public int CrewHistoryId { get; set; }

        public int CrewMemberId { get; set; }
    }
}
