using System;
using System.Reactive.Subjects;
using Android.App;
using Android.OS;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public enum DateTimePickerType
    {
        DatePicker,
        TimePicker
    }

    /// <summary>
    /// The host's date or time dialog; the picked date (month from 1) or time comes out of its subject.
    /// </summary>
    public class DateTimePickerFragment : DialogFragment
    {
        /// <summary>
        /// The picker type is kept in the arguments so a fragment recreated by the system opens the
        /// same picker.
        /// </summary>
        private const string PickerTypeKey = "picker_type";

        public Subject<DateSubjectArgs> DateSubject { get; } = new Subject<DateSubjectArgs>();

        public Subject<TimeSubjectArgs> TimeSubject { get; } = new Subject<TimeSubjectArgs>();

        public static DateTimePickerFragment CreateInstance(DateTimePickerType pickerType)
        {
            var args = new Bundle();
            args.PutInt(PickerTypeKey, (int)pickerType);

            return new DateTimePickerFragment
            {
                Arguments = args
            };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Both pickers open at the current local date and time.
            var now = DateTime.Now;

            if ((DateTimePickerType)Arguments.GetInt(PickerTypeKey) == DateTimePickerType.TimePicker)
            {
                // False means the clock is shown in 12-hour form.
                return new TimePickerDialog(Activity, (s, e) => TimeSubject.OnNext(new TimeSubjectArgs(e.HourOfDay, e.Minute)), now.Hour, now.Minute, false);
            }

            // Android months count from 0, so March comes out as 2 and is sent on as 3; the
            // starting month is shifted down the same way.
            return new DatePickerDialog(Activity, (s, e) => DateSubject.OnNext(new DateSubjectArgs(e.Year, e.MonthOfYear + 1, e.DayOfMonth)), now.Year, now.Month - 1, now.Day);
        }
    }
}
