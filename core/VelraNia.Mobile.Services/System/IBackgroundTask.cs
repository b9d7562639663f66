/*
 * Declares one asynchronous entry point, OnExecuting, for work run as a background task.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.System
{
    public interface IBackgroundTask
    {
        Task OnExecuting();
    }
}
