using System;

namespace VelraNia.Mobile.Models
{
	public class CommentFollowerModel
	{
		public int EmployeeId { get; set; }

		public CommentAssociationType AssociationType { get; set; }

		/// <summary>
		/// Two nullable identifiers; which one is set depends on AssociationType.
		/// </summary>
		public int? AssociationId { get; set; }

		public Guid? AssociationGuid { get; set; }
	}
}
