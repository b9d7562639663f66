/*
 * Feeds a RecyclerView with a customer's contact details: a header with name, role, business and
 * call, text and email buttons, followed by notes, phone and email rows. SetData replaces the
 * items, keyed by row. GetItemViewType reads each item's Type, OnCreateViewHolder turns that value
 * into one of four view holders with its own layout, and OnBindViewHolder fills the holder and
 * wires its taps. Taps leave the adapter only through the public subjects: the header buttons emit
 * the adapter itself, and phone and email rows emit the tapped number or address.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using Google.Android.Material.FloatingActionButton;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Customer
{
	public class ContactDetailsAdapter : RecyclerView.Adapter
	{
		/// <summary>
		/// Header button taps push the adapter itself as the value, so subscribers receive a signal
		/// rather than data.
		/// </summary>
		public Subject<object> OnCallButtonPressed = new Subject<object>();
		public Subject<object> OnTextButtonTapped = new Subject<object>();
		public Subject<object> OnEmailButtonTapped = new Subject<object>();
		/// <summary>
		/// Row taps push the phone number or email address read from the tapped item.
		/// </summary>
		public Subject<string> OnPhoneNumberPressed = new Subject<string>();
		public Subject<string> OnEmailPressed = new Subject<string>();

		/// <summary>
		/// Keyed by row position. RecyclerView asks for positions 0 to ItemCount-1 and the indexer
		/// throws KeyNotFoundException for a missing key, so the keys must run without gaps from 0.
		/// </summary>
		Dictionary<int, ContactDetailsItem> _contactDetailsItems = new Dictionary<int, ContactDetailsItem>();
		
		public override int ItemCount => _contactDetailsItems.Count;
        
		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			// The cast holds because OnCreateViewHolder only creates ContactDetailsViewHolder
			// subclasses.
			var contactDetailsHolder = (ContactDetailsViewHolder)holder;
			contactDetailsHolder.Bind(_contactDetailsItems[position]);

            if (contactDetailsHolder is ContactDetailsHeaderViewHolder headerHolder)
            {
				// SetOnClickListener replaces any earlier listener, so rebinding a recycled holder
				// does not stack handlers.
				headerHolder.CallButton.SetOnClickListener(new OnClickListener(v => OnCallButtonPressed.OnNext(this)));
				headerHolder.TextButton.SetOnClickListener(new OnClickListener(v => OnTextButtonTapped.OnNext(this)));
				headerHolder.EmailButton.SetOnClickListener(new OnClickListener(v => OnEmailButtonTapped.OnNext(this)));
            }

			if (contactDetailsHolder is ContactDetailsPhoneViewHolder phoneViewHolder)
			{
				phoneViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
				{
					// The item is looked up again when the tap happens, using the position
					// captured at bind time.
					var item = _contactDetailsItems[position] as ContactDetailsPhoneItem;
					OnPhoneNumberPressed.OnNext(item.PhoneNumber);
				}));
			}

			if (contactDetailsHolder is ContactDetailsEmailViewHolder emailViewHolder)
			{
				emailViewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
				{
					var item = _contactDetailsItems[position] as ContactDetailsEmailItem;
					OnEmailPressed.OnNext(item.Email);
				}));
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// The view type is the int that GetItemViewType produced from the item's Type, cast
			// back to the enum.
			var contactDetailsViewType = (ContactDetailsItemType)viewType;
			RecyclerView.ViewHolder holder;
			switch (contactDetailsViewType)
			{
				case ContactDetailsItemType.Header:
					// attachToRoot is false because RecyclerView adds the item view to the parent
					// itself.
					holder = new ContactDetailsHeaderViewHolder(
						LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_contact_details_header, parent, false));
					break;
				case ContactDetailsItemType.Notes:
					holder = new ContactDetailsNotesViewHolder(
						LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_contact_details_notes, parent, false));
					break;
				case ContactDetailsItemType.Phone:
					holder = new ContactDetailsPhoneViewHolder(
						LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_contact_details_phone, parent, false));
					break;
				case ContactDetailsItemType.Email:
					holder = new ContactDetailsEmailViewHolder(
						LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_contact_details_email, parent, false));
					break;
				default:
					// Any Type value without a case above throws here instead of returning a
					// holder.
					throw new NotImplementedException($"Contact details of type {contactDetailsViewType} does not exists");
			}

			return holder;
		}

		public override int GetItemViewType(int position)
		{
            // With no items the base implementation is used, which returns 0.
            if (_contactDetailsItems.IsNullOrEmpty())
            {
                return base.GetItemViewType(position);
            }

            return (int)_contactDetailsItems[position].Type;
		}

		public void SetData(List<ContactDetailsItem> contactDetailsItems)
		{
			// Replaces the whole set, so ItemCount and every later lookup read the new dictionary.
			_contactDetailsItems = contactDetailsItems.IndexedByRow();
		}

		/// <summary>
		/// Common base, so OnBindViewHolder can call Bind without knowing the concrete row type.
		/// </summary>
		abstract class ContactDetailsViewHolder : RecyclerView.ViewHolder
		{
			protected ContactDetailsViewHolder(View itemView) : base(itemView) { }

			/// <summary>
			/// Each subclass binds only the item type it understands and leaves the views unchanged
			/// for any other item.
			/// </summary>
			public abstract void Bind(ContactDetailsItem contactDetailsItem);
		}

		class ContactDetailsHeaderViewHolder : ContactDetailsViewHolder
		{
			public TextView Name { get; }
			public TextView Role { get; }
			public TextView BusinessName { get; }

			public FloatingActionButton CallButton { get; }
			public FloatingActionButton TextButton { get; }
			public FloatingActionButton EmailButton { get; }

			Context _context { get; }
			
			public ContactDetailsHeaderViewHolder(View itemView) : base(itemView)
			{
				Name = itemView.FindViewById<TextView>(Resource.Id.tv_name);
				Role = itemView.FindViewById<TextView>(Resource.Id.tv_role);
				BusinessName = itemView.FindViewById<TextView>(Resource.Id.tv_business_name);
				
				CallButton = itemView.FindViewById<FloatingActionButton>(Resource.Id.fab_call);
				TextButton = itemView.FindViewById<FloatingActionButton>(Resource.Id.fab_text);
				EmailButton = itemView.FindViewById<FloatingActionButton>(Resource.Id.fab_email);

				// Kept so ChangeEnabledColor can resolve tint colors.
				_context = itemView.Context;

				// The button captions are fixed localized strings, so they are set once when the
				// holder is created rather than on every bind.
				var callButtonLabel = itemView.FindViewById<TextView>(Resource.Id.tv_call_button);
				callButtonLabel.Text = LocalizedStrings.Call;

				var textButtonLabel = itemView.FindViewById<TextView>(Resource.Id.tv_text_button);
				textButtonLabel.Text = LocalizedStrings.Text;

				var emailButtonLabel = itemView.FindViewById<TextView>(Resource.Id.tv_email_button);
				emailButtonLabel.Text = LocalizedStrings.Email;
			}

			public override void Bind(ContactDetailsItem contactDetailsItem)
			{
				if (contactDetailsItem is ContactDetailsHeaderItem headerItem)
				{
					Name.Text = headerItem.Name;
					
					// Hidden rows use Gone so they take no space. The else branch restores Visible
					// because a recycled holder may still be hidden from an earlier item.
					if (string.IsNullOrEmpty(headerItem.Role))
					{
						Role.Visibility = ViewStates.Gone;
					}
					else
					{
						Role.Visibility = ViewStates.Visible;
						Role.Text = headerItem.Role;
					}

					if (string.IsNullOrEmpty(headerItem.BusinessName))
					{
						BusinessName.Visibility = ViewStates.Gone;
					}
					else
					{
						BusinessName.Visibility = ViewStates.Visible;
						BusinessName.Text = headerItem.BusinessName;
					}

					// A disabled button does not fire the click listener set in OnBindViewHolder,
					// and the tint below gives it the matching look.
					CallButton.Enabled = headerItem.EnableCallButton;
					TextButton.Enabled = headerItem.EnableTextButton;
					EmailButton.Enabled = headerItem.EnableEmailButton;

					ChangeEnabledColor(CallButton, headerItem.EnableCallButton);
					ChangeEnabledColor(TextButton, headerItem.EnableTextButton);
					ChangeEnabledColor(EmailButton, headerItem.EnableEmailButton);
				}
			}

			void ChangeEnabledColor(FloatingActionButton button, bool isEnabled)
			{

				// Enabled buttons get the blue tint and disabled ones gray, both read from color
				// resources through the holder's context.
				if (isEnabled)
				{
					button.BackgroundTintList = ColorStateList.ValueOf(_context.GetResourceColor(Resource.Color.blue_pacific));
				}
				else
				{
					button.BackgroundTintList = ColorStateList.ValueOf(_context.GetResourceColor(Resource.Color.gray));
				}
			}
		}

		class ContactDetailsNotesViewHolder : ContactDetailsViewHolder
		{
			public TextView Notes { get; }

			public ContactDetailsNotesViewHolder(View itemView) : base(itemView)
			{
				Notes = itemView.FindViewById<TextView>(Resource.Id.tv_customer_notes);
			}

			public override void Bind(ContactDetailsItem contactDetailsItem)
			{
				if (contactDetailsItem is ContactDetailsNotesItem notesItem)
				{
					Notes.Text = notesItem.Notes;
				}
			}
		}
        
		class ContactDetailsEmailViewHolder : ContactDetailsViewHolder
		{
			public TextView Email { get; }

			public ContactDetailsEmailViewHolder(View itemView) : base(itemView)
			{
				Email = itemView.FindViewById<TextView>(Resource.Id.tv_email);
				
				var emailLabel = itemView.FindViewById<TextView>(Resource.Id.tv_email_label);
				emailLabel.Text = LocalizedStrings.Email;
			}

			public override void Bind(ContactDetailsItem contactDetailsItem)
			{
				if (contactDetailsItem is ContactDetailsEmailItem emailItem)
				{
					Email.Text = emailItem.Email;
				}
			}
		}
        
		class ContactDetailsPhoneViewHolder : ContactDetailsViewHolder
		{
			public TextView PhoneType { get; }
			public TextView PhoneNumber { get; }

			public ContactDetailsPhoneViewHolder(View itemView) : base(itemView)
			{
				PhoneType = itemView.FindViewById<TextView>(Resource.Id.tv_phone_type);
				PhoneNumber = itemView.FindViewById<TextView>(Resource.Id.tv_phone_number);
			}

			public override void Bind(ContactDetailsItem contactDetailsItem)
			{
				if (contactDetailsItem is ContactDetailsPhoneItem phoneItem)
				{
					// Shows the item's display label for the phone type next to the number itself.
					PhoneType.Text = phoneItem.PhoneTypeDisplay;
					PhoneNumber.Text = phoneItem.PhoneNumber;
				}
			}
		}
	}
}
