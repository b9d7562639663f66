/*
 * Supplies an app bar drag callback whose CanDrag always returns false, so the bar refuses direct
 * touch dragging.
 */
using Google.Android.Material.AppBar;
using Java.Lang;

namespace VelraNia.Support.Droid.Common
{
    public class MapDragBehaviorCallback : AppBarLayout.Behavior.DragCallback
    {
        public override bool CanDrag(Object @object)
        {
            return false;
        }
    }
}
