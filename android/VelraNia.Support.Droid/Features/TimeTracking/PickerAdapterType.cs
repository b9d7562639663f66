using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Support.Droid.Features.TimeTracking
{
	/// <summary>
	/// Members take 0, 1 and 2 in declaration order, so reordering them changes their numbers.
	/// </summary>
	public enum PickerAdapterType
	{
		JobSearch,
		JobPicker,
		TaskPicker
	}
}
