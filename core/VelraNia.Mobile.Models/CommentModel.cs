using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class CommentModel
	{
		public int CommentId { get; set; }

		/// <summary>
		/// CommentAssociationType has no 0 value, so a default model holds an unnamed type.
		/// </summary>
		public CommentAssociationType AssociationType { get; set; }

		public int? AssociationId { get; set; }

		public Guid? AssociationGuid { get; set; }

		public string Message { get; set; }

		public int EmployeeId { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		/// <summary>
		/// A List, while Attachments is only IEnumerable.
		/// </summary>
		public List<int> RecipientEmployeeIds { get; set; }

		/// <summary>
		/// Any sequence may be assigned here, including one not materialized.
		/// </summary>
		public IEnumerable<CommentAttachmentModel> Attachments { get; set; }
	}
}
