using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class CompanySettingsModel
	{
		public int CompanyId { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Byte, so 0 to 255.
		/// </summary>
		public byte TimeRounding { get; set; }

		public byte AutoBreakMinutes { get; set; }

		/// <summary>
		/// Short, so at most 32767 minutes.
		/// </summary>
		public short AutoBreakThresholdMinutes { get; set; }

		public byte SignupStep { get; set; }

		public bool JobStagesEnabled { get; set; }

		/// <summary>
		/// Kept alongside the JobStagesEnabled flag.
		/// </summary>
		public List<JobStageModel> JobStages { get; set; }
	}
}
