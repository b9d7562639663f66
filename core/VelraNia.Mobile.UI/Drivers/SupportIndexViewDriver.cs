/*
 * Drives the support screen. When the view is ready, it shows the configured support hours as day
 * ranges mapped to local hour ranges, along with the local time zone name. It also shows whether
 * support is open now, with a closing or reopening message. While the view is visible it
 * subscribes to chat, email and phone taps. Each handler asks the support service to open that
 * channel and logs a "Support Requested" event on success. If an exception occurs, the handler
 * reports it and shows an error.
 */
using Autofac;
using VelraNia.Mobile.Domain;
using System;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Support;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Views;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VelraNia.Locale;

namespace VelraNia.Mobile.UI.Drivers
{
    public class SupportIndexViewDriver : ViewDriver<ISupportIndexView>
    {
        /// <summary>
        /// The format "htt" gives the hour with no leading zero plus the AM/PM designator, for
        /// example 9AM. Callers upper-case the result or leave it as formatted.
        /// </summary>
        private const string HourFormat = "htt";
        private readonly ISupportService _supportService;
        private readonly ISystemClockService _clockService;
        private readonly Configuration _configuration;
        private readonly IReportingService _reportingService;
        private IDisposable _chatSub;
        private IDisposable _emailSub;
        private IDisposable _phoneSub;

        public SupportIndexViewDriver(ISupportIndexView view,
            ISupportService supportService,
            ISystemClockService clockService,
            IReportingService reportingService,
            Configuration config)
        {
            _supportService = supportService;
            _clockService = clockService;
            _reportingService = reportingService;
            _configuration = config;
            SetView(view);
        }

        /// <summary>
        /// ToDictionary keys each entry by its day-range text, so two entries producing the same
        /// text, such as two "Mon–Fri" rows, throw ArgumentException.
        /// </summary>
        protected override void OnViewReady(ISupportIndexView view)
        {
            var daysHours = _configuration
                .Support
                .HoursOfOperation
                .ToDictionary(GetDaysOfWeek, GetWorkingHoursFormatted);

            // The zone name is taken for the current local time, so it matches whichever offset
            // applies today.
            var tz = _clockService.GetTimeZoneName(_clockService.GetLocalNow());
            var tzString = string.Format(LocalizedStrings.LiveHelpHoursTimeZone, tz);
            view.OnSetWorkingHours(tzString, daysHours);

            var (isOpen, closingString) = GetIsOpen(_configuration.Support.HoursOfOperation);
            view.OnSetIsOpen(isOpen, closingString);
        }

        /// <summary>
        /// Each subscription is disposed before resubscribing, so appearing more than once never
        /// leaves duplicate handlers attached.
        /// </summary>
        protected override void OnViewAppeared(ISupportIndexView view)
        {
            _chatSub?.Dispose();
            _chatSub = view.LaunchChatTapped.Subscribe(OnChatLaunchRequested);

            _emailSub?.Dispose();
            _emailSub = view.EmailTapped.Subscribe(OnEmailTapped);

            _phoneSub?.Dispose();
            _phoneSub = view.PhoneTapped.Subscribe(OnPhoneTapped);
        }

        /// <summary>
        /// The fields are set back to null after disposal, so a later disappear or appear call only
        /// disposes live subscriptions.
        /// </summary>
        protected override void OnViewDisappeared(ISupportIndexView view)
        {
            _chatSub?.Dispose();
            _chatSub = null;
            _emailSub?.Dispose();
            _emailSub = null;
            _phoneSub?.Dispose();
            _phoneSub = null;
        }

        private void OnChatLaunchRequested(object sender)
        {
            // A null sender is treated as the device being unable to host chat, and no attempt or
            // event is made.
            if (sender == null)
            {
                View.ShowOpenAttemptFailed(LocalizedStrings.UpgradeTheDeviceToUseChat);
                return;
            }
            try
            {
                _supportService.OpenSupportChat();
                var props = new Dictionary<string, string>
                {
                    {"Option", "Chat Web"}
                };
                _reportingService.Event("Support Requested", props);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                View.OnError(LocalizedStrings.SorryTheChatCouldntBeOpenedRightNowPleaseTryAgainLater);
            }
        }

