/*
 * Shows a date-only picker dialog and passes the first date the user picks to DateTimeSubject.
 * Start creates and shows the picker, then subscribes to its DateSubject. The callback builds a
 * DateTime from the year, month and day, dismisses and disposes the picker, and emits that date
 * once. It then completes and disposes DateTimeSubject and drops its own subscription, so each
 * instance delivers at most one date.
 */
using System;
using System.Reactive.Subjects;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class DateTimeGetter
    {
        DateTimePickerFragment _datePickerFragment;
        readonly FragmentManager _manager;
        /// <summary>
        /// Consumers subscribe here before or after calling Start. The subject receives exactly one
        /// OnNext followed by OnCompleted, and is disposed right after.
        /// </summary>
        public Subject<DateTime> DateTimeSubject = new Subject<DateTime>();
        IDisposable _dateSub;

        public DateTimeGetter(FragmentManager manager)
        {
            _manager = manager;
        }

        public void Start()
        {
            _datePickerFragment = DateTimePickerFragment.CreateInstance(DateTimePickerType.DatePicker);
            var transaction = _manager.BeginTransaction();
            _datePickerFragment.Show(transaction, "date_dialog");

            // Drops any subscription from an earlier Start call, so an older picker can no longer
            // push a date through this instance.
            _dateSub?.Dispose();
            _dateSub = _datePickerFragment.DateSubject
                .Subscribe(args =>
                {
                    // The values go straight into the DateTime constructor. It throws
                    // ArgumentOutOfRangeException if the month is outside 1–12 or the day does not
                    // exist in that month.
                    var date = new DateTime(args.Year, args.Month, args.DayOfMonth);
                    // Tears down the dialog before emitting, so subscribers never see it still on
                    // screen.
                    _datePickerFragment.Dismiss();
                    _datePickerFragment.Dispose();
                    _datePickerFragment = null;
                    transaction.Dispose();
                    transaction = null;

                    DateTimeSubject.OnNext(date);
                    // Completing right after the single OnNext tells subscribers no further dates
                    // will come from this getter.
                    DateTimeSubject.OnCompleted();
                    DateTimeSubject.Dispose();
                    // The subscription disposes itself from inside its own callback once the date
                    // has been delivered.
                    _dateSub?.Dispose();
                    _dateSub = null;
                });
        }
    }

    public class DateSubjectArgs
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int DayOfMonth { get; set; }

        /// <summary>
        /// The third argument is stored as DayOfMonth.
        /// </summary>
        public DateSubjectArgs(int year, int month, int datOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = datOfMonth;
        }
    }
}
