/*
 * Looks up a resource string by key at run time through the generated LocalizedStrings resource
 * manager, reporting any exception and returning an empty string in its place.
 */
using System;
using VelraNia.Mobile.Services;

namespace VelraNia.Mobile.UI
{
    public class UILocalizedStrings : ILocalizedStrings
    {
        private readonly IReportingService _reportingService;

        public UILocalizedStrings(IReportingService reportingService)
        {
            _reportingService = reportingService;
        }

        public string GetStringFromResource(string name)
        {
            try
            {
                // No culture is passed, so the lookup uses the current UI culture, not
                // LocalizedStrings.Culture; a missing key returns null rather than throwing.
                return LocalizedStrings.ResourceManager.GetString(name);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
            return string.Empty;
        }
    }
}
