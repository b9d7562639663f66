/*
 * Shows a flat, row-indexed list of sync data in a RecyclerView, where string entries become
 * header rows and ClockEvent entries become detail rows. GetItemViewType and OnCreateViewHolder
 * pick a layout and holder from each entry's runtime type. OnBindViewHolder then casts the holder
 * to match and fills it. The list is replaced from outside through SyncViewList, and the caller
 * must notify the adapter afterwards.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Utilities;

namespace VelraNia.Support.Droid.Features.SyncView
{
    internal class SyncViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keys must run from 0 to Count-1, because ItemCount is the entry count and each row looks
        /// up its entry by position; a missing key throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, object> SyncViewList { get; set; } = new Dictionary<int, object>();

        /// <summary>
        /// A null list reports zero rows instead of throwing.
        /// </summary>
        public override int ItemCount => SyncViewList?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The holder's type was chosen by GetItemViewType from this same entry, so the casts
            // below line up with the entry's type.
            var o = SyncViewList[position];
            switch (o)
            {
                case string header:
                    ((SyncHeaderViewHolder) holder).Bind(header);
                    break;
                case ClockEvent clockEvent:
                    ((SyncDetailsViewHolder) holder).Bind(clockEvent);
                    break;
                // Entries that are neither string nor ClockEvent get a SyncDetailsViewHolder but
                // are left unbound.
                default:
                    return;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // viewType is the value returned by GetItemViewType, so only the two enum values can
            // arrive here from that method.
            switch ((ItemType) viewType)
            {
                case ItemType.Header:
                    return new SyncHeaderViewHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.item_sync_view_header_cell, parent, false));
                case ItemType.SyncItem:
                    return new SyncDetailsViewHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.item_sync_view_cell, parent, false));
                default: throw new NotSupportedException($"Sync view type ${viewType} not supported");
            }
        }

        public override int GetItemViewType(int position)
        {
            // Only strings count as headers; every other value, including ClockEvent, maps to
            // SyncItem.
            if (SyncViewList[position] is string)
            {
                return (int) ItemType.Header;
            }

            return (int) ItemType.SyncItem;
        }

        private enum ItemType
        {
            Header,
            SyncItem
        }

        private class SyncHeaderViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _headerView;

            public SyncHeaderViewHolder(View itemView) : base(itemView)
            {
                _headerView = itemView.FindViewById<TextView>(Resource.Id.sync_view_header_textview);
            }

            public void Bind(string headerText)
            {
                _headerView.Text = headerText;
            }
        }

        private class SyncDetailsViewHolder : RecyclerView.ViewHolder
        {
            /// <summary>
            /// Hours print as-is and minutes are padded to two digits, so 1 hour 5 minutes renders
            /// as "1h 05m".
            /// </summary>
            private const string TimeFormat = "{0}h {1:D2}m";
            private readonly TextView _jobNameTextView;
            private readonly TextView _taskNameTextView;
            private readonly TextView _totalTimeTextView;
            private readonly TextView _toFromTimeTextView;

            public SyncDetailsViewHolder(View view) : base(view)
            {
                _jobNameTextView = view.FindViewById<TextView>(Resource.Id.sync_view_job_name_text_view);
                _taskNameTextView = view.FindViewById<TextView>(Resource.Id.sync_view_task_name_text_view);
                _totalTimeTextView = view.FindViewById<TextView>(Resource.Id.sync_view_total_time_text_view);
                _toFromTimeTextView = view.FindViewById<TextView>(Resource.Id.sync_view_time_from_to_text_view);
            }

            public void Bind(ClockEvent clockEvent)
            {
                _jobNameTextView.Text = clockEvent.JobName;
                _taskNameTextView.Text = clockEvent.TaskName;
                var duration = clockEvent.GetDuration();
                // TimeSpan.Hours is the hour component only (0–23), so whole days in the duration
                // are not counted.
                _totalTimeTextView.Text = string.Format(TimeFormat, duration.Hours, duration.Minutes);
                _toFromTimeTextView.Text = clockEvent.StartFormatted + " - " + clockEvent.EndFormatted;
            }
        }
    }
}
