/*
 * Byte-backed outcome of an approval call, with OK as 0 and ERROR as 1.
 */
namespace VelraNia.Mobile.Models
{
	public enum CSApprovalResult : byte
	{
		OK = 0,
		ERROR = 1,
	}
}
