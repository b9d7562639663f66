using VelraNia.Mobile.Domain;
using System.ComponentModel;

namespace VelraNia.Mobile
{
    public class EmployeeAppModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int EmployeeId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string Color { get; set; }

        public int DateTimeFormatInt { get; set; }

        public string FullName => $"{FirstName} {LastName}".Trim();

        public EmployeeAppModel()
        {
        }

        public EmployeeAppModel(Employee source)
        {
            EmployeeId = source.EmployeeId;
            FirstName = source.FirstName;
            LastName = source.LastName;
            Email = source.Email;
            Password = source.Password;
            Color = source.Color;
            DateTimeFormatInt = source.DateTimeFormatInt;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
