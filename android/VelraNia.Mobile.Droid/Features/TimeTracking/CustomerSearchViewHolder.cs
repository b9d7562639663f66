/*
 * Binds a customer search result row. It shows the passed name, a person or building icon, and the
 * customer's city, and hides the city view entirely when the city is empty.
 */
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class CustomerSearchViewHolder : CustomerViewHolder
    {
        public TextView CityTextView { get; }

        public CustomerSearchViewHolder(View view) : base(view)
        {
            NameTextView = view.FindViewById<TextView>(Resource.Id.customerCellName);
            IconTextView = view.FindViewById<TextView>(Resource.Id.companyIcon);
            CityTextView = view.FindViewById<TextView>(Resource.Id.companyCity);
        }

        public override void Bind(Domain.Customer customer, string name)
        {
            NameTextView.Text = name;
            // Person gets the user icon and every other type gets the building icon. This is the
            // reverse of the test in CustomerPickerViewHolder, which checks for Company.
            if (customer.Type == CustomerType.Person)
            {
                IconTextView.Text = ItemView.Context.Resources.GetString(Resource.String.icon_user);
            }
            else
            {
                IconTextView.Text = ItemView.Context.Resources.GetString(Resource.String.icon_building);
            }

            // Visibility is set in both branches because a recycled row may still carry the hidden
            // or shown state of an earlier customer. Gone also removes the city view's space from
            // the layout.
            if (!string.IsNullOrEmpty(customer.City))
            {
                CityTextView.Visibility = ViewStates.Visible;
                CityTextView.Text = customer.City;
            }
            else
            {
                CityTextView.Visibility = ViewStates.Gone;
            }
        }
    }
}
