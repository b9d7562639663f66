namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Email and password given to sign in.
	/// </summary>
	public class MobileLoginModel
	{
		public string Email { get; set; }

		public string Password { get; set; }
	}
}
