using System.ComponentModel;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile
{
    /// <summary>
    /// The employee as the app shows it: a copy of the domain <see cref="Employee"/> that tells when a property changes.
    /// </summary>
    public class EmployeeAppModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Nothing in this class raises this event; OnPropertyChanged is the only call that does.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public int EmployeeId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string Color { get; set; }

        public int DateTimeFormatInt { get; set; }

        /// <summary>
        /// Each part is trimmed, then the joined result is trimmed, so a missing part leaves no
        /// stray space. For example, " Ann " and null give "Ann".
        /// </summary>
        public string FullName => string.Join(" ", new[] { FirstName?.Trim(), LastName?.Trim() }).Trim();

        public EmployeeAppModel()
        {
        }

        /// <summary>
        /// Copies the fields once. Later changes to the Employee do not reach this model. employee
        /// must not be null.
        /// </summary>
        public EmployeeAppModel(Employee employee)
        {
            EmployeeId = employee.EmployeeId;
            FirstName = employee.FirstName;
            LastName = employee.LastName;
            Email = employee.Email;
            Password = employee.Password;
            Color = employee.Color;
            DateTimeFormatInt = employee.DateTimeFormatInt;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
