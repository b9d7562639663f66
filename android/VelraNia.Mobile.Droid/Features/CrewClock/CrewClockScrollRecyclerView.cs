/*
 * Scroll listener that dismisses the search field's keyboard whenever the crew list moves
 * vertically, so the keyboard does not stay open over rows being scrolled.
 */
using Android.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;

using static VelraNia.Mobile.Droid.Common.Extensions;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
    public class CrewClockScrollRecyclerView : RecyclerView.OnScrollListener
    {
        private readonly Activity _activity;
        private readonly SearchView _searchView;

        public CrewClockScrollRecyclerView(Activity activity, SearchView searchView)
        {
            _activity = activity;
            _searchView = searchView;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Only vertical movement counts; a call with dy of 0 leaves the keyboard alone.
            if (dy != 0)
            {
                _searchView.DismissKeyboard(_activity);
            }

            base.OnScrolled(recyclerView, dx, dy);
        }
    }
}
