/*
 * Byte-backed approval states; Rejected aliases NotApproved, so both are value 1 and compare
 * equal.
 */
namespace VelraNia.Mobile.Models
{
	public enum CSApprovalStatus : byte
	{
		Unknown = 0,
		NotApproved = 1,
		Approved = 2,
		Rejected = NotApproved
	}
}
