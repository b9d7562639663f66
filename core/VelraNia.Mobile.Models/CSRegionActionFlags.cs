/*
 * Bit flags for region actions; HasNotification and NOTIFY both alias RemindEmployee as bit 1, and
 * StampClockEventIn is bit 2.
 */
using System;

namespace VelraNia.Mobile.Models
{
	[Flags]
	public enum CSRegionActionFlags
	{
		None = 0,
		RemindEmployee = 1,
		HasNotification = RemindEmployee,
		NOTIFY = RemindEmployee,
		StampClockEventIn = 2
	}
}
