/*
 * Wraps one TimelineDataItem as a GPS-track section cell and builds one child GpsTrakDataItem per
 * entry in its GpsTrakItems, passing itself so each child can refer back to its section.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Features.TimeTracking.Timeline;
using VelraNia.Mobile.UI.TimeTracking.Timeline;

using GpsTrakItem = VelraNia.Mobile.UI.TimeTracking.Timeline.GpsTrakItem;

namespace VelraNia.Support.Droid.Features.TimeTracking.Timeline
{
    internal class GpsTrakSectionDataItem : TimelineBaseDataItem
    {
        public TimelineDataItem DataItem { get; }
        /// <summary>
        /// Set to SectionState.Expanded by TimelineFragment.SelectFirstItem when it opens this
        /// section.
        /// </summary>
        public SectionState State { get; set; }
        public List<GpsTrakDataItem> Items { get; }

        public GpsTrakSectionDataItem(TimelineDataItem item) : base(CellType.GpsTrakSection)
        {
            DataItem = item;
            // Children are built once here; later changes to DataItem.GpsTrakItems do not reach
            // this list.
            Items = DataItem.GpsTrakItems.Select(a => new GpsTrakDataItem(a, this)).ToList();
        }
    }
}
