/*
 * Displays a contact's phone numbers as a list in a bottom sheet and reports which one was tapped.
 * The constructor indexes the given list into a dictionary, and OnBindViewHolder reads that
 * dictionary by adapter position. OnCreateViewHolder inflates one row per view holder.
 * OnBindViewHolder fills the row and attaches a click listener that pushes the tapped number into
 * OnPhoneNumberPressed for whoever subscribes.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI.Extensions;

namespace VelraNia.Mobile.Droid.Customer
{
    public class ContactDetailsBottomSheetRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Looked up by adapter position, so its keys must cover 0 to Count-1 for every position
        /// the list shows.
        /// </summary>
        private readonly Dictionary<int, ContactPhone> _contactPhoneList;

        public ContactDetailsBottomSheetRecyclerAdapter(List<ContactPhone> contactPhoneList)
        {
            _contactPhoneList = contactPhoneList.IndexedByRow();
        }

        public override int ItemCount => _contactPhoneList.Count;

        /// <summary>
        /// Emits the number string of a tapped row; nothing in this adapter completes or errors it.
        /// </summary>
        public Subject<string> OnPhoneNumberPressed { get; } = new Subject<string>();

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as ContactDetailsBottomSheetPhoneViewHolder;
            var phone = _contactPhoneList[position];

            viewHolder.Bind(phone);

            // The listener is replaced on every bind, so a recycled row reports the number it
            // currently shows, not the one it first displayed.
            viewHolder.ItemView.SetOnClickListener(new OnClickListener(v => OnPhoneNumberPressed.OnNext(phone.Number)));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView adds the row to its parent itself.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.vh_contact_details_phone_number, parent, false);

            return new ContactDetailsBottomSheetPhoneViewHolder(itemView);
        }

        private class ContactDetailsBottomSheetPhoneViewHolder : RecyclerView.ViewHolder
        {
            public ContactDetailsBottomSheetPhoneViewHolder(View itemView) : base(itemView)
            {
                PhoneType = itemView.FindViewById<TextView>(global::VelraNia.Mobile.Droid.Resource.Id.PhoneType);
                PhoneNumber = itemView.FindViewById<TextView>(global::VelraNia.Mobile.Droid.Resource.Id.PhoneNumber);
            }

            public TextView PhoneType { get; }

            public TextView PhoneNumber { get; }

            public void Bind(ContactPhone contactPhone)
            {
                PhoneType.Text = contactPhone.Type.GetContactPhoneTypeString();
                PhoneNumber.Text = contactPhone.Number;
            }
        }
    }
}
