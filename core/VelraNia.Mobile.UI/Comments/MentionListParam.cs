/*
 * Carries the association a mention list is scoped to, along with an int selection callback and a
 * cancel callback.
 */
using System;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Comments
{
	public class MentionListParam
	{
		public CommentAssociationType AssociationType;
		public int? AssociationId;
		public Guid? AssociationGuid;
		public Action<int> EmployeeSelected { get; set; } 
		public Action OnCancel { get; set; }
	}
}
