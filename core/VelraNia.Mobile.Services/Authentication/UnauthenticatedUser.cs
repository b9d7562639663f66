using VelraNia.Mobile.Domain.Authentication;

namespace VelraNia.Mobile.Services.Authentication
{
    public class UnauthenticatedUser : User
    {
        public override bool IsAuthenticated => false;

        /// <summary>
        /// 0 stands for no employee here, while ClockEventService uses -1 for a user who is not
        /// signed in.
        /// </summary>
        public override int EmployeeId => 0;
    }
}
