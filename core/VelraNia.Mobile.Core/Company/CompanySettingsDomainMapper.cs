/*
 * Converts company settings between the stored entity and its model field by field, handing each
 * job stage to the injected job stage mapper. The one renamed field is the auto-break threshold:
 * AutoBreakThreshold on the entity and AutoBreakThresholdMinutes on the model. Both directions
 * return null for null input. Otherwise they give a non-null JobStages list, which is empty when
 * the source has none.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Core.Company
{
	public class CompanySettingsDomainMapper : IDomainMapper<CompanySettings, CompanySettingsModel>
	{
		/// <summary>
		/// Maps each job stage in both directions.
		/// </summary>
		private readonly IDomainMapper<JobStage, JobStageModel> _jobStageDomainMapper;
		
		public CompanySettingsDomainMapper(IDomainMapper<JobStage, JobStageModel> jobStageDomainMapper)
		{
			_jobStageDomainMapper = jobStageDomainMapper;
		}
		public CompanySettings MapToEntity(CompanySettingsModel model)
		{
			if (model == null)
			{
				return null;
			}
			
			var companySettings = new CompanySettings
				                      {
					                      AutoBreakMinutes = model.AutoBreakMinutes,
					                      AutoBreakThreshold = model.AutoBreakThresholdMinutes,
					                      CompanyId = model.CompanyId,
					                      Name = model.Name,
					                      TimeRounding = model.TimeRounding,
					                      
					                      JobStages = model.JobStages.IsNullOrEmpty()
						                          ? new List<JobStage>()
						                          : model.JobStages.EmptyIfNull().Select(a => _jobStageDomainMapper.MapToEntity(a)).ToList(),
				
					                      SignupStep = model.SignupStep
				                      };

			return companySettings;
		}

		public CompanySettingsModel MapToModel(CompanySettings entity)
		{
			if (entity == null)
			{
				return null;
			}
			
			var companySettingsModel = new CompanySettingsModel
				                           {
					                           AutoBreakMinutes = entity.AutoBreakMinutes,
					                           AutoBreakThresholdMinutes = entity.AutoBreakThreshold,
					                           CompanyId = entity.CompanyId,
					                           Name = entity.Name,
					                           TimeRounding = entity.TimeRounding,

					                           JobStages = entity.JobStages.IsNullOrEmpty()
						                            ? new List<JobStageModel>()
						                            : entity.JobStages.EmptyIfNull().Select(a => _jobStageDomainMapper.MapToModel(a)).ToList(),

					                           SignupStep = entity.SignupStep
				                           };

			return companySettingsModel;
		}
	}
}
