/*
 * Binds a customer row in the picker layout. The constructor looks up the name and icon views from
 * the picker cell, and Bind shows the given name with a building icon for company customers and a
 * user icon otherwise.
 */
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class CustomerPickerViewHolder : CustomerViewHolder
    {
        public CustomerPickerViewHolder(View view) : base(view)
        {
            NameTextView = view.FindViewById<TextView>(Resource.Id.cell_name_tv);
            IconTextView = view.FindViewById<TextView>(Resource.Id.cell_icon_tv);
        }

        public override void Bind(Domain.Customer customer , string name)
        {
            NameTextView.Text = name;

            // Only Company gets the building icon, and every other type gets the user icon.
            // CustomerSearchViewHolder tests for Person instead, so for any type that is neither,
            // the two holders pick different icons.
            if (CustomerType.Company.Equals(customer.Type))
            {
                IconTextView.Text = ItemView.Context.Resources.GetString(Resource.String.icon_building);
            }
            else
            {
                IconTextView.Text = ItemView.Context.Resources.GetString(Resource.String.icon_user);
            }
        }
    }
}
