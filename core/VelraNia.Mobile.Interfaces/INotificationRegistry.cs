using System.Threading.Tasks;

namespace VelraNia.Mobile.Interfaces
{
    public interface INotificationRegistry
    {
        /// <summary>
        /// Register and Unregister are both asynchronous and take no arguments.
        /// </summary>
        Task Register();

        Task Unregister();
    }
}
