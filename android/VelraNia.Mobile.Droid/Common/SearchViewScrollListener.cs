using Android.App;
using AndroidX.RecyclerView.Widget;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Takes the focus and the keyboard from the search box once its list scrolls.
    /// </summary>
    public class SearchViewScrollListener : RecyclerView.OnScrollListener
    {
        private readonly Activity _activity;
        private readonly SearchView _searchView;

        public SearchViewScrollListener(Activity activity, SearchView searchView)
        {
            _activity = activity;
            _searchView = searchView;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            // RecyclerView also reports OnScrolled with zero deltas after layout changes, which
            // must not close the keyboard. A null search view makes this a no-op.
            if (dy != 0 && _searchView != null)
            {
                _searchView.ClearFocus();
                _searchView.DismissKeyboard(_activity);
            }
        }
    }
}
