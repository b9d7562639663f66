/*
 * Abstract base for customer rows: each subclass looks up the name and icon views from its own
 * layout and implements Bind for it.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal abstract class CustomerViewHolder : RecyclerView.ViewHolder
    {
        public TextView NameTextView { get; protected set; }
        public TextView IconTextView { get; protected set; }

        /// <summary>
        /// The base constructor leaves NameTextView and IconTextView null, so subclass constructors
        /// must assign both.
        /// </summary>
        protected CustomerViewHolder(View view) : base(view) { }

        public abstract void Bind(Domain.Customer customer, string name);
    }
}
