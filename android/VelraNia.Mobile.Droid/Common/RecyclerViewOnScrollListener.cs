/*
 * Turns RecyclerView scroll steps into a direction event. A vertical step of more than 5 pixels
 * raises OnScroll with true, a step of less than −5 raises it with false, and smaller steps raise
 * nothing.
 */
using AndroidX.RecyclerView.Widget;
using System;

namespace VelraNia.Mobile.Droid.Common
{
    public class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
    {
        public event EventHandler<ScrollEventArgs> OnScroll;
        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);
            if (dy > 5)
            {
                OnScroll?.Invoke(this, new ScrollEventArgs(true));
            }

            if (dy < -5)
            {
                OnScroll?.Invoke(this, new ScrollEventArgs(false));
            }
        }
    }

    public class ScrollEventArgs : EventArgs
    {
        /// <summary>
        /// True for a positive vertical step and false for a negative one.
        /// </summary>
        public bool direction;
        public ScrollEventArgs(bool direction)
        {
            this.direction = direction;
        }
    }
}
