/*
 * Shows a customer's contact phones as editable rows, each with a number field, a type label and a
 * delete control. SetPhones replaces the backing dictionary and rebinds every row. Binding reads
 * the entry whose key equals the row position, so keys must match adapter positions. Typing writes
 * straight into the bound ContactPhone, while choosing a type is handed, with the row position, to
 * the picker callback given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;

namespace VelraNia.Mobile.Droid.Features.Customer.Adapters
{
    public class ContactPhoneListAdapter : RecyclerView.Adapter
    {
        private readonly Action<int, ContactPhone> _showPhoneTypePicker;

        private readonly Activity _activity;

        public override int ItemCount => _phones.Count;

        /// <summary>
        /// Returns the current dictionary instance; SetPhones and delete replace _phones, so a
        /// reference taken earlier won't show later changes.
        /// </summary>
        public Dictionary<int, ContactPhone> Phones => _phones;

        private Dictionary<int, ContactPhone> _phones = new Dictionary<int, ContactPhone>();

        public ContactPhoneListAdapter(Activity activity, Action<int, ContactPhone> showPhoneTypePicker)
        {
            _activity = activity;
            _showPhoneTypePicker = showPhoneTypePicker;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ViewHolder vh = (ViewHolder)holder;

            vh.ContactPhone = _phones[position];
            vh.Phone.Text = vh.ContactPhone.Number;
            vh.PhoneType.Text = vh.ContactPhone.Type.GetContactPhoneTypeString();
            // Passes the bind-time position and phone so the caller can set the type and refresh
            // that row.
            vh.PhoneTypeContainer.SetOnClickListener(new OnClickListener(v =>
            {
                _showPhoneTypePicker?.Invoke(position, vh.ContactPhone);
            }));

            vh.PhoneNumberContainer.SetOnClickListener(new OnClickListener(v => {
                // The keyboard is shown only when the number field actually takes focus.
                if(vh.Phone.RequestFocus()){
                    _activity.Window.SetSoftInputMode(SoftInput.StateVisible);
                }
            }));

            vh.Delete.SetOnClickListener(new OnClickListener(v =>
            {
                // With one phone left, the row is kept and only its number is emptied, so this
                // control never empties the list. Deleting row 1 of three keeps the phones from
                // rows 0 and 2, re-indexed through IndexedByRow, and NotifyDataSetChanged rebinds
                // every row so the positions captured in the click handlers are refreshed.
                if(_phones.Count > 1)
                {
                    var newList = _phones.Where(a => a.Key != position).Select(a => a.Value).ToList();
                    _phones = newList.IndexedByRow();
                    NotifyDataSetChanged();
                }
                else
                {
                    _phones[position].Number = string.Empty;
                    NotifyItemChanged(position);
                }
            }));

            // Keeps the model in step with typing, so Phones holds edited numbers without a
            // separate save step.
            vh.Phone.TextChanged += (sender, e) => vh.ContactPhone.Number = vh.Phone.Text;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_customer_phone, parent, false);
            return new ViewHolder(itemView);
        }

        public void SetPhones(List<ContactPhone> phones)
        {
            _phones = phones.IndexedByRow();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Looks up the row's child views once per inflated item and sets the fixed captions from
        /// LocalizedStrings, since they don't change between binds.
        /// </summary>
        private sealed class ViewHolder : RecyclerView.ViewHolder
        {
            public ContactPhone ContactPhone { get; set; }

            public LinearLayout Delete { get; }

            public LinearLayout PhoneTypeContainer { get; }

            public LinearLayout PhoneNumberContainer { get; }

            public TextView PhoneType { get; }

            public EditText Phone { get; }

            public ViewHolder(View view) : base(view)
            {
                this.Phone = view.FindViewById<EditText>(Resource.Id.list_item_customer_phone);
                this.PhoneType = view.FindViewById<TextView>(Resource.Id.list_item_customer_phone_type);
                this.PhoneTypeContainer = view.FindViewById<LinearLayout>(Resource.Id.list_item_customer_phone_type_container);
                this.PhoneNumberContainer = view.FindViewById<LinearLayout>(Resource.Id.list_item_customer_phone_number_container);
                this.Delete = view.FindViewById<LinearLayout>(Resource.Id.list_item_customer_phone_delete);
                TextView labelPhoneType = view.FindViewById<TextView>(Resource.Id.list_item_customer_phone_type_value);
                labelPhoneType.Text = LocalizedStrings.Type;

                TextView labelPhone = view.FindViewById<TextView>(Resource.Id.list_item_customer_phone_value);
                labelPhone.Text = LocalizedStrings.Phone;
            }
        }
    }
}
