/*
 * Bundles the association that an entity's comments belong to, with an optional customer id, a
 * list of attachments and a callback that takes an attachment Guid. All of it is fixed at
 * construction except CommentId, which stays settable.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Comments
{
    public class CommentEntityParams
    {
        public CommentAssociationType AssociationType { get; private set; }

        public int? AssociationId { get; private set; }

        public Guid? AssociationGuid { get; private set; }

        public int? CommentId { get; set; }

        public int? CustomerId { get; private set; }
        /// <summary>
        /// List of attachments to be downloaded
        /// </summary>
        public IEnumerable<Attachment> AttachmentList { get; private set; }

        public Action<Guid> AttachmentDeleted { get; private set; }

        /// <summary>
        /// Every argument is optional. With none given, the association type defaults to Job and
        /// every other property stays null, so the caller must supply an id or a guid itself.
        /// </summary>
        public CommentEntityParams(CommentAssociationType type = CommentAssociationType.Job, int? id = null, Guid? guid = null, int? commentId = null, int? customerId = null, IEnumerable<Attachment> attachmentList = null, Action<Guid> attachmentDeleted = null)
        {
            AssociationType = type;
            AssociationId = id;
            AssociationGuid = guid;
            CommentId = commentId;

            AttachmentList = attachmentList;
            AttachmentDeleted = attachmentDeleted;
            CustomerId = customerId;
        }
    }
}
