using System;

namespace VelraNia.Mobile.Models
{
	public class CommentDeleteRequestModel
	{
		public int CommentId { get; set; }

		/// <summary>
		/// Named DeletedDate here, where other models use DateDeleted, so serialized names differ.
		/// </summary>
		public DateTime DeletedDate { get; set; }
	}
}
