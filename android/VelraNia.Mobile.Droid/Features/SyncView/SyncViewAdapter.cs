/*
 * Renders the unsynced-activity list in a RecyclerView as a flat sequence of header rows and
 * clock-event rows. The data is a dictionary keyed by row position, and each value's runtime type
 * decides the row kind: a string becomes a header, and anything else gets a clock-event row.
 * GetItemViewType, OnCreateViewHolder and OnBindViewHolder must agree on that mapping, because the
 * holder created for a view type is cast back to its concrete class when binding.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Extensions;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using VelraNia.Mobile.Droid;

namespace VelraNia.Mobile.Droid.Features.SyncView
{
    internal class SyncViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keys must run from 0 to Count-1 because rows are looked up by position, and a missing
        /// key throws KeyNotFoundException. After the owner replaces the dictionary, it has to call
        /// NotifyDataSetChanged.
        /// </summary>
        public Dictionary<int, object> SyncViewList { get; set; } = new Dictionary<int, object>();

        /// <summary>
        /// A null list counts as zero rows.
        /// </summary>
        public override int ItemCount => SyncViewList?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var row = SyncViewList[position];

            // A value that is neither a string nor a ClockEvent still gets a detail holder from
            // GetItemViewType, but it falls through here unbound.
            switch (row)
            { 
                case string text:
                    var headerViewHolder = (SyncHeaderViewHolder) holder;
                    headerViewHolder.Bind(text);
                    break;
                case ClockEvent clockEvent:
                    var itemViewHolder = (SyncDetailsViewHolder) holder;
                    itemViewHolder.Bind(clockEvent);
                    break;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Only the two ItemType values are accepted; GetItemViewType never produces any other.
            switch ((ItemType)viewType)
            { 
                case ItemType.Header:
                    var headerView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.fragment_sync_header, parent, false);
                    return new SyncHeaderViewHolder(headerView);
                case ItemType.SyncItem:
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.fragment_sync_details, parent, false);
                    return new SyncDetailsViewHolder(itemView);
                default:
                    throw new System.NotSupportedException($"Sync view type ${viewType} not supported");
            }
        }

        public override int GetItemViewType(int position)
        {
            var row = SyncViewList[position];
            // Header maps to 0 and SyncItem to 1, the default enum values.
            return row is string ? (int)ItemType.Header : (int)ItemType.SyncItem;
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
                _headerView = itemView.FindViewById<TextView>(Resource.Id.fragment_sync_header);
            }

            public void Bind(string headerText)
            {
                _headerView.Text = headerText;
            }
        }

        private class SyncDetailsViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _jobNameTextView;
            private readonly TextView _taskNameTextView;
            private readonly TextView _totalTimeTextView;
            private readonly TextView _toFromTimeTextView;

            public SyncDetailsViewHolder(View view) : base(view)
            {
                _jobNameTextView = view.FindViewById<TextView>(Resource.Id.syncview_details_item_job);
                _taskNameTextView = view.FindViewById<TextView>(Resource.Id.syncview_details_item_task);
                _totalTimeTextView = view.FindViewById<TextView>(Resource.Id.syncview_details_totalTime);
                _toFromTimeTextView = view.FindViewById<TextView>(Resource.Id.syncview_details_to_from);
            }

            /// <summary>
            /// The time range joins the preformatted start and end with a spaced dash, for example
            /// "start - end". The total comes from GetDuration, rendered as hours and minutes by
            /// GetHourMinuteString.
            /// </summary>
            public void Bind(ClockEvent clockEvent)
            {
                _jobNameTextView.Text = clockEvent.JobNameRealTime;
                _taskNameTextView.Text = clockEvent.TaskNameRealTime;
                var duration = clockEvent.GetDuration();
                _totalTimeTextView.Text = duration.GetHourMinuteString();
                _toFromTimeTextView.Text = clockEvent.StartFormatted + " - " + clockEvent.EndFormatted;
            }
        }
    }
}