        private void OnEmailTapped(object sender)
        {
            try
            {
                // A false return means the device cannot send email. That case shows a notice and
                // skips the analytics event, while a thrown exception is reported and shown as an
                // error.
                if (!_supportService.OpenSupportEmail())
                {
                    View.ShowOpenAttemptFailed(LocalizedStrings.SorryButItLooksLikeThisDeviceDoesntSupportEmailing);
                    return;
                }

                var props = new Dictionary<string, string>
                {
                    {"Option", "Email"}
                };
                _reportingService.Event("Support Requested", props);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                View.OnError(LocalizedStrings.SorryTheEmailAppCouldntBeOpenedRightNowPleaseTryAgainLater);
            }
        }

        private void OnPhoneTapped(object sender)
        {
            try
            {
                if (!_supportService.OpenSupportPhoneCall())
                {
                    View.ShowOpenAttemptFailed(LocalizedStrings.SorryButItLooksLikeThisDeviceDoesntSupportPhoneCalls);
                    return;
                }
                var props = new Dictionary<string, string>
                {
                    {"Option", "Phone"}
                };
                _reportingService.Event("Support Requested", props);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                View.OnError(LocalizedStrings.SorryTheDialerCouldntBeOpenedRightNowPleaseTryAgainLater);
            }
        }

        /// <summary>
        /// Only the first and last array entries are used, in stored order, so Mon..Fri gives
        /// "Mon–Fri" whether or not the days in between are listed. A null or empty array gives an
        /// empty key.
        /// </summary>
        private string GetDaysOfWeek(Configuration.SupportConfiguration.WorkingHours workingHours)
        {
            var days = workingHours.DaysOfWeek;
            if (days.IsNullOrEmpty())
            {
                return string.Empty;
            }
            if (days.Length == 1)
            {
                return days[0].GetDayOfWeekString(DayOfWeekFormat.Short);
            }

            var firstDay = days.First();
            var lastDay = days.Last();
            var firstString = firstDay.GetDayOfWeekString(DayOfWeekFormat.Short);
            var lastString = lastDay.GetDayOfWeekString(DayOfWeekFormat.Short);
            return firstString + "–" + lastString;
        }

        /// <summary>
        /// Shows local open and close hours joined by an en dash, for example "9AM–5PM".
        /// </summary>
        private string GetWorkingHoursFormatted(Configuration.SupportConfiguration.WorkingHours workingHours)
        {
            var (openTime, closingTime) = GetLocalWorkingHoursSpan(workingHours);
            var formatOpenTime = openTime.ToString(HourFormat, CultureInfo.InvariantCulture).ToUpperInvariant();
            var formatClosingTime = closingTime.ToString(HourFormat, CultureInfo.InvariantCulture).ToUpperInvariant();
            return formatOpenTime + "–" + formatClosingTime;
        }
        
