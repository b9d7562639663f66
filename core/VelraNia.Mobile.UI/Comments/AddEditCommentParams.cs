/*
 * Holds what the add/edit comment view receives: an association type, its int or Guid key, and an
 * optional comment id.
 */
using System;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Comments
{
    public class AddEditCommentParams
    {
        public int? CommentId { get; set; }

        public CommentAssociationType CommentAssociationType { get; set; }

        public int? AssociationId { get; set; }

        public Guid? AssociationGuid { get; set; }
    }
}
