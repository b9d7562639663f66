/*
 * Binds one employee picker row: a tinted avatar with the employee's avatar text, the full name,
 * and a current-user label. Tapping the row publishes its EmployeePickerItem on the subject passed
 * to Bind.
 */
using System.Reactive.Subjects;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class EmployeeCellViewHolder : RecyclerView.ViewHolder
    {
        public TextView AvatarTextView { get; set; }
        public TextView NameView { get; set; }
        public TextView CurrentUserView { get; set; }

        public EmployeeCellViewHolder(View view) : base(view)
        {
            AvatarTextView = view.FindViewById<TextView>(Resource.Id.avatarTextView);
            NameView = view.FindViewById<TextView>(Resource.Id.nameView);
            CurrentUserView = view.FindViewById<TextView>(Resource.Id.currentUserView);
        }

        internal void Bind(EmployeePickerItem item, Subject<EmployeePickerItem> employeeSub)
        {
            // A new listener is set on every bind and replaces the previous one, so a recycled row
            // always reports the item it currently shows.
            ItemView.SetOnClickListener(new OnClickListener(v => employeeSub.OnNext(item)));

            // The avatar view's background must be a GradientDrawable for this cast to succeed;
            // only its tint is changed.
            var avatarBackground = (GradientDrawable)AvatarTextView.Background;
            var color = ContextCompat.GetColor(ItemView.Context, Resource.Color.primary);
            // The app's primary color is the fallback. A non-empty Color string is passed to
            // Color.ParseColor, which accepts forms such as #RRGGBB and throws on text it cannot
            // parse.
            if(!string.IsNullOrEmpty(item.Employee.Color))
            {
                color = (int)Color.ParseColor(item.Employee.Color);
            }
            avatarBackground.SetTint(color);

            AvatarTextView.Text = item.Employee.AvatarText;
            NameView.Text = item.Employee.FullName;
            // The current-user label is visible only when the employee's Password is non-empty.
            CurrentUserView.Visibility = string.IsNullOrEmpty(item.Employee.Password)
                ? ViewStates.Gone
                : ViewStates.Visible;
        }
    }
}
