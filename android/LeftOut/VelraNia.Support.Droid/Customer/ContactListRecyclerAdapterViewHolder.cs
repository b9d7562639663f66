/*
 * Holds the views of one contact row, looked up once when the holder is made so that binding a row
 * does not search the layout again.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Support.Droid.Customer
{
    public class ContactListRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
		public TextView ContactName { get; }
		public TextView ContactRole { get; }
		public View ContainerView { get; }
		public TextView RightChevron { get; }

		public ContactListRecyclerAdapterViewHolder(View itemView) : base(itemView)
		{
			ContactName = itemView.FindViewById<TextView>(Resource.Id.contactlist_contact_name);
			ContactRole = itemView.FindViewById<TextView>(Resource.Id.contactlist_contact_role);
			ContainerView = itemView.FindViewById<View>(Resource.Id.contactlist_container);
			// The chevron is a TextView, not an image, and the adapter gives it its own click
			// listener.
			RightChevron = itemView.FindViewById<TextView>(Resource.Id.contactlist_chevron);
        }
	}
}
