/*
 * Implements IVersionApi with a fixed, already completed result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi.Version
{
	/// <inheritDoc />
	public class MockVersionApi : IVersionApi
	{
		/// <inheritDoc />
		public Task<IDictionary<string, AppVersion>> GetAppVersionInfo()
		{
			// Only the "Android" key is present, so looking up any other platform finds nothing.
			return Task.FromResult((IDictionary<string, AppVersion>)new Dictionary<string, AppVersion> { { "Android", new AppVersion(0, 0) } });
		}
	}
}
