/*
 * Shows a customer's contact details as a RecyclerView list with four kinds of rows: a header with
 * name, role, business name and call, text and email buttons, plus notes, phone and email rows.
 * SetData turns the supplied list into a dictionary keyed by list position. ItemCount,
 * GetItemViewType and OnBindViewHolder all read that dictionary by position. GetItemViewType
 * returns each item's Type as an int, OnCreateViewHolder maps that int back to the matching layout
 * and holder, and OnBindViewHolder fills the holder and wires its clicks. Taps are not acted on
 * here; they are pushed out through the public subjects for subscribers.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Support.Droid.Common;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using VelraNia.Mobile.Domain;
using Android.Runtime;

namespace VelraNia.Support.Droid.Customer
{
    public class ContactDetailsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Header button taps emit the adapter itself, so a subscriber learns only which button was
        /// pressed and nothing about the contact.
        /// </summary>
        public Subject<object> OnCallButtonPressed = new Subject<object>();
        public Subject<object> OnTextButtonTapped = new Subject<object>();
        public Subject<object> OnEmailButtonTapped = new Subject<object>();
        /// <summary>
        /// Row taps emit the phone number or email text of the tapped item.
        /// </summary>
        public Subject<string> OnPhoneNumberPressed = new Subject<string>();
        public Subject<string> OnEmailPressed = new Subject<string>();

        /// <summary>
        /// Keys run 0..n-1 in the order SetData received the items. Each SetData call replaces the
        /// whole dictionary, and ItemCount is 0 until the first call.
        /// </summary>
        private Dictionary<int, ContactDetailsItem> _contactDetailsItems = new Dictionary<int, ContactDetailsItem>();

        public override int ItemCount => _contactDetailsItems.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast holds because OnCreateViewHolder creates only ContactDetailsViewHolder
            // subclasses.
            var contactDetailsViewHolder = (ContactDetailsViewHolder)holder;
            contactDetailsViewHolder.Bind(_contactDetailsItems[position]);

            // Listeners are set on every bind. SetOnClickListener replaces any listener left from
            // an earlier bind, so a recycled holder does not keep the previous item's handler.
            if (contactDetailsViewHolder is ContactDetailsHeaderViewHolder headerViewHolder)
            {
                headerViewHolder.CallButton.SetOnClickListener(new OnClickListener(v =>
                {
                    OnCallButtonPressed.OnNext(this);
                }));

                headerViewHolder.TextButton.SetOnClickListener(new OnClickListener(v =>
                {
                    OnTextButtonTapped.OnNext(this);
                }));

                headerViewHolder.EmailButton.SetOnClickListener(new OnClickListener(v =>
                {
                    OnEmailButtonTapped.OnNext(this);
                }));
            }

            if (contactDetailsViewHolder is ContactDetailsPhoneViewHolder phoneViewHolder)
            {
                phoneViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                {
                    // The item is looked up when the row is clicked, using the position captured
                    // when the row was bound.
                    var phone = _contactDetailsItems[position] as ContactDetailsPhoneItem;
                    OnPhoneNumberPressed.OnNext(phone.PhoneNumber);
                }));
            }

            if (contactDetailsViewHolder is ContactDetailsEmailViewHolder emailViewHolder)
            {
                emailViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                {
                    var email = _contactDetailsItems[position] as ContactDetailsEmailItem;
                    OnEmailPressed.OnNext(email.Email);
                }));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // The int comes from GetItemViewType, which casts the item's ContactDetailsItemType to
            // int.
            var itemViewType = (ContactDetailsItemType)viewType;

            RecyclerView.ViewHolder result;

            switch (itemViewType)
            {
                case ContactDetailsItemType.Header:
                    result = new ContactDetailsHeaderViewHolder(LayoutInflater.From(parent.Context)
                       .Inflate(Resource.Layout.item_contact_details_header, parent, false));

                    break;
                case ContactDetailsItemType.Notes:
                    result = new ContactDetailsNotesViewHolder(LayoutInflater.From(parent.Context)
                         .Inflate(Resource.Layout.item_contact_details_notes, parent, false));

                    break;
                case ContactDetailsItemType.Phone:
                    result = new ContactDetailsPhoneViewHolder(LayoutInflater.From(parent.Context)
                       .Inflate(Resource.Layout.item_contact_details_phone, parent, false));

                    break;
                case ContactDetailsItemType.Email:
                    result = new ContactDetailsEmailViewHolder(LayoutInflater.From(parent.Context)
                      .Inflate(Resource.Layout.item_contact_details_email, parent, false));

                    break;
                // Any type outside the four handled cases throws here as soon as the list first
                // needs a holder for it.
                default:
                    throw new NotImplementedException($"Contact details of type {itemViewType} does not exists");
            }

            return result;
        }

        public override int GetItemViewType(int position)
        {
            // With an empty dictionary the base adapter's default view type is returned instead of
            // indexing into it.
            if (!_contactDetailsItems.IsNullOrEmpty())
            {
                return (int)_contactDetailsItems[position].Type;
            }

            return base.GetItemViewType(position);
        }

        public void SetData(List<ContactDetailsItem> contactDetailsItems)
        {
            var index = 0;
            // The counter goes up once per element in list order, so [header, phone, email]
            // becomes {0: header, 1: phone, 2: email}, and no two items can share a key. Nothing
            // here notifies the RecyclerView, so the caller has to raise the change notification
            // after setting data.
            _contactDetailsItems = contactDetailsItems.ToDictionary(new Func<ContactDetailsItem, int>((_) => index++));
        }

        /// <summary>
        /// Shared base that lets OnBindViewHolder call Bind without knowing the row type. Each
        /// subclass ignores items of any other type.
        /// </summary>
        private abstract class ContactDetailsViewHolder : RecyclerView.ViewHolder
        {
            public abstract void Bind(ContactDetailsItem contactDetailsItem);

            protected ContactDetailsViewHolder(View itemView) : base(itemView)
            {
            }
        }

        private class ContactDetailsHeaderViewHolder : ContactDetailsViewHolder
        {
            public TextView Name { get; }

            public TextView Role { get; }

            public TextView BusinessName { get; }

            public FloatingActionButton CallButton { get; }

            public FloatingActionButton TextButton { get; }

            public FloatingActionButton EmailButton { get; }

            /// <summary>
            /// Taken from the inflated view and used to resolve the tint colors in
            /// ChangeEnabledColor.
            /// </summary>
            private Context _context { get; }

            public ContactDetailsHeaderViewHolder(View itemView) : base(itemView)
            {
                Name = itemView.FindViewById<TextView>(Resource.Id.contact_details_header_name);
                Role = itemView.FindViewById<TextView>(Resource.Id.contact_details_header_role);
                BusinessName = itemView.FindViewById<TextView>(Resource.Id.contact_details_header_business_name);
                CallButton = itemView.FindViewById<FloatingActionButton>(Resource.Id.contact_details_header_call_button);
                TextButton = itemView.FindViewById<FloatingActionButton>(Resource.Id.contact_details_header_text_button);
                EmailButton = itemView.FindViewById<FloatingActionButton>(Resource.Id.contact_details_header_email_button);
                _context = itemView.Context;
            }

            public override void Bind(ContactDetailsItem contactDetailsItem)
            {
                if (contactDetailsItem is ContactDetailsHeaderItem headerItem)
                {
                    Name.Text = headerItem.Name;
                    // An empty role hides the view with Gone so that it takes no space. Visible is
                    // set again in the else branch because a recycled holder may have been hidden
                    // by an earlier item; the business name follows the same rule.
                    if (string.IsNullOrEmpty(headerItem.Role))
                    {
                        Role.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else
                    {
                        Role.Visibility = Android.Views.ViewStates.Visible;
                        Role.Text = headerItem.Role;
                    }

                    if (string.IsNullOrEmpty(headerItem.BusinessName))
                    {
                        BusinessName.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else
                    {
                        BusinessName.Visibility = Android.Views.ViewStates.Visible;
                        BusinessName.Text = headerItem.BusinessName;
                    }

                    // A disabled button receives no clicks, so the header subjects only emit for
                    // actions the item enables.
                    CallButton.Enabled = headerItem.EnableCallButton;
                    TextButton.Enabled = headerItem.EnableTextButton;
                    EmailButton.Enabled = headerItem.EnableEmailButton;

                    // The background tint follows the same flags: bright_blue when enabled and
                    // gray_20 when disabled.
                    ChangeEnabledColor(CallButton, headerItem.EnableCallButton);
                    ChangeEnabledColor(TextButton, headerItem.EnableTextButton);
                    ChangeEnabledColor(EmailButton, headerItem.EnableEmailButton);
                }
            }

            private void ChangeEnabledColor(FloatingActionButton button, bool isEnabled)
            {
                if (isEnabled)
                {
                    // ColorStateList.ValueOf builds a single-color list, so the tint is the same
                    // in every button state.
                    button.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Mobile.Droid.Common.Utils.GetResourceColor(_context, Resource.Color.bright_blue));
                }
                else
                {
                    button.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Mobile.Droid.Common.Utils.GetResourceColor(_context, Resource.Color.gray_20));
                }
            }
        }

        private class ContactDetailsNotesViewHolder : ContactDetailsViewHolder
        {
            public TextView Notes { get; }

            public ContactDetailsNotesViewHolder(View itemView) : base(itemView)
            {
                Notes = itemView.FindViewById<TextView>(Resource.Id.contact_details_notes_text);
            }

            public override void Bind(ContactDetailsItem contactDetailsItem)
            {
                if (contactDetailsItem is ContactDetailsNotesItem notesItem)
                {
                    Notes.Text = notesItem.Notes;
                }
            }
        }

        private class ContactDetailsEmailViewHolder : ContactDetailsViewHolder
        {
            public TextView Email { get; }

            public ContactDetailsEmailViewHolder(View itemView) : base(itemView)
            {
                Email = itemView.FindViewById<TextView>(Resource.Id.contact_details_email_text);
            }

            public override void Bind(ContactDetailsItem contactDetailsItem)
            {
                if (contactDetailsItem is ContactDetailsEmailItem emailItem)
                {
                    Email.Text = emailItem.Email;
                }
            }
        }

        private class ContactDetailsPhoneViewHolder : ContactDetailsViewHolder
        {
            public TextView PhoneType { get; }

            public TextView PhoneNumber { get; }

            public ContactDetailsPhoneViewHolder(View itemView) : base(itemView)
            {
                PhoneType = itemView.FindViewById<TextView>(Resource.Id.contact_details_phone_type);
                PhoneNumber = itemView.FindViewById<TextView>(Resource.Id.contact_details_phone_text);
            }

            public override void Bind(ContactDetailsItem contactDetailsItem)
            {
                if (contactDetailsItem is ContactDetailsPhoneItem phoneItem)
                {
                    // Shows the item's PhoneTypeDisplay text, whereas the bottom-sheet adapter
                    // shows the phone Type's ToString.
                    PhoneType.Text = phoneItem.PhoneTypeDisplay;
                    PhoneNumber.Text = phoneItem.PhoneNumber;
                }
            }
        }
    }
}
