using VelraNia.Mobile.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// Callers look up their operating system name as the key. TryGetValue avoids an exception when
    /// that key is absent.
    /// </summary>
    public interface IVersionApi
    {
        /// <summary>
        /// Retrieves the current version information from the server saved in the database.
        /// </summary>
        /// <returns>An IDictionary the keys are the Operating Systems with the value holding the version information</returns>
        Task<IDictionary<string, AppVersion>> GetAppVersionInfo();
    }
}
