/*
 * Abstract user that exposes whether it is authenticated and its employee id; subclasses supply
 * both values.
 */
namespace VelraNia.Mobile.Domain.Authentication
{
    public abstract class User
    {
        protected User() { }

        public abstract bool IsAuthenticated { get; }

        public abstract int EmployeeId { get; }
    }
}
