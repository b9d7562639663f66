/*
 * Carries one settable employee for mention details.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Comments
{
	public class MentionDetailsParam
	{
		public Employee Employee { get; set; }
	}
}
