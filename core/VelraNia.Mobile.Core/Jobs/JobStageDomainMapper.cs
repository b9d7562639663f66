using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using JetBrains.Annotations;

namespace VelraNia.Mobile.Core.Jobs
{
	/// <summary>
	/// Maps JobStage model objects to domain entities, and vice versa.
	/// </summary>
	public class JobStageDomainMapper : IDomainMapper<JobStage, JobStageModel>
	{
		/// <summary>
		/// Converts a <see cref="JobStageModel"/> to a <see cref="JobStage"/>.
		/// </summary>
		/// <param name="model">The model object.</param>
		/// <returns>The job stage entity.</returns>
		public JobStage MapToEntity([CanBeNull] JobStageModel model)
		{
			// A null model maps to null instead of throwing. MapToModel handles a null entity the
			// same way.
			if (model == null)
			{
				return null;
			}
			return new JobStage()
			{
				CompanyId = model.CompanyId,
				JobStageId = model.StageId,
				Name = model.Name,
				Order = model.Order
			};
		}

		/// <summary>
		/// Converts a <see cref="JobStage"/> to a <see cref="JobStageModel"/>.
		/// </summary>
		/// <param name="entity">The entity instance.</param>
		/// <returns>The <see cref="JobStageModel"/> object.</returns>
		public JobStageModel MapToModel([CanBeNull] JobStage entity)
		{
			if (entity == null)
			{
				return null;
			}
			// The constructor takes its arguments in the order id, company, name, order, and the
			// model's StageId maps back to JobStageId.
			return new JobStageModel(entity.JobStageId, entity.CompanyId, entity.Name, entity.Order);
		}
	}
}