        /// <summary>
        /// The hours entry is chosen by today's UTC day of week, and the open check compares the
        /// local now against local times. Any exception is reported, and the method answers closed
        /// with an empty message.
        /// </summary>
        private (bool isOpen, string closingString) GetIsOpen(IEnumerable<Configuration.SupportConfiguration.WorkingHours> workingHours)
        {
            try
            {
                var utcNow = _clockService.GetUtcNow();
                var nowDow = utcNow.DayOfWeek;
                var wh = workingHours.FirstOrDefault(wd => wd.DaysOfWeek.Contains(nowDow));
                var localNow = _clockService.GetLocalNow();
                if (wh == null)
                {
                    var (nextDate, workingDate) = FindNextDateWithHours(utcNow);
                    if (nextDate == null)
                    {
                        return (false, LocalizedStrings.WellBeBackLater);
                    }
                    var nextWorkingDay = GetNextWorkingDayFormatted(localNow, nextDate.Value);
                    var (nextOpen, _) = GetLocalWorkingHoursSpan(workingDate);
                    var openHourMinute = nextOpen.ToString(HourFormat, CultureInfo.InvariantCulture);
                    return (false, string.Format(LocalizedStrings.WellBeBackDateAtTime, nextWorkingDay, openHourMinute));
                }

                var (openTime, closingTime) = GetLocalWorkingHoursSpan(wh);
                // The interval is half-open. With open at 9:00 and close at 17:00 local, 16:59 is
                // open and 17:00 is closed.
                if (localNow >= openTime && localNow < closingTime)
                {
                    var time = closingTime.ToString(HourFormat, CultureInfo.InvariantCulture);
                    return (true, string.Format(LocalizedStrings.WereHereUntilTime, time));
                }

                {
                    // This path covers being before opening or after closing today. It looks up
                    // the next opening time, which may be later today.
                    var (nextDate, workingDate) = FindNextDateWithHours(utcNow);
                    if (nextDate == null)
                    {
                        return (false, LocalizedStrings.WellBeBackLater);
                    }
                    
                    var nextWorkingDay = GetNextWorkingDayFormatted(localNow, nextDate.Value);
                    var (nextOpen, _) = GetLocalWorkingHoursSpan(workingDate);
                    var openHourMinute = nextOpen.ToString(HourFormat, CultureInfo.InvariantCulture);
                    return (false, string.Format(LocalizedStrings.WellBeBackDateAtTime, nextWorkingDay, openHourMinute));
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                return (false, string.Empty);
            }
        }

        /// <summary>
        /// Checks today and the next five days, six in all, moving the weekday forward each pass.
        /// Today counts only if its opening time is still ahead. For example, late Saturday UTC
        /// with Mon–Fri hours: Saturday and Sunday have no entry, and on i=2 Monday's opening,
        /// which is the date plus OpenUtc, is returned. If nothing is found, both values come back
        /// null.
        /// </summary>
        private (DateTime? nextDate, Configuration.SupportConfiguration.WorkingHours workingDate) FindNextDateWithHours(DateTime utcNow)
        {
            var curDow = utcNow.DayOfWeek;
            for (var i = 0; i < 6; i++)
            {
                var wd = _configuration.Support.HoursOfOperation.FirstOrDefault(wh => wh.DaysOfWeek.Contains(curDow));
                // The is var pattern always matches. It only binds the candidate opening time so
                // it can be compared with now.
                if (wd != null && utcNow.AddDays(i).Date.Add(wd.OpenUtc) is var nextWorkingDate
                    && nextWorkingDate > utcNow)
                {
                    return (nextWorkingDate, wd);
                }

                curDow = GetNextDayOfWeek(curDow);   
            }
            return default;
        }

        /// <summary>
        /// Local calendar dates are compared, so an opening later the same local day reads "today"
        /// and one on the next local day reads "tomorrow". Anything further out shows the full
        /// weekday name.
        /// </summary>
        private string GetNextWorkingDayFormatted(DateTime localNow, DateTime nextWorkingDate)
        {
            var nextLocalDate = _clockService.ConvertToLocal(nextWorkingDate);
            if (localNow.Date == nextLocalDate.Date)
            {
                return LocalizedStrings.Today.ToLower();
            }
            if (localNow.Date.AddDays(1) == nextLocalDate.Date)
            {
                return LocalizedStrings.Tomorrow.ToLower();
            }
            return nextLocalDate.DayOfWeek.GetDayOfWeekString(DayOfWeekFormat.Full);
        }
        
        /// <summary>
        /// The modulo wraps Saturday (6) round to Sunday (0).
        /// </summary>
        private DayOfWeek GetNextDayOfWeek(DayOfWeek today) => (DayOfWeek)(((int)today + 1) % 7);
        
        /// <summary>
        /// Both times are built on today's UTC date whatever day the entry covers, so callers
        /// planning a later day use only the time of day. Closing is opening plus Duration and may
        /// fall after midnight. When the local now is on daylight saving time, each converted time
        /// is moved one hour earlier. For example, a conversion giving 10:00 becomes 9:00.
        /// </summary>
        private (DateTime openTime, DateTime closingTime) GetLocalWorkingHoursSpan(Configuration.SupportConfiguration.WorkingHours workingHours)
        {
            var utcToday = _clockService.GetUtcNow().Date;
            var openTimeUtc = utcToday.Add(workingHours.OpenUtc);
            var closingTimeUtc = openTimeUtc.Add(workingHours.Duration);
            var isOnDaylightSaving = _clockService.GetLocalNow().IsDaylightSavingTime();
            var openTimeLocal = !isOnDaylightSaving
                ? _clockService.ConvertToLocal(openTimeUtc)
                : _clockService.ConvertToLocal(openTimeUtc).AddHours(-1);
            var closingTimeLocal = !isOnDaylightSaving
                ? _clockService.ConvertToLocal(closingTimeUtc)
                : _clockService.ConvertToLocal(closingTimeUtc).AddHours(-1);
            return (openTimeLocal, closingTimeLocal);
        }
    }
}
