/*
 * Defines the repeat and state filter options and the contract for editing a calendar-based
 * reminder trigger. Each row's tap is streamed, and each Select method starts from the current
 * value and answers through a callback carrying a value and a nullable Exception. The caller sets
 * the labels and the visibility of the weekly days row.
 */
using System;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.Domain.Reminders;

#nullable enable

namespace VelraNia.Mobile.UI.Views
{
    public enum RepeatingType
    {
        /// <summary>
        /// None is -1, so default(RepeatingType) is Daily (0), not None.
        /// </summary>
        None = -1,
        Daily = 0,
        Weekly = 1
    }

    public enum StateFilter
    {
        /// <summary>
        /// The values are powers of two and can be combined; for example, ClockedIn | ClockedOut
        /// gives 5. The picker itself passes an array instead.
        /// </summary>
        ClockedIn = 0x0001,
        OnBreak = 0x0002,
        ClockedOut = 0x0004,
        Break = OnBreak
    }

    public interface ICalendarBasedTriggerView : ITaggedView, IView
    {
        IObservable<object?> ReminderDateTap { get; }

        IObservable<object?> ReminderTimeTap { get; }

        IObservable<object?> RepeatingTypeTap { get; }

        IObservable<object?> DaysOfWeekTap { get; }

        IObservable<object?> StateFiltersTap { get; }

        void SelectReminderDate(DateTime currentDate, Action<DateTime,Exception?> callback);

        void SelectReminderTime(TimeSpan currentTime, Action<TimeSpan,Exception?> callback);

        void SelectRepeatingType(RepeatingType currentType, Action<RepeatingType,Exception?> callback);

        void SelectDaysOfWeek(RepeatDaysFlags currentDayFlags, Action<RepeatDaysFlags,Exception?> callback);

        void SelectStateFilters(StateFilter[] currentStates, Action<StateFilter[],Exception?> callback);

        void SetRemindOnDateLabel(string? label);

        void SetRemindOnTimeLabel(string? label);

        void SetRepeatTypeLabel(string? label);

        void SetWeeklyRepeatDaysLabel(string? label);

        void SetFilterLabel(string ? label);

        void SetWeeklyDaysVisible(bool isVisible);
    }
}
