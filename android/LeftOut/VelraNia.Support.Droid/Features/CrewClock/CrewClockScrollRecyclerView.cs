/*
 * Hides the soft keyboard belonging to the search box whenever the crew list scrolls vertically,
 * using the same input-method lookup as the index fragment's DismissKeyboard.
 */
using Android.App;
using Android.OS;
using Android.Views.InputMethods;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Content;

namespace VelraNia.Support.Droid.Features.CrewClock
{
    public class CrewClockScrollRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView.OnScrollListener
    {
        private Activity _activity;
        private AndroidX.AppCompat.Widget.SearchView _searchView;

        public CrewClockScrollRecyclerView(Activity activity, AndroidX.AppCompat.Widget.SearchView searchView)
        {
            _activity = activity;
            _searchView = searchView;
        }

        public override void OnScrolled(AndroidX.RecyclerView.Widget.RecyclerView recyclerView, int dx, int dy)
        {
            // dy is the vertical change of this scroll step; a purely horizontal step (dy of 0)
            // leaves the keyboard as it is.
            if (dy != 0)
            {
                // Dismiss keyboard when scrolling
                if (!(_activity?.Application?.GetSystemService(Context.InputMethodService) is
                    InputMethodManager inputService)) return;

                IBinder dismissToken = _searchView?.WindowToken;
                inputService?.HideSoftInputFromWindow(dismissToken, 0);
            }

            base.OnScrolled(recyclerView, dx, dy);
        }
    }
}
