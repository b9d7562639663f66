using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Matched to an existing attachment by AttachmentId.
	/// </summary>
	public class AttachmentRefreshModel
	{
		public Guid AttachmentId { get; set; }

		public string BlobUrl { get; set; }

		public string ThumbnailBlobUrl { get; set; }

		public DateTime DateExpire { get; set; }
	}
}
