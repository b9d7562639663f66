/*
 * Empty holder that OnCreateViewHolder returns for a view type it does not recognise.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
    internal class DefaultViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public DefaultViewHolder(View view) : base(view) { }
    }
}
