using System;

namespace VelraNia.Mobile.Models
{
	public class ClockEventFaceAttachmentModel
	{
		public int ClockEventId { get; set; }

		public Guid AttachmentId { get; set; }

		/// <summary>
		/// A byte with no enum type attached.
		/// </summary>
		public byte CaptureAction { get; set; }
	}
}
