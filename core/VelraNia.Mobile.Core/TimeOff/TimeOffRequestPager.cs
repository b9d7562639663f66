using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.Core.TimeOff
{
    /// <summary>
    /// A collection that is loaded a page at a time.
    /// </summary>
    public abstract class PageableCollection<T>
    {
    }

    /// <summary>
    /// The employee's time-off requests, paged through the time-off service.
    /// </summary>
    public class TimeOffRequestPager : PageableCollection<TimeOffRequestModel>
    {
        private readonly ITimeOffService _timeOffService;

        /// <summary>
        /// The service is the only state the pager holds; pages come from it.
        /// </summary>
        public TimeOffRequestPager(ITimeOffService timeOffService)
        {
            _timeOffService = timeOffService;
        }
    }
}
