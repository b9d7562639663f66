using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Common
{
    using Google.Android.Material.FloatingActionButton;

    /// <summary>
    ///     Hides the button while the list is flung down and shows it again when it is flung up; the fling goes on.
    /// </summary>
    public class FabOnFlingListener : RecyclerView.OnFlingListener
    {
        private readonly FloatingActionButton _fab;

        public FabOnFlingListener(FloatingActionButton fab)
        {
            _fab = fab;
        }

        public override bool OnFling(int velocityX, int velocityY)
        {
            if (_fab == null)
                return false;

            if (velocityY > 0 && _fab.IsShown)
                _fab.FadeOut(100);
            else if (velocityY < 0 && !_fab.IsShown)
                _fab.FadeIn(1000, 100);

            // Returning false leaves the fling unhandled, so the list keeps scrolling. Only the
            // button's visibility reacts to the fling direction.
            return false;
        }
    }
}
