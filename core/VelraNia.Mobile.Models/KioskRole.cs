namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// An employee's part in the kiosk (EmployeePermissionModel.KioskRole): 1 may also start the kiosk, 2 only clocks in at it.
	/// </summary>
	public enum KioskRole : byte
	{
		/// <summary>
		/// Only 2 is named. A raw byte of 1 still casts to this enum, just without a name.
		/// </summary>
		ClockIn = 2
	}
}
