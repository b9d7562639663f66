/*
 * Declares one call that posts a feedback message with a byte type.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
	public interface IFeedbackApi
	{
        Task PostFeedback(string message, byte feedbackMessageType);
	}
}
