/*
 * Lists the cell kinds in the timeline list and the expanded or collapsed state of a section.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using static Android.Views.View;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
	internal enum CellType
	{
		ClockEvent,
		GpsTrakSection,
		GpsTrakItem,
		Header,
		Himlt
	}

	public enum SectionState
	{
		Collapsed,
		Expanded
	}
}
