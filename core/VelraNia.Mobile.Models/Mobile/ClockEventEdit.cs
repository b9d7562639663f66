using System;

namespace VelraNia.Mobile.Models.Mobile
{
	/// <summary>
	/// One edit entry of a clock event, with an employee's id and name and the creation date.
	/// </summary>
	public class ClockEventEdit
	{
		public int ClockEventEditId { get; set; }

		public int ClockEventId { get; set; }

		public int EmployeeId { get; set; }

		public string FirstName { get; set; }

		public string LastName { get; set; }

		public DateTime DateCreated { get; set; }
	}
}
