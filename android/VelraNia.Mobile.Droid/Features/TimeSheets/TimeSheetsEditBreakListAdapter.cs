using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    /// <summary>
    ///     The breaks of a time segment; when they can be edited each row picks its start and end time or removes the break.
    /// </summary>
    public class TimeSheetsEditBreakListAdapter : RecyclerView.Adapter
    {
        private readonly bool _canEdit;
        /// <summary>
        /// The models here are edited in place by the pickers below. Anything holding the same
        /// instances sees the new times.
        /// </summary>
        private List<ClockEventBreakModel> _breaks;

        public IEnumerable<ClockEventBreakModel> Breaks => _breaks;

        public override int ItemCount => _breaks.Count;

        public TimeSheetsEditBreakListAdapter(IEnumerable<ClockEventBreakModel> breaks, bool canEdit)
        {
            // Null becomes an empty list, so ItemCount is never thrown on.
            _breaks = breaks?.ToList() ?? new List<ClockEventBreakModel>();
            _canEdit = canEdit;
        }

        /// <summary>
        /// Unlike the constructor, this expects a non-null sequence. The result is copied into a
        /// new list.
        /// </summary>
        public void SetBreaks(IEnumerable<ClockEventBreakModel> breaks)
        {
            _breaks = breaks.ToList();
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.timesheets_edit_break_item, parent, false);
            return new BreakViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var breakHolder = (BreakViewHolder)holder;
            var @break = _breaks[position];

            breakHolder.Title.Text = LocalizedStrings.Break;
            breakHolder.Start.Text = @break.Start.DateTime.GetShortTimeString();
            breakHolder.End.Text = @break.End.DateTime.GetShortTimeString();
            // The listeners below are attached either way. Disabled buttons deliver no clicks, and
            // Delete is hidden.
            breakHolder.Start.Enabled = _canEdit;
            breakHolder.End.Enabled = _canEdit;
            breakHolder.Delete.Text = LocalizedStrings.Delete;
            breakHolder.Delete.Visibility = _canEdit ? ViewStates.Visible : ViewStates.Gone;

            breakHolder.Start.SetOnClickListener(new OnClickListener(v =>
            {
                Dialogs.PickTime(v.Context, @break.Start.TimeOfDay, time =>
                {
                    // Keeps the break's day and offset and replaces only the time of day. A break
                    // at 12:00 picked to 13:15 stays on the same day and offset.
                    @break.Start = new DateTimeOffset(@break.Start.Date.Add(time), @break.Start.Offset);
                    // Refreshes the whole list so this row's button text shows the new time.
                    NotifyDataSetChanged();
                }).Show();
            }));

            breakHolder.End.SetOnClickListener(new OnClickListener(v =>
            {
                Dialogs.PickTime(v.Context, @break.End.TimeOfDay, time =>
                {
                    @break.End = new DateTimeOffset(@break.End.Date.Add(time), @break.End.Offset);
                    NotifyDataSetChanged();
                }).Show();
            }));

            breakHolder.Delete.SetOnClickListener(new OnClickListener(_ =>
            {
                // Removes the captured model. Breaks reflects the change at once, because it
                // returns this same list.
                _breaks.Remove(@break);
                NotifyDataSetChanged();
            }));
        }

        private class BreakViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title { get; }
            public Button Start { get; }
            public Button End { get; }
            public Button Delete { get; }

            public BreakViewHolder(View view) : base(view)
            {
                Title = view.FindViewById<TextView>(Resource.Id.timesheets_edit_break_text_title);
                Start = view.FindViewById<Button>(Resource.Id.timesheets_edit_break_button_start);
                End = view.FindViewById<Button>(Resource.Id.timesheets_edit_break_button_end);
                Delete = view.FindViewById<Button>(Resource.Id.timesheets_edit_break_button_delete);
            }
        }
    }
}
