using System;

namespace VelraNia.Mobile.Services
{
    public interface ISystemClockService
    {
        DateTime GetUtcNow();

        DateTime GetLocalNow();

        DateTime ConvertToLocal(DateTime utcDateTime);

        /// <summary>
        /// The date is passed because a zone's name can differ between standard and daylight time.
        /// </summary>
        string GetTimeZoneName(DateTime dateTime);
    }
}
