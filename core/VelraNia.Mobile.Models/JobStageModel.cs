namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Stage of a company's jobs. Its only constructor sets all four values, so it has no
	/// parameterless constructor.
	/// </summary>
	public class JobStageModel
	{
		public JobStageModel(int stageId, int companyId, string name, int order)
		{
			StageId = stageId;
			CompanyId = companyId;
			Name = name;
			Order = order;
		}

		public int StageId { get; set; }

		public int CompanyId { get; set; }

		public string Name { get; set; }

		public int Order { get; set; }
	}
}
