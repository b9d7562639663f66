namespace VelraNia.Mobile.TimeTracking.States
{
    /// <summary>
    /// A state for an employee that is clocked out.
    /// </summary>
    public class ClockedOutState : EmployeeState
    {
        /// <inheritdoc />
        public override string Title => "Clocked Out";

        /// <summary>
        /// Initializes a new instance of the <see cref="ClockedOutState"/> class.
        /// </summary>
        /// <param name="employee">The employee.</param>
        internal ClockedOutState(EmployeeAppModel employee)
            : base(employee)
        { }
    }
}
