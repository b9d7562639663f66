/*
 * Shows quote line items as RecyclerView rows and reports taps on a row through
 * QuoteLineItemSubject. SetLineItems replaces the backing dictionary and redraws the list.
 * OnCreateViewHolder inflates a row and caches its four labels in ViewHolder. OnBindViewHolder
 * fills those labels from the item at the bound position and hides any label that has nothing to
 * show.
 */
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using System.Collections.Generic;
using System.Reactive.Subjects;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.Quotes
{
    public class QuoteAddEditLineItemAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Money pattern with group separators and exactly two decimals, so 1250.5 becomes 1,250.50
        /// in a culture that groups with commas.
        /// </summary>
        private const string DollarStringFormat = "#,##0.00";
        private const string RateQuantityFormat = "{0} x ${1}";
        /// <summary>
        /// Each tap on a row emits the QuoteLineItem bound to that row.
        /// </summary>
        public Subject<QuoteLineItem> QuoteLineItemSubject { get; set; } = new Subject<QuoteLineItem>();
        /// <summary>
        /// Items keyed by adapter position. Null until SetLineItems runs, and ItemCount treats null
        /// as an empty list.
        /// </summary>
        private Dictionary<int, QuoteLineItem> _lineItems;
        

        public override int ItemCount => _lineItems?.Count ?? 0;


        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ViewHolder)holder;
            // The lookup is by position, so the keys must cover 0 through ItemCount minus one.
            var item = _lineItems[position];
            viewHolder.TitleLabel.Text = item.Title;
            viewHolder.TitleLabel.Visibility = string.IsNullOrWhiteSpace(viewHolder.TitleLabel.Text) ? ViewStates.Gone : ViewStates.Visible;
            viewHolder.DescriptionLabel.Text = item.Description;
            viewHolder.DescriptionLabel.Visibility = string.IsNullOrWhiteSpace(viewHolder.DescriptionLabel.Text) ? ViewStates.Gone : ViewStates.Visible;

            // The rate breakdown needs all three values. For example, Quantity 3, Rate 1250.5 and
            // Total 3751.5 give "3 x $1,250.50" and a total of the dollar sign plus 3,751.50.
            if(item.Quantity.HasValue && item.Rate.HasValue && item.Total.HasValue)
            {
                viewHolder.RateLabel.Text = string.Format(RateQuantityFormat,item.Quantity, item.Rate.Value.ToString(DollarStringFormat));
                viewHolder.RateLabel.Visibility= ViewStates.Visible;
                viewHolder.TotalLabel.Text = LocalizedStrings.DollarSign+item.Total.Value.ToString(DollarStringFormat);
                viewHolder.TotalLabel.Visibility = ViewStates.Visible;
            }
            else
            {
                // Otherwise the total label shows a single fallback: total first, then rate, then
                // quantity. It is hidden when none of them is set.
                viewHolder.RateLabel.Visibility = ViewStates.Gone;

                if (item.Total.HasValue)
                {
                    viewHolder.TotalLabel.Text = LocalizedStrings.DollarSign + item.Total.Value.ToString(DollarStringFormat);
                    viewHolder.TotalLabel.Visibility = ViewStates.Visible;
                }
                else if (item.Rate.HasValue)
                {
                    viewHolder.TotalLabel.Text = LocalizedStrings.Rate + " " + LocalizedStrings.DollarSign + item.Rate.Value.ToString(DollarStringFormat);
                    viewHolder.TotalLabel.Visibility = ViewStates.Visible;
                }
                else if(item.Quantity.HasValue)
                {
                    viewHolder.TotalLabel.Text = $"{LocalizedStrings.Qty} {item.Quantity.Value}";
                    viewHolder.TotalLabel.Visibility = ViewStates.Visible;
                }else
                {
                    viewHolder.TotalLabel.Visibility = ViewStates.Gone;
                }
            }
            

            // Rows are recycled, so the listener is set on every bind and replaces the one left
            // from the row's previous item.
            holder.ItemView.SetOnClickListener(new OnClickListener(v => QuoteLineItemSubject.OnNext(item)));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.view_estimate_line_item, parent, false);
            return new ViewHolder(itemView);
        }


        public void SetLineItems(IEnumerable<QuoteLineItem> lineItems)
        {
            _lineItems = lineItems.IndexedByRow();

            // Redraws every row, with no per-item change notifications.
            NotifyDataSetChanged();
        }


        private sealed class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView TitleLabel { get; }
            public TextView DescriptionLabel { get; }
            public TextView RateLabel { get; }
            public TextView TotalLabel { get; }

            public ViewHolder(View view) : base(view)
            {
                TitleLabel = view.FindViewById<TextView>(Resource.Id.titleLabel);
                DescriptionLabel = view.FindViewById<TextView>(Resource.Id.descriptionLabel);
                RateLabel = view.FindViewById<TextView>(Resource.Id.rateLabel);
                TotalLabel = view.FindViewById<TextView>(Resource.Id.totalLabel);
            }
        }
    }
}
