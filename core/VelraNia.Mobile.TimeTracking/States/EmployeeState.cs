using VelraNia.Mobile.Domain;
using System;
using System.Linq;

namespace VelraNia.Mobile.TimeTracking.States
{
    public abstract class EmployeeState
    {
        /// <summary>
        /// Gets the employee this instance represents.
        /// </summary>
        /// <value>An <see cref="EmployeeAppModel"/>.</value>
        public EmployeeAppModel Employee { get; }

        /// <summary>
        /// Gets the state of the employee.
        /// </summary>
        /// <value>The state of the employee.</value>
        public abstract string Title { get; }

        protected EmployeeState(EmployeeAppModel employee)
        {
            if (employee == null)
                throw new ArgumentNullException(nameof(employee));

            Employee = employee;
        }

        /// <summary>
        /// Creates an <see cref="EmployeeState"/> from a domain <see cref="ClockEvent"/>.
        /// </summary>
        /// <param name="ce">The <see cref="ClockEvent"/> where the employee is clocked into.</param>
        /// <param name="emp">A hydrated <see cref="EmployeeAppModel"/> to use.</param>
        /// <returns>An <see cref="EmployeeState"/>.</returns>
        /// <remarks>A value of <c>null</c> for <paramref name="ce"/> will return a <see cref="ClockedOutState"/>.</remarks>
        public static EmployeeState From(ClockEvent ce, EmployeeAppModel emp)
        {
            // A missing or closed event both mean clocked out, so a null event never reaches the
            // constructors that reject it.
            if (ce is null || ce.End.HasValue)
                return new ClockedOutState(emp);

            // An open break outranks being clocked in. This test must match OnBreakState's, whose
            // constructor throws when no break has a null End.
            if (ce.HasBreaks && ce.Breaks.Any(x => x.End == null))
                return new OnBreakState(ce, emp);

            return new ClockedInState(ce, emp);
        }

        /// <summary>
        /// Builds a clocked-out placeholder whose employee carries only the id; no clock event is
        /// consulted.
        /// </summary>
        internal static EmployeeState CreateStub(int employeeId)
        {
            var emp = new EmployeeAppModel { EmployeeId = employeeId };
            return From(null, emp);
        }
    }
}
