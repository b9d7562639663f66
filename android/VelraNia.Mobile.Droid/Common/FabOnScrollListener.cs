/*
 * Fades the floating action button out while the list scrolls down and back in while it scrolls
 * up; the IsShown checks make each fade start only when the direction changes.
 */
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Common
{
    using Google.Android.Material.FloatingActionButton;

    public class FabOnScrollListener : RecyclerView.OnScrollListener
    {
        private readonly FloatingActionButton _fab;

        public FabOnScrollListener(FloatingActionButton fab)
        {
            _fab = fab;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);

            if (_fab == null)
                return;

            // A dy of zero matches neither branch, so the button keeps its current state.
            if (dy > 0 && _fab.IsShown)
                _fab.FadeOut(100);
            else if (dy < 0 && !_fab.IsShown) 
                _fab.FadeIn(1000, 100);
        }
    }
}
