/*
 * Lists the days of a partial-day request as rows of date, start time and length in hours, and
 * lets the user edit each row. The start time comes from a DateTimePickerFragment; the length
 * comes from a bottom sheet with an hour wheel and a quarter-hour wheel. Each accepted edit builds
 * a new ItemDay with the same Id and pushes it to ItemChangeSubject. The owner then replaces the
 * list and rebinds. Any edit whose end would pass midnight is rejected with a toast and no event.
 */
using System.Collections.Generic;
using System.Globalization;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.UI;
using Google.Android.Material.BottomSheet;
using System;
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Common;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffSelectHoursAdapter : RecyclerView.Adapter
    {
        private readonly FragmentManager _supportFragmentManager;
        private BottomSheetDialog _numberPickerDialog;
        private readonly LayoutInflater _layoutInflater;
        /// <summary>
        /// Weekday name and a numeric day/month pair on two lines, in the orderings given, for the
        /// date cell.
        /// </summary>
        private readonly IDateTimeFormat _dateTimeFormat = CSDateTimeLocale.CreateFormat(
            "dddd\r\nM/d", "dddd\r\nd/M", "dddd\r\nM/d");

        /// <summary>
        /// Subscription to the time picker that is open now, so at most one picker result reaches
        /// the subject.
        /// </summary>
        private IDisposable _timeSub;

        #region Daysview Holder class

        /// <summary>
        /// Rows are fetched by adapter position in OnBindViewHolder, so keys must match row
        /// positions 0..Count-1.
        /// </summary>
        public Dictionary<int, ItemDay> ItemDays { get; set; }

        public override int ItemCount => ItemDays.Count;

        public class DaysViewHolder : RecyclerView.ViewHolder
        {
            public TextView DateItem { get; set; }
            public Button TimeItem { get; set; }
            public Button HoursItem { get; set; }
            public DaysViewHolder(View itemView) : base(itemView)
            {
                DateItem = itemView.FindViewById<TextView>(Resource.Id.tvDate);
                TimeItem = itemView.FindViewById<Button>(Resource.Id.tvTime);
                HoursItem = itemView.FindViewById<Button>(Resource.Id.tvHours);
            }
        }

        public class ItemDay
        {
            public int Id { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public decimal EndHours { get; set; }
        }

        #endregion

        public TimeOffSelectHoursAdapter(List<ItemDay> itemDays, FragmentManager supportFragmentManager, LayoutInflater layoutInflater)
        {
            ItemDays = itemDays.IndexedByRow();
            _supportFragmentManager = supportFragmentManager;
            _layoutInflater = layoutInflater;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The item captured here is the bound snapshot; edits produce new ItemDay objects
            // instead of changing it.
            var item = ItemDays[position];
            var vh = holder as DaysViewHolder;
            
            vh.DateItem.Text = new CSDateTimeLocale(item.Start, App.User.DateTimeFormat).FormattedAs(_dateTimeFormat);
            // Seconds are dropped and invariant culture is used, so a 9:05 start reads "9:05 AM".
            vh.TimeItem.Text = new DateTime(item.Start.Year, item.Start.Month, item.Start.Day, item.Start.Hour, item.Start.Minute, 0).ToString("h:mm tt", CultureInfo.InvariantCulture);
            // Values up to 1 use the singular word, for example "0.5 Hour" and "1 Hour", and "1.25
            // Hours" above that.
            vh.HoursItem.Text = item.EndHours <= (decimal)1 ? $"{item.EndHours} {LocalizedStrings.Hour}" : $"{item.EndHours} {LocalizedStrings.Hours}";
            vh.TimeItem.SetOnClickListener(new OnClickListener(v =>
            {
                var dateTimePicker = DateTimePickerFragment.CreateInstance(DateTimePickerType.TimePicker);
                dateTimePicker.Show(_supportFragmentManager, "time_picker");

                // Drops the subscription to an earlier picker before listening to the new one.
                _timeSub?.Dispose();
                _timeSub = dateTimePicker.TimeSubject.Subscribe(args =>
                {
                    // Keeps the row's date and swaps in the picked hour and minute, then checks
                    // that start plus length ends on the same day. A 4-hour row moved to 9:30 PM
                    // would end at 1:30 AM and is refused.
                    var startTime = new DateTime(item.Start.Year, item.Start.Month, item.Start.Day, args.HourOfDay, args.Minutes, 0);
                    var endDateTime = startTime.AddMinutes((double)item.EndHours * 60);
                    if (item.Start.Date == endDateTime.Date)
                    {
                        var itemDay = new ItemDay
                        {
                            Id = item.Id,
                            Start = startTime,
                            EndHours = item.EndHours,
                            End = startTime.AddMinutes((double) item.EndHours * 60)
                        };

                        vh.TimeItem.Text = new DateTime(item.Start.Year, item.Start.Month, item.Start.Day, args.HourOfDay, args.Minutes, 0).ToString("h:mm tt", CultureInfo.InvariantCulture);
                        ItemChangeSubject.OnNext(itemDay);
                    }
                    else
                    {
                        Toast.MakeText(v.Context, LocalizedStrings.InvalidDayThisTimeExtendsIntoTheNextDay, ToastLength.Short).Show();
                    }
                });
            }));

            vh.HoursItem.SetOnClickListener(new OnClickListener(v =>
            {
                _numberPickerDialog = new BottomSheetDialog(v.Context);
                var numberPickerDialogView = _layoutInflater.Inflate(Resource.Layout.fragment_number_picker, null);
                _numberPickerDialog.SetContentView(numberPickerDialogView);

                NumberPicker hoursPicker = numberPickerDialogView.FindViewById<NumberPicker>(Resource.Id.numberPickerHours);
                NumberPicker fractionPicker = numberPickerDialogView.FindViewById<NumberPicker>(Resource.Id.numberPickerFraction);

                // Splits the current length into the two wheels: 4.5 hours gives hours 4 and
                // fraction 30, formatted "30".
                var hours = (int)item.EndHours;
                var hourFraction = (int)((item.EndHours % 1.0m * 60));
                var minutes = hourFraction.ToString("00");

                hoursPicker.MinValue = 0;
                hoursPicker.MaxValue = 23;
                hoursPicker.Value = hours;

                // The fraction wheel is 1-based over these labels. At 23 hours only "00" is
                // offered, which caps a day at 23 hours. The other hour values get the four
                // quarter-hour labels.
                var fragStr = new []{"00","15","30","45"};
                var fragStr23 = new[] { fragStr[0] };
                var fragStr0 = new[] { "00", "15", "30", "45" };
                fractionPicker.MinValue = 1;
                switch (hoursPicker.Value)
                {
                    case 0:
                        fractionPicker.MaxValue = fragStr0.Length;
                        fractionPicker.SetDisplayedValues(fragStr0);
                        break;
                    
                    case 23:
                        fractionPicker.MaxValue = fragStr23.Length;
                        fractionPicker.SetDisplayedValues(fragStr23);
                        break;
                    
                    default:
                        fractionPicker.MaxValue = fragStr.Length;
                        fractionPicker.SetDisplayedValues(fragStr);
                        break;
                }
                // Selects the label that matches the current minutes; for 4.5 hours, "30" is at
                // index 2, so the wheel value is 3.
                fractionPicker.Value = hoursPicker.Value == 23 ? 
                    Array.IndexOf(fragStr23, minutes) + 1 : hoursPicker.Value == 0 ? 
                        Array.IndexOf(fragStr0, minutes) + 1 : Array.IndexOf(fragStr, minutes) + 1;

                // When the hour wheel moves, the fraction labels and their maximum are swapped for
                // the new hour, so going to 23 leaves only "00".
                hoursPicker.SetOnValueChangedListener(new OnNumberPickerValueChangedListener((np, ov, nv) =>
                {
                    switch (nv)
                    {
                        case 0:
                            if (ov == 23)
                            {
                                fractionPicker.SetDisplayedValues(fragStr0);
                                fractionPicker.MaxValue = fragStr0.Length;
                            }
                            else
                            {
                                fractionPicker.MaxValue = fragStr0.Length;
                                fractionPicker.SetDisplayedValues(fragStr0);
                            }
                            break;
                        case 23:
                            fractionPicker.MaxValue = fragStr23.Length;
                            fractionPicker.SetDisplayedValues(fragStr23);
                            break;
                        default:
                            fractionPicker.SetDisplayedValues(fragStr);
                            fractionPicker.MaxValue = fragStr.Length;
                            break;
                    }
                    fractionPicker.Invalidate();
                }));

                var doneButton = numberPickerDialogView.FindViewById<Button>(Resource.Id.doneButton);
                doneButton.Text = LocalizedStrings.Done;
                doneButton.SetOnClickListener(new OnClickListener(btn =>
                {
                    // Maps the wheel back to decimal hours: hour 4 with fraction value 3 gives
                    // index 2, "30", ceil(30/15)/4 = 0.5, so hr = 4.5.
                    var fractionHours = fractionPicker.Value - 1;
                    var fr = hoursPicker.Value == 23 ? 
                        fragStr23[fractionHours] : hoursPicker.Value == 0 ? 
                            fragStr0[fractionHours] : fragStr[fractionHours];
                    var hr = Convert.ToDecimal(hoursPicker.Value + (Math.Ceiling(Convert.ToDouble(fr) / 15) / 4));
                    // The sheet closes before validation, so a rejected length needs a fresh tap
                    // to retry.
                    _numberPickerDialog.Dismiss();

                    // Same midnight rule as the time picker: a row starting at 8:00 PM cannot take
                    // 4.5 hours.
                    var endDateTime = item.Start.AddMinutes((double)hr * 60);
                    if (item.Start.Date == endDateTime.Date)
                    {
                        vh.HoursItem.Text = hr <= (decimal)1 ? $"{hr} {LocalizedStrings.Hour}" : $"{hr} {LocalizedStrings.Hours}";
                        var itemDay = new ItemDay
                        {
                            Id = item.Id,
                            Start = item.Start,
                            EndHours = hr,
                            End = item.Start.AddMinutes((double)hr * 60)
                        };

                        ItemChangeSubject.OnNext(itemDay);
                    }
                    else
                    {
                        Toast.MakeText(btn.Context, LocalizedStrings.InvalidDayThisTimeExtendsIntoTheNextDay, ToastLength.Short).Show();
                    }
                }));

                // The wheel titles are set after Show, on the view that the sheet already holds.
                _numberPickerDialog.Show();
                var hoursTitle = numberPickerDialogView.FindViewById<TextView>(Resource.Id.tvHoursTitle);
                hoursTitle.Text = LocalizedStrings.Hr;
                var minutesTitle = numberPickerDialogView.FindViewById<TextView>(Resource.Id.tvFractionTitle);
                minutesTitle.Text = LocalizedStrings.Min;
            }));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.row_timeoff_selectdays_item, parent,
                false);

            return new DaysViewHolder(view);
        }

        /// <summary>
        /// Emits each accepted row edit, carrying the original Id; the owning fragment subscribes
        /// and rebuilds ItemDays.
        /// </summary>
        public Subject<ItemDay> ItemChangeSubject = new Subject<ItemDay>();
    }
}
