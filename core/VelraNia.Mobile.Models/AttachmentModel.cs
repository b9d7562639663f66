using System;

namespace VelraNia.Mobile.Models
{
	public class AttachmentModel
	{
		public Guid AttachmentId { get; set; }

		public string FileName { get; set; }

		public string BlobName { get; set; }

		public string BlobUrl { get; set; }

		public string ThumbnailUrl { get; set; }

		/// <summary>
		/// An int caps this at 2,147,483,647 bytes.
		/// </summary>
		public int SizeBytes { get; set; }

		public DateTime DateCreated { get; set; }
	}
}
