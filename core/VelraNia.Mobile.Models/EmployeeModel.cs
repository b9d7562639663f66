using System;
using VelraNia.Locale.DateTimeLocale;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Employee as the mobile models carry it. Role is a raw byte, and RoleEnum names the values
	/// that are in use.
	/// </summary>
	public class EmployeeModel
	{
		/// <summary>
		/// Named values for the byte Role. Only Company (3) is named, so compare Role against this
		/// constant rather than a literal.
		/// </summary>
		public static class RoleEnum
		{
			public const byte Company = 3;
		}

		public int EmployeeId { get; set; }

		public int CompanyId { get; set; }

		public string CompanyName { get; set; }

		public string Email { get; set; }

		public string Password { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public string Color { get; set; }

		public string KioskPin { get; set; }

		public byte Role { get; set; }

		public string Phone { get; set; }

		public string EmployeeDisplayId { get; set; }

		public bool IsSignupComplete { get; set; }

		public bool SendSetupSms { get; set; }

		public bool IsClockedIn { get; set; }

		public bool IsSelected { get; set; }

		public DateTime StartTime { get; set; }

		public string Elapsed { get; set; }

		public CSDateTimeFormat DateTimeFormat { get; set; }

		public EmailNotificationType TaggedOption { get; set; }

		public EmailNotificationType FollowedOption { get; set; }

		public bool IsActive { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		public EmployeePermissionModel Permissions { get; set; }
	}
}
