/*
 * Converts jobs between the JobModel and Job forms in both directions. Scalar fields are copied
 * one for one, and the nested address, stage and geofence are handed to the three injected
 * mappers. Each direction returns null for null input. Attachments are rebuilt as new objects both
 * ways, but only the entity direction fills in the file type and the blob URL expiry.
 */
using System;
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Core.Jobs
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;

    public class JobDomainMapper : IDomainMapper<Job, JobModel>
    {
        /// <summary>
        /// Assigned once in the constructor and shared by both directions; each mapper is called
        /// even when the nested object it receives is null.
        /// </summary>
        private readonly IDomainMapper<JobAddress, JobAddressModel> _jobAddressDomainMapper;
        private readonly IDomainMapper<Domain.Jobs.JobStage, JobStageModel> _jobStageDomainMapper;
        private readonly IDomainMapper<Geofence, GeofenceModel> _geofenceDomainMapper;

        public JobDomainMapper(IDomainMapper<JobAddress, JobAddressModel> jobAddressDomainMapper,
            IDomainMapper<Domain.Jobs.JobStage, JobStageModel> jobStageDomainMapper,
            IDomainMapper<Geofence, GeofenceModel> geofenceDomainMapper)
        {
            _jobAddressDomainMapper = jobAddressDomainMapper;
            _jobStageDomainMapper = jobStageDomainMapper;
            _geofenceDomainMapper = geofenceDomainMapper;
        }

        public Job MapToEntity(JobModel model)
        {
            if (model == null) return null;

            // The restriction types cross between the model's byte and CSRestrictionType with
            // plain casts, which keep the number unchanged: a byte 2 becomes whichever member has
            // value 2, or an unnamed enum value if none does. JobStageId falls back to 0 when the
            // model has no stage, while JobStage itself is left to the stage mapper.
            var entity = new Job
            {
                Description = model.Description,
                JobId = model.JobId,
                JobNumber = model.JobNumber,
                Name = model.Name,
                Color = model.JobColor,
                RestrictedEmployeeIds = model.RestrictEmployeeIdsList,
                RestrictionTypeEmployee = (CSRestrictionType)model.RestrictionTypeEmployee,
                RestrictedTaskIds = model.RestrictTaskIdsList,
                RestrictionTypeTask = (CSRestrictionType)model.RestrictionTypeTask,
                RestrictedGroupIds = model.RestrictGroupIds,
                CustomerId = model.CustomerId,
                IsActive = model.IsActive,
                DateDeleted = model.DateDeleted, 

                JobStageId = model.JobStage != null ? model.JobStage.StageId : 0,
                JobAddress = _jobAddressDomainMapper.MapToEntity(model.JobAddress),
                JobStage = _jobStageDomainMapper.MapToEntity(model.JobStage),
                Geofence = _geofenceDomainMapper.MapToEntity(model.Geofence)
            };

            // With no attachment list on the model, entity.Attachments keeps whatever value the
            // Job constructor gives it.
            if (model.Attachments != null)
            {
                // Type is derived from the file name, and the expiry is set six days past the
                // current UTC time, so mapping the same model twice gives different expiry stamps;
                // ToList builds the copies right away.
                entity.Attachments = model.Attachments.Select(a => new Attachment
                {
                    AttachmentId = a.AttachmentId,
                    BlobName = a.BlobName,
                    BlobUrl = a.BlobUrl,
                    DateCreated = a.DateCreated,
                    FileName = a.FileName,
                    SizeBytes = a.SizeBytes,
                    ThumbnailUrl = a.ThumbnailUrl,
                    Type = ContentTypes.GetFileType(a.FileName),
                    DateBlobUrlExpire = DateTime.UtcNow.AddDays(6)
                }).ToList();
            }

            return entity;
        }

        /// <summary>
        /// Mirrors MapToEntity, except that the stage id travels only inside the nested stage model
        /// and attachments drop their Type and expiry.
        /// </summary>
        public JobModel MapToModel(Job entity)
        {
            if (entity == null) return null;

            var model = new JobModel
            {
                Description = entity.Description,
                JobId = entity.JobId,
                Name = entity.Name,
                JobNumber = entity.JobNumber,
                RestrictEmployeeIdsList = entity.RestrictedEmployeeIds,
                RestrictGroupIds = entity.RestrictedGroupIds,
                RestrictionTypeEmployee = (byte)entity.RestrictionTypeEmployee,
                RestrictionTypeTask = (byte)entity.RestrictionTypeTask,
                RestrictTaskIdsList = entity.RestrictedTaskIds,
                CustomerId = entity.CustomerId,
                JobColor = entity.Color,
                IsActive = entity.IsActive,
                DateDeleted = entity.DateDeleted,

                JobStage = _jobStageDomainMapper.MapToModel(entity.JobStage),
                JobAddress = _jobAddressDomainMapper.MapToModel(entity.JobAddress),
                Geofence = _geofenceDomainMapper.MapToModel(entity.Geofence)
            };

            if (entity.Attachments != null)
            {
                // Without ToList this stays a deferred query over entity.Attachments: new
                // AttachmentModel objects are created on each enumeration, and later changes to
                // the entity's list show through.
                model.Attachments = entity.Attachments.Select(a => new AttachmentModel
                {
                    AttachmentId = a.AttachmentId,
                    BlobName = a.BlobName,
                    BlobUrl = a.BlobUrl,
                    DateCreated = a.DateCreated,
                    FileName = a.FileName,
                    SizeBytes = a.SizeBytes,
                    ThumbnailUrl = a.ThumbnailUrl
                });
            }

            return model;
        }
    }
}
