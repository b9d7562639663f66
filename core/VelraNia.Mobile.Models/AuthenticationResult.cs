namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Holds an error message and an authenticated employee.
	/// </summary>
	public class AuthenticationResult
	{
		public string ErrorMessage { get; set; }

		public EmployeeModel AuthenticatedEmployee { get; set; }
	}
}
