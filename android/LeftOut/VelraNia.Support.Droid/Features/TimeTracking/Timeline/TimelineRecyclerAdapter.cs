/*
 * Feeds a RecyclerView with a flat timeline built from job items: each job becomes a header row
 * followed by clock rows and GPS section rows, with one HIMLT row at the end. SetData flattens the
 * input and resets the selection. OnBindViewHolder sends row clicks to ItemSelected, which expands
 * or collapses sections by splicing their child rows into DataItems. ItemSelected also moves the
 * highlight through SelectedPosition and CurrentSection and pushes taps to the subjects given to
 * the constructor. Each call to ItemSelected ends with NotifyDataSetChanged, so all rows rebind
 * with fresh positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.UI.TimeTracking.Timeline;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Features.TimeTracking.Timeline
{
    /// <summary>
    /// Adapter for HOS Timeline RecyclerView
    /// </summary>
    internal class TimelineRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Custom view data items list
        /// </summary>
        public List<TimelineBaseDataItem> DataItems { get; private set; }

        /// <summary>
        /// The section that owns the current highlight; its IsSelected is cleared when another
        /// section or a non-GPS row takes over, and SetData resets it to null.
        /// </summary>
        public GpsTrakSectionDataItem CurrentSection { get; set; }

        /// <summary>
        /// Handler for removing polylines from GoogleMap object
        /// </summary>
        public Action RemovePolylines { get; set; }
        /// <summary>
        /// Index in DataItems of the highlighted row, or -1 for none; it must be shifted whenever
        /// section rows are inserted or removed ahead of it.
        /// </summary>
        public int SelectedPosition { get; set; } = -1;

        /// <summary>
        /// The adapter only calls OnNext on these subjects; subscribers elsewhere react to the
        /// taps.
        /// </summary>
        private readonly Subject<TimelineDataItem> _itemTapSub;
        private readonly Subject<TimelineDataItem> _gpsTrakSectionTapSub;
        private readonly Subject<GpsTrakItem> _gpsTrakItemTapSub;
        private readonly Subject<object> _himltTapSub;

        /// <summary>
        /// View type ids returned by GetItemViewType and matched in OnCreateViewHolder; the two
        /// switches must stay in step.
        /// </summary>
        private const int HeaderItemType = 1;
        private const int ClockDataItemType = 2;
        private const int GpsTrakSectionType = 3;
        private const int GpsTrakItemType = 4;
        private const int HimltItemType = 5;

        /// <summary>
        /// Returned for an unknown item class; OnCreateViewHolder throws ArgumentException on it.
        /// </summary>
        private const int InvalidType = -1;

        public TimelineRecyclerAdapter(Subject<TimelineDataItem> itemTapSub,
            Subject<TimelineDataItem> gpsTrakSectionTapSub,
            Subject<GpsTrakItem> gpsTrakItemTapSub, 
            Subject<object> himltTapSub)
        {
            _itemTapSub = itemTapSub;
            _gpsTrakItemTapSub = gpsTrakItemTapSub;
            _gpsTrakSectionTapSub = gpsTrakSectionTapSub;
            _himltTapSub = himltTapSub;
        }

        /// <summary>
        /// Zero until SetData has run, because DataItems starts null.
        /// </summary>
        public override int ItemCount => DataItems?.Count ?? 0;

        /// <summary>
        /// Set recycler view data
        /// </summary>
        /// <param name="data"></param>
        public void SetData(IReadOnlyCollection<TimelineJobItem> data)
        {
            // The old positions no longer apply to the new list, so selection and the current
            // section are cleared here.
            DataItems = FlattenItems(data);
            SelectedPosition = -1;
            CurrentSection = null;
        }

        /// <summary>
        /// Flattens out the job data into a readable list for the adapter
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private List<TimelineBaseDataItem> FlattenItems(IReadOnlyCollection<TimelineJobItem> data)
        {
            // Example: job A with [clock, GPS container of count 2] and job B with [clock] gives
            // [header A, clock, section, header B, clock, HIMLT].
            List<TimelineBaseDataItem> allItems = new List<TimelineBaseDataItem>();

            // Null or empty input returns an empty list, so no HIMLT row is added.
            if (!data.IsNullOrEmpty())
            {
                foreach (TimelineJobItem jobItem in data)
                {
                    allItems.Add(new TimelineHeaderDataItem(jobItem.JobName, jobItem.JobDurationDisplay));

                    foreach (TimelineDataItem item in jobItem.Items)
                    {
                        // A GPS container with a count of zero is shown as a plain clock row
                        // rather than as a section.
                        if (item.ItemType == TimelineDataItemType.GpsTrakContainer && item.Count > 0)
                        {
                            GpsTrakSectionDataItem section = new GpsTrakSectionDataItem(item);
                            allItems.Add(section);
                        }
                        else
                        {
                            ClockCellDataItem di = new ClockCellDataItem(item);
                            allItems.Add(di);
                        }
                    }
                }
                // Last item is HIMLT
                allItems.Add(new HimltDataItem());
            }

            return allItems;
        }

        public override int GetItemViewType(int position)
        {
            TimelineBaseDataItem item = DataItems[position];

            switch (item)
            {
                case TimelineHeaderDataItem _:
                    return HeaderItemType;
                case ClockCellDataItem _:
                    return ClockDataItemType;
                case GpsTrakSectionDataItem _:
                    return GpsTrakSectionType;
                // GpsTrakDataItem rows never come from FlattenItems; they appear only after
                // AddSectionItems splices a section's children in.
                case GpsTrakDataItem _:
                    return GpsTrakItemType;
                case HimltDataItem _:
                    return HimltItemType;
                default:
                    return InvalidType;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            LayoutInflater inflater = LayoutInflater.From(parent.Context);

            switch (viewType)
            {
                case HeaderItemType:
                    return new TimelineHeaderViewHolder(inflater.Inflate(Resource.Layout.item_timeline_header_cell, parent, false));
                case ClockDataItemType:
                    return new ClockCellViewHolder(inflater.Inflate(Resource.Layout.item_timeline_clockevent_cell, parent, false));
                case GpsTrakSectionType:
                    return new GpsTrakSectionViewHolder(inflater.Inflate(Resource.Layout.item_timeline_gpstrak_container_cell, parent, false));
                case GpsTrakItemType:
                    return new GpsTrakItemViewHolder(inflater.Inflate(Resource.Layout.item_timeline_gpstrak_cell, parent, false));
                case HimltItemType:
                    return new HimltViewHolder(inflater.Inflate(Resource.Layout.item_himlt_cell, parent, false));
                default:
                    throw new ArgumentException("Could not resolve view type", nameof(viewType));
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            // Each cast assumes the holder was created for the view type GetItemViewType gave this
            // position. Click handlers capture the position at bind time, which stays correct
            // because every change to the list is followed by a full rebind.
            switch (DataItems[position])
            {
                case TimelineHeaderDataItem hdi:
                    (viewHolder as TimelineHeaderViewHolder).Bind(hdi);
                    break;
                case ClockCellDataItem cdi:
                    (viewHolder as ClockCellViewHolder).CellItem = cdi;

                    ClockCellViewHolder cellViewHolder = viewHolder as ClockCellViewHolder;
                    cellViewHolder.Bind();

                    cellViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                    {
                        ItemSelected(position);
                    }));
                    break;
                case GpsTrakSectionDataItem sectionDataItem:
                    (viewHolder as GpsTrakSectionViewHolder).CellItem = sectionDataItem;
                    GpsTrakSectionViewHolder gpsTrakSectionViewHolder = viewHolder as GpsTrakSectionViewHolder;
                    // Section rows are refreshed through ToggleViewState instead of Bind.
                    gpsTrakSectionViewHolder.ToggleViewState();

                    gpsTrakSectionViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                    {
                        ItemSelected(position);
                    }));
                    break;
                case GpsTrakDataItem gpsTrakItemDataItem:
                    (viewHolder as GpsTrakItemViewHolder).CellItem = gpsTrakItemDataItem;

                    GpsTrakItemViewHolder holder = viewHolder as GpsTrakItemViewHolder;
                    holder.Bind();

                    holder.ItemView.SetOnClickListener(new OnClickListener(v =>
                    {
                        ItemSelected(position);
                    }));
                    break;
                // Only the label is clickable, and the tap emits the adapter itself; it never goes
                // through ItemSelected. Header rows get no click handler.
                case HimltDataItem _:
                    (viewHolder as HimltViewHolder).Label.SetOnClickListener(new OnClickListener(v =>
                    {
                        _himltTapSub.OnNext(this);
                    }));
                    break;
            }
        }

        private void ItemSelected(int adapterPosition)
        {
            TimelineBaseDataItem item = DataItems[adapterPosition];

            // Tapping a collapsed section expands and selects it; tapping an expanded one only
            // collapses it.
            if (item.Type == CellType.GpsTrakSection)
            {
                GpsTrakSectionDataItem section = item as GpsTrakSectionDataItem;

                if (section.State == SectionState.Collapsed)
                {
                    // This must run before AddSectionItems overwrites SelectedPosition, or the old
                    // row would stay highlighted.
                    DeselectCurrentItem();

                    // Deselect 
                    if (CurrentSection != null && CurrentSection != section)
                        CurrentSection.IsSelected = false;

                    // Children go directly below the section row.
                    AddSectionItems(section, adapterPosition + 1);

                    section.IsSelected = true;
                    section.State = SectionState.Expanded;
                    CurrentSection = section;

                    _gpsTrakSectionTapSub.OnNext(section.DataItem);
                }
                else
                {
                    // Collapsing leaves CurrentSection unchanged.
                    RemoveSectionItems(section, adapterPosition + 1);
                    section.State = SectionState.Collapsed;
                }
            }
            else
            {
                // Clock and GPS item taps both clear the previous row first; the new row is
                // flagged once its branch has finished.
                DeselectCurrentItem();

                // Handle other view types that aren't a GpsTrakSection
                if (item.Type == CellType.GpsTrakItem)
                {
                    GpsTrakDataItem trakItem = item as GpsTrakDataItem;

                    // If we've selected a new section -> deselect current section and push data to map fragment
                    if (CurrentSection == null || CurrentSection != trakItem.ParentSection)
                    {
                        if (CurrentSection != null)
                            CurrentSection.IsSelected = false;

                        _gpsTrakSectionTapSub.OnNext(trakItem.ParentSection.DataItem);
                    }

                    trakItem.ParentSection.IsSelected = true;
                    CurrentSection = trakItem.ParentSection;
                    _gpsTrakItemTapSub.OnNext(trakItem.DataItem);
                }
                else
                {
                    if (CurrentSection != null)
                    {
                        // The current section is located in DataItems by SectionId and unflagged
                        // there before the clock row is reported.
                        TimelineBaseDataItem sectionItem = DataItems.Find(a =>
                        {
                            return a is GpsTrakSectionDataItem b && b.DataItem.SectionId == CurrentSection.DataItem.SectionId;
                        });

                        (sectionItem as GpsTrakSectionDataItem).IsSelected = false;
                        CurrentSection = null;
                    }
                        
                    RemovePolylines();
                    _itemTapSub.OnNext((item as ClockCellDataItem).DataItem);
                }

              
                item.IsSelected = true;
                SelectedPosition = adapterPosition;
            }

            // A full refresh is used because rows may have been inserted or removed above other
            // rows.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Inserts all items within a section into the adapter data items
        /// </summary>
        /// <param name="section"></param>
        /// <param name="insertPosition"></param>
        public void AddSectionItems(GpsTrakSectionDataItem section, int insertPosition)
        {
            // Indexes Items[0], so the section is assumed to hold at least one child. Example: a
            // section at position 3 inserts its children from 4, and the first child becomes the
            // selected row at 4.
            section.Items[0].IsSelected = true;
            SelectedPosition = insertPosition;
            DataItems.InsertRange(insertPosition, section.Items);
            _gpsTrakItemTapSub.OnNext(section.Items[0].DataItem);
        }

        /// <summary>
        /// Removes all GpsTrak items from the adapter data
        /// </summary>
        /// <param name="section"></param>
        private void RemoveSectionItems(GpsTrakSectionDataItem section, int removePosition)
        {
            // If the collapsing section holds the highlight, the highlight is dropped. Otherwise a
            // selection after the section moves up: removing 4 children at 4 moves a selection at
            // 10 to 6.
            if (section.IsSelected)
            {
                DeselectCurrentItem();
                SelectedPosition = -1;
            }
            else if (SelectedPosition > removePosition)
            {
                SelectedPosition -= section.Items.Count;
            }
            
            DataItems.RemoveRange(removePosition, section.Items.Count);
        }

        /// <summary>
        /// Deselects the current selected item if there is one
        /// </summary>
        private void DeselectCurrentItem()
        {
            // Position 0 is skipped; FlattenItems always puts a header there.
            if (SelectedPosition > 0)
                DataItems[SelectedPosition].IsSelected = false;
        }
    }
}
