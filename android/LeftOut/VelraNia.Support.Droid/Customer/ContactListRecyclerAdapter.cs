/*
 * Binds Contact items to list rows and sends the tapped contact into a subject owned by the
 * fragment. The data is copied into a list once in the constructor, and ItemCount reads that list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Customer
{
	public class ContactListRecyclerAdapter : RecyclerView.Adapter
	{
		private List<Contact> contacts = new List<Contact>();
		private readonly Subject<Contact> _onContactTapped;
		public override int ItemCount => contacts.Count;

		public ContactListRecyclerAdapter(IEnumerable<Contact> data, Subject<Contact> onContactTapped)
		{
			// A null sequence becomes an empty list, so ItemCount is 0 and no rows are bound.
			contacts = data != null ? data.ToList() : new List<Contact>();
			_onContactTapped = onContactTapped;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			return new ContactListRecyclerAdapterViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_contact_list, parent, false));
		}

		/// <summary>
		/// Positions outside 0 to ItemCount - 1 are skipped, leaving the recycled row as it was.
		/// </summary>
		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
		{
			if (position >= 0 && position < ItemCount)
			{
				var viewHolderTyped = viewHolder as ContactListRecyclerAdapterViewHolder;
				var contact = contacts[position];

				// The whole row and the chevron both send the same contact, so either area opens
				// it.
				viewHolderTyped.ContainerView.SetOnClickListener(new OnClickListener((_) =>
				{
					_onContactTapped.OnNext(contacts[position]);
				}));

				viewHolderTyped.RightChevron.SetOnClickListener(new OnClickListener((_) =>
					{
						_onContactTapped.OnNext(contact);
					}));

				// Joins the names with one space; an empty FirstName gives a name that starts with
				// a space.
				viewHolderTyped.ContactName.Text = contact.FirstName + " " + contact.LastName;
				// The role line is hidden when the role is null or empty, so the row shrinks to
				// the name alone.
				if (!string.IsNullOrEmpty(contact.Role))
				{
					viewHolderTyped.ContactRole.Visibility = ViewStates.Visible;
					viewHolderTyped.ContactRole.Text = contact.Role ?? "";
				}
				else
				{
					viewHolderTyped.ContactRole.Visibility = ViewStates.Gone;
				}

			}
		}
	}
}
