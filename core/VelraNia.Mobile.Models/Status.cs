/*
 * Pairs an approval state with a separate OK or ERROR result.
 */
namespace VelraNia.Mobile.Models
{
	public class Status
	{
		public CSApprovalStatus CurrentStatus { get; set; }

		public CSApprovalResult Result { get; set; }
	}
}
