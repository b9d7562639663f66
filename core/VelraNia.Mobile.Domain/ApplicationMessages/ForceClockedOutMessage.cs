/*
 * Immutable message that carries an employee id, a server clock event id and a byte reason code,
 * all set once through the constructor.
 */
namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class ForceClockedOutMessage : ApplicationMessage
    {
        /// <summary>
        /// Reason codes run from 0 to 4. The constructor accepts any byte and does not check it
        /// against these values.
        /// </summary>
        public const byte ReasonAdminClockedOut = 0;

        public const byte ReasonTimeout = 1;

        public const byte ReasonLocationServicesDisabled = 2;

        public const byte ReasonCrewClock = 3;

        public const byte ReasonLocationPermissionsChanged = 4;

        public int EmployeeId { get; }

        public int ServerClockEventId { get; }

        public byte Reason { get; }

        public ForceClockedOutMessage(object sender, byte reason, int employeeId, int serverClockEventId) : base(sender)
        {
            Reason = reason;
            EmployeeId = employeeId;
            ServerClockEventId = serverClockEventId;
        }
    }
}
