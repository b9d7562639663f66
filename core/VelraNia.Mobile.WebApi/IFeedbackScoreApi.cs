/*
 * Declares one call that posts an integer feedback score, returning nothing.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public interface IFeedbackScoreApi
	{
        Task PostFeedbackScore(int Score);
	}
}
