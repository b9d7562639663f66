using System;

namespace VelraNia.Mobile.Models
{
	public class BreakModel
	{
		public int ClockEventBreakId { get; set; }

		public int ClockEventId { get; set; }

		/// <summary>
		/// A plain int, with no enum type attached.
		/// </summary>
		public int BreakType { get; set; }

		public bool IsPaid { get; set; }

		public DateTime Start { get; set; }

		/// <summary>
		/// Nullable, while Start is required.
		/// </summary>
		public DateTime? End { get; set; }

		public int Minutes { get; set; }

		public PositionModel StartPosition { get; set; }

		public PositionModel EndPosition { get; set; }
	}
}
