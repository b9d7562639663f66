/*
 * Converts comment followers between model and entity by copying the association and employee
 * fields. Only the entity side carries sync and deletion flags.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Comments
{
    public class CommentFollowerDomainMapper : IDomainMapper<CommentFollower, CommentFollowerModel>
    {
        /// <summary>
        /// Every entity built here is marked synced and not deleted, regardless of the model.
        /// </summary>
        public CommentFollower MapToEntity(CommentFollowerModel model)
        {
            return new CommentFollower
            {
                AssociationType = model.AssociationType,
                AssociationId = model.AssociationId,
                AssociationGuid = model.AssociationGuid,
                EmployeeId = model.EmployeeId,
                IsSynced = true,
                IsDeleted = false
            };
        }

        /// <summary>
        /// Only the four shared fields are copied, and the entity's IsSynced and IsDeleted flags
        /// are dropped.
        /// </summary>
        public CommentFollowerModel MapToModel(CommentFollower entity)
        {
            return new CommentFollowerModel
            {
                AssociationType = entity.AssociationType,
                AssociationId = entity.AssociationId,
                AssociationGuid = entity.AssociationGuid,
                EmployeeId = entity.EmployeeId
            };
        }
    }
}
