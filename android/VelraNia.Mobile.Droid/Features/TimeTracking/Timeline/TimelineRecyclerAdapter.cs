/*
 * Shows a timeline of jobs as a flat RecyclerView list and publishes taps to the Subjects passed
 * in. SetData flattens each job into a header row followed by its item rows, and ends the list
 * with one HimltDataItem row. DataItems, keyed by row position, drives counting, view-type choice
 * and binding. Taps go through ItemSelected, which updates selection flags, SelectedPosition and
 * CurrentSection. It also inserts or removes a section's child rows, then redraws the whole list.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Linq;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeTracking.Timeline;
using VelraNia.Mobile.UI.TimeTracking.Timeline;

using RecyclerItem = AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    class TimelineRecyclerAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Each tap Subject is supplied by the caller and only has OnNext called on it here, so
		/// whoever subscribes decides what a tap does.
		/// </summary>
		private readonly Subject<TimelineDataItem> _itemTapSub;
        private readonly Subject<TimelineDataItem> _gpsTrakSectionTapSub;
        private readonly Subject<GpsTrakItem> _gpsTrakItemTapSub;
		private readonly Subject<object> _himltTapSub;
		/// <summary>
		/// View-type ids that GetItemViewType returns and OnCreateViewHolder switches on; both must
		/// change together.
		/// </summary>
		private const int HeaderItemType = 1;
		private const int ClockDataItemType = 2;
		private const int GpsTrakSectionType = 3;
		private const int GpsTrakItemType = 4;
		private const int HimltItemType = 5;
		private const int InvalidType = -1;

		/// <summary>
		/// Keyed by row position from 0 upward; it is rebuilt whenever section rows are inserted or
		/// removed.
		/// </summary>
		public Dictionary<int, TimelineBaseDataItem> DataItems { get; private set; }
        /// <summary>
        /// The section whose track was last published; it is used to avoid publishing the same
        /// section again and to clear its highlight.
        /// </summary>
        public GpsTrakSectionDataItem CurrentSection { get; set; }
        public Action RemovePolylines { get; set; }
        /// <summary>
        /// Row index of the selected item, with -1 meaning none; DeselectCurrentItem simply finds
        /// nothing for -1.
        /// </summary>
        public int SelectedPosition { get; set; } = -1;

        public TimelineRecyclerAdapter(Subject<TimelineDataItem> itemTapSub, Subject<TimelineDataItem> gpsTrakSectionTapSub, Subject<GpsTrakItem> gpsTrakItemTapSub, Subject<object> himltTapSub) : base()
        {
            _itemTapSub = itemTapSub;
            _gpsTrakItemTapSub = gpsTrakItemTapSub;
            _gpsTrakSectionTapSub = gpsTrakSectionTapSub;
            _himltTapSub = himltTapSub;
        }

        /// <summary>
        /// Zero before SetData is first called, because DataItems is still null.
        /// </summary>
        public override int ItemCount => DataItems?.Count ?? 0;

        public void SetData(IReadOnlyCollection<TimelineJobItem> data)
        {
            DataItems = FlattenItems(data);
        }

        /// <summary>
        /// Example: job A has a GpsTrak item with Count 3 and a clock item, and job B has one clock
        /// item. That gives keys 0 header A, 1 section, 2 clock, 3 header B, 4 clock and 5 Himlt.
        /// When IsNullOrEmpty reports true, nothing is added, not even the Himlt row.
        /// </summary>
        private Dictionary<int, TimelineBaseDataItem> FlattenItems(IReadOnlyCollection<TimelineJobItem> data)
        {
			var dataItems = new Dictionary<int, TimelineBaseDataItem>();

			if (data.IsNullOrEmpty())
				return dataItems;
			
			var index = 0;
            foreach (var job in data)
			{
				dataItems.Add(index++, new TimelineHeaderDataItem(job.JobName, job.JobDurationDisplay));
                foreach (var item in job.Items)
                {
					// A GpsTrak item with Count 0 falls through and is shown as a plain clock
					// cell, not an expandable section.
					if (item.ItemType == TimelineDataItemType.GpsTrak && item.Count > 0)
                    {
						var section = new GpsTrakSectionDataItem(item);
						dataItems.Add(index++, section);
                    }
					else
                    {
						var clockCell = new ClockCellDataItem(item);
						dataItems.Add(index++, clockCell);
                    }
				}
			}
			dataItems.Add(index++, new HimltDataItem());
			
			return dataItems;
        }

        public override int GetItemViewType(int position)
        {
            switch (DataItems[position])
			{
				case TimelineHeaderDataItem _:
					return HeaderItemType;
				case ClockCellDataItem _:
					return ClockDataItemType;
                case GpsTrakSectionDataItem _:
                    return GpsTrakSectionType;
                case GpsTrakDataItem _:
                    return GpsTrakItemType;
                case HimltDataItem _:
                    return HimltItemType;
			}

			return InvalidType;
        }

        /// <summary>
        /// An unknown view type, such as InvalidType from GetItemViewType, throws here.
        /// </summary>
        public override RecyclerItem OnCreateViewHolder(ViewGroup parent, int viewType)
        {
			var inflater = LayoutInflater.From(parent.Context);
			switch (viewType)
			{
				case HeaderItemType:
					var headerView = inflater.Inflate(Resource.Layout.item_timeline_header, parent, false);
					return new TimelineHeaderViewHolder(headerView);

				case ClockDataItemType:
					var clockCellView = inflater.Inflate(Resource.Layout.item_clock_cell, parent, false);
					return new ClockCellViewHolder(clockCellView);
				
                case GpsTrakSectionType:
                    var gpsTrakSectionView = inflater.Inflate(Resource.Layout.item_timeline_gpstrak_section, parent, false);
                    return new GpsTrakSectionViewHolder(gpsTrakSectionView);
				
                case GpsTrakItemType:
                    var gpsTrakItemView = inflater.Inflate(Resource.Layout.item_timeline_gpstrak, parent, false);
                    return new GpsTrakItemViewHolder(gpsTrakItemView);

                case HimltItemType:
					var himltView = inflater.Inflate(Resource.Layout.item_timeline_address, parent, false);
					return new HimltViewHolder(himltView);

                default:
                    throw new ArgumentException("Could not resolve view type", nameof(viewType));
            }
        }

        public override void OnBindViewHolder(RecyclerItem viewHolder, int position)
        {
			switch (DataItems[position])
			{
				case TimelineHeaderDataItem header:
					var headerHolder = viewHolder as TimelineHeaderViewHolder;
					headerHolder.Bind(header);
					break;
				
                case ClockCellDataItem legacyItem:
					var cellHolder = viewHolder as ClockCellViewHolder;
                    cellHolder.CellItem = legacyItem;
					cellHolder.Bind();
					// The lambda captures the position at bind time. This stays correct because
					// every change made by ItemSelected ends in NotifyDataSetChanged, which
					// rebinds rows with their new positions.
					cellHolder.ItemView.SetOnClickListener(new OnClickListener(v => ItemSelected(position)));
					break;

                case GpsTrakSectionDataItem gpsTrakSectionItem:
                    var gpsTrakSectionHolder = viewHolder as GpsTrakSectionViewHolder;
                    gpsTrakSectionHolder.CellItem = gpsTrakSectionItem;
                    gpsTrakSectionHolder.ToggleViewState();
					gpsTrakSectionHolder.ItemView.SetOnClickListener(new OnClickListener(v => ItemSelected(position)));
                    break;

                case GpsTrakDataItem gpsTrakItem:
                    var gpsTrakHolder = viewHolder as GpsTrakItemViewHolder;
                    gpsTrakHolder.CellItem = gpsTrakItem;
					gpsTrakHolder.Bind();
					gpsTrakHolder.ItemView.SetOnClickListener(new OnClickListener(v => ItemSelected(position)));
                    break;

				case HimltDataItem _:
					var himltHolder = viewHolder as HimltViewHolder;
					himltHolder.Label.SetOnClickListener(new OnClickListener(v => _himltTapSub.OnNext(this)));
					break;

			}
        }

        /// <summary>
        /// Tapping a collapsed section expands it, and tapping an expanded one collapses it.
        /// Tapping a child row or a clock row moves the selection to that row and publishes it.
        /// </summary>
        private void ItemSelected(int adapterPosition)
        {
            var clickedItem = DataItems[adapterPosition];
            if (clickedItem.Type == CellType.GpsTrakSection)
            {
                var clickedSectionItem = clickedItem as GpsTrakSectionDataItem;
                if (clickedSectionItem.State == SectionState.Collapsed)
				{
					// Clears the old selection by its old index before inserting rows, since the
					// insert shifts every later index.
					DeselectCurrentItem();
					if (CurrentSection != null && !ReferenceEquals(CurrentSection, clickedSectionItem))
						CurrentSection.IsSelected = false;

					// AddSectionItems selects the first child and publishes it before the section
					// itself is published below.
					AddSectionItems(clickedSectionItem, adapterPosition + 1);
					clickedSectionItem.IsSelected = true;
					clickedSectionItem.State = SectionState.Expanded;
                    CurrentSection = clickedSectionItem;

                    _gpsTrakSectionTapSub.OnNext(clickedSectionItem.DataItem);
                }
				else
				{
					RemoveSectionItems(clickedSectionItem, adapterPosition + 1);
					clickedSectionItem.State = SectionState.Collapsed;
				}
            }
			else 
			{
				DeselectCurrentItem();
                if (clickedItem.Type == CellType.GpsTrakItem)
                {
                    var clickedGpsTrakItem = clickedItem as GpsTrakDataItem;
                    // The parent section is published only when it differs from CurrentSection, so
                    // tapping children of the same section never publishes that section again.
                    if (CurrentSection == null || !ReferenceEquals(CurrentSection, clickedGpsTrakItem.ParentSection))
                    {
                        if (CurrentSection != null)
                            CurrentSection.IsSelected = false;
                        
                        _gpsTrakSectionTapSub.OnNext(clickedGpsTrakItem.ParentSection.DataItem);
                    }

                    clickedGpsTrakItem.ParentSection.IsSelected = true;
                    CurrentSection = clickedGpsTrakItem.ParentSection;
                    
                    _gpsTrakItemTapSub.OnNext(clickedGpsTrakItem.DataItem);
                }
				else
				{
					var clickedClockItem = clickedItem as ClockCellDataItem;
					if (CurrentSection != null)
					{
						// The section is looked up again by SectionId among the current rows so
						// that its highlight is cleared.
						var section = DataItems.Values.ToList().Find(a => a is GpsTrakSectionDataItem gp && gp.DataItem.SectionId == CurrentSection.DataItem.SectionId) as GpsTrakSectionDataItem;
						if (section != null)
							section.IsSelected = false;
						CurrentSection = null;
					}

					// RemovePolylines must be assigned before any clock row is tapped, because it
					// is called without a null check.
					RemovePolylines();
					_itemTapSub.OnNext(clickedClockItem.DataItem);
				}

				clickedItem.IsSelected = true;
				SelectedPosition = adapterPosition;
			}
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Example: a section at row 1 with three children puts them at rows 2 to 4 and sets
        /// SelectedPosition to 2. Items[0] is read directly, so the section needs at least one
        /// child.
        /// </summary>
        public void AddSectionItems(GpsTrakSectionDataItem section, int insertPosition)
        {
			section.Items[0].IsSelected = true;
			SelectedPosition = insertPosition;
			AddDataItems(insertPosition, section);
			_gpsTrakItemTapSub.OnNext(section.Items[0].DataItem);
		}

		private void AddDataItems(int insertPosition, GpsTrakSectionDataItem section)
		{
			var modList = DataItems.Values.ToList();
			modList.InsertRange(insertPosition, section.Items);
			DataItems = modList.IndexedByRow();
		}

		private void RemoveSectionItems(GpsTrakSectionDataItem section, int removePosition)
        {
			// A selected section loses its selected child, so the selection is cleared. Otherwise
			// a selection past the section is shifted up by the number of removed rows. Example:
			// with three children removed after row 1, a selection at row 7 moves to row 4.
			if (section.IsSelected)
			{
				DeselectCurrentItem();
				SelectedPosition = -1;
			}
			else if (SelectedPosition > removePosition)
			{
				SelectedPosition -= section.Items.Count;
			}
			
			RemoveDataItems(removePosition, section);
		}

		private void RemoveDataItems(int removePosition, GpsTrakSectionDataItem section)
		{
			// The rows are removed by count from removePosition, so this relies on the section's
			// children still sitting directly after it.
			var modList = DataItems.Values.ToList();
			modList.RemoveRange(removePosition, section.Items.Count);
			DataItems = modList.IndexedByRow();
		}

		private void DeselectCurrentItem()
		{
			if (DataItems.TryGetValue(SelectedPosition, out var selectedItem))
				selectedItem.IsSelected = false;
			
		}
    }
}
