/*
 * Lists a contact's phone numbers in a bottom sheet, one row per number, reusing the phone row
 * layout from the contact details list. The constructor copies the given list into a dictionary
 * keyed 0..n-1 in list order, and ItemCount and OnBindViewHolder read that dictionary by position.
 * Tapping a row emits that row's number through OnPhoneNumberPressed.
 */
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Common;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace VelraNia.Support.Droid.Customer
{
    public class ContactDetailsBottomSheetRecyclerAdapter : RecyclerView.Adapter
    {
        public Subject<string> OnPhoneNumberPressed = new Subject<string>();

        /// <summary>
        /// The initializer's empty dictionary is replaced in the constructor, which readonly
        /// allows. No other method changes the contents, so the list is fixed once the adapter is
        /// built.
        /// </summary>
        private readonly Dictionary<int, ContactPhone> _contactPhoneList = new Dictionary<int, ContactPhone>();

        public ContactDetailsBottomSheetRecyclerAdapter(List<ContactPhone> contactPhoneList)
        {
            var index = 0;
            _contactPhoneList = contactPhoneList.ToDictionary(new System.Func<ContactPhone, int>((_) => index++));
        }

        /// <summary>
        /// LINQ Count() over the dictionary gives the same value as its Count property.
        /// </summary>
        public override int ItemCount => _contactPhoneList.Count();

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var holderContactDetails = holder as ContactDetailsBottomSheetPhoneViewHolder;
            var contactPhoneObject = _contactPhoneList[position];

            holderContactDetails.Bind(contactPhoneObject);
            // The number is captured from the item bound now, so the listener emits this row's
            // number. Each bind replaces the listener of a recycled holder.
            holderContactDetails.ItemView.SetOnClickListener(new OnClickListener(v =>
                OnPhoneNumberPressed.OnNext(contactPhoneObject.Number)));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ContactDetailsBottomSheetPhoneViewHolder(LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.item_contact_details_phone, parent, false));
        }

        private class ContactDetailsBottomSheetPhoneViewHolder : RecyclerView.ViewHolder
        {
            public TextView PhoneType { get; }

            public TextView PhoneNumber { get; }

            public ContactDetailsBottomSheetPhoneViewHolder(View itemView) : base(itemView)
            {
                PhoneType = itemView.FindViewById<TextView>(Resource.Id.contact_details_phone_type);
                PhoneNumber = itemView.FindViewById<TextView>(Resource.Id.contact_details_phone_text);
            }

            public void Bind(ContactPhone contactPhone)
            {
                PhoneType.Text = contactPhone.Type.ToString();
                PhoneNumber.Text = contactPhone.Number;
            }
        }
    }
}
