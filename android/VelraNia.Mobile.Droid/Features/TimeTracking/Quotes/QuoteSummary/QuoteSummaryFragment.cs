/*
 * Renders a quote's money summary: section line items, subtotal, optional tax and discount rows,
 * total, and an attachments grid. SetSummary does all the work on the UI thread, grouping
 * placeholder sections into one row, formatting amounts with a fixed currency pattern and hiding
 * rows that have nothing to show. The line items go to QuoteLineItemAdapter, which binds title and
 * value pairs by row position. Attachment taps from a child grid fragment are forwarded through
 * OnAttachmentTapped, and PushAttachmentDetails opens the details screen for a single attachment.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Locale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.Attachments;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Common.Attachments;
using AttachmentDetailsUI = VelraNia.Mobile.UI.Attachments;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuoteSummary
{
    public class QuoteSummaryFragment : DrivenFragment, IQuoteSummaryView
    {
        /// <summary>
        /// The attachments grid is stored in ChildFragmentManager under this tag, and SetSummary
        /// looks it up to replace an earlier grid.
        /// </summary>
        private const string AttachmentTag = "QuoteAttachmentsFragment";
        /// <summary>
        /// Two fixed decimals with group separators, so 1234.5 formats as 1,234.50; the separator
        /// characters follow the current culture.
        /// </summary>
        private const string DollarStringFormat = "#,##0.00";

        private AttachmentsGridViewFragment _attachmentsFrag;
        private RecyclerView _linteItemsRecyclerView;
        /// <summary>
        /// Each new attachments grid receives this same subject, so a subscription on
        /// OnAttachmentTapped survives grid replacement.
        /// </summary>
        private readonly Subject<AttachmentModel> _onAttachTappedSub = new Subject<AttachmentModel>();
        private FrameLayout _attachmentContainer;
        private RelativeLayout _discountContainer;
        private RelativeLayout _taxesContainer;
        private LinearLayout _lineSeparator;
        private TextView _subtotalValue;
        private TextView _discountValue;
        private TextView _taxesValue;
        private TextView _totalValue;
        private TextView _discountLabel;

        public IObservable<AttachmentModel> OnAttachmentTapped => _onAttachTappedSub;

        /// <summary>
        /// These are filled by InjectProperties in OnCreateView.
        /// </summary>
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IViewFactory _viewFactory { get; set; }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _attachmentContainer = view.FindViewById<FrameLayout>(Resource.Id.attachmentContainer);
            _discountContainer = view.FindViewById<RelativeLayout>(Resource.Id.discountContainer);
            _taxesContainer = view.FindViewById<RelativeLayout>(Resource.Id.taxesContainer);
            _subtotalValue = view.FindViewById<TextView>(Resource.Id.subTotalValue);
            _discountValue = view.FindViewById<TextView>(Resource.Id.discountValue);
            _taxesValue = view.FindViewById<TextView>(Resource.Id.taxesValue);
            _totalValue = view.FindViewById<TextView>(Resource.Id.totalValue);
            _discountLabel = view.FindViewById<TextView>(Resource.Id.discountLabel);

            _linteItemsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.lineItemsRecyclerView);
            _lineSeparator = view.FindViewById<LinearLayout>(Resource.Id.lineSeparator);

            // The static labels are set once here; SetSummary fills in the values beside them
            // later.
            var subtotalLabel = view.FindViewById<TextView>(Resource.Id.subTotalLabel);
            subtotalLabel.Text = LocalizedStrings.Subtotal;

            _discountLabel.Text = LocalizedStrings.Discount;

            var taxesLabel = view.FindViewById<TextView>(Resource.Id.taxesLabel);
            taxesLabel.Text = LocalizedStrings.Taxes;

            var totalLabel = view.FindViewById<TextView>(Resource.Id.totalLabel);
            totalLabel.Text = LocalizedStrings.QuoteTotal;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This must run before SetSummary or PushAttachmentDetails use the injected services.
            this.InjectProperties();
            return inflater.Inflate(Resource.Layout.fragment_quote_summary, container, false);
        }

        public void SetSummary(Quote quote, IEnumerable<AttachmentModel> attachments)
        {
            ((Activity)Activity)?.RunOnUiThread(() =>
            {
                // Any exception is reported through _reportingService and swallowed, so a failure
                // partway through leaves earlier fields filled and later ones at their layout
                // defaults.
                try
                {
                    // This is a deferred query: Count enumerates it once, and lineItems enumerates
                    // it again when IndexedByRow builds the dictionary.
                    var nonPlaceholderSections = quote.SectionList.Where(a => !a.IsPlaceHolder);
                    var nonPlaceholderSectionCount = nonPlaceholderSections.Count();

                    // first list out all non-placeholder sections, if there are any
                    var lineItems = nonPlaceholderSections
                        .Select(a => new QuoteLineItem(a.Title, a.Subtotal));

                    // then lump all placeholder section subtotals together into one row
                    var placeholderValue = quote.SectionList
                        .Where(a => a.IsPlaceHolder)
                        .Sum(a => a.Subtotal);

                    // Example: section A (100, not a placeholder) plus placeholders B (20) and C
                    // (30.5) give the rows A 100.00 and OtherItems 50.50; the OtherItems row is
                    // appended even when there are no placeholders, in which case it shows 0.00.
                    var allLineItems = lineItems.Append(new QuoteLineItem(LocalizedStrings.OtherItems, placeholderValue));

                    // With no non-placeholder sections, the list and its separator are hidden
                    // entirely, including the OtherItems row.
                    if (nonPlaceholderSectionCount > 0)
                    {
                        var adapter = new QuoteLineItemAdapter();
                        // IndexedByRow has to key rows by position, because the adapter looks
                        // items up by the bound position.
                        adapter.SetLineItems(allLineItems?.IndexedByRow());
                        _linteItemsRecyclerView.SetAdapter(adapter);
                        _linteItemsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
                    }
                    else
                    {
                        _linteItemsRecyclerView.Visibility = ViewStates.Gone;
                        _lineSeparator.Visibility = ViewStates.Gone;
                    }

                    _subtotalValue.Text = LocalizedStrings.DollarSign + $"{quote.Subtotal.ToString(DollarStringFormat)}";
                    _totalValue.Text = LocalizedStrings.DollarSign + $"{quote.Total.ToString(DollarStringFormat)}";

                    // The tax row is hidden only at exactly zero; any other amount, including a
                    // negative one, is shown.
                    if (quote.TaxTotal == decimal.Zero)
                    {
                        _taxesContainer.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        _taxesValue.Text = LocalizedStrings.DollarSign + $"{quote.TaxTotal.ToString(DollarStringFormat)}";
                    }

                    if (quote.DiscountValue == null || quote.DiscountValue == 0)
                    {
                        _discountContainer.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        switch (quote.DiscountType)
                        {
                            case QuoteDiscountType.None:
                                _discountContainer.Visibility = ViewStates.Gone;
                                break;
                            // DiscountValue is treated as a fraction here: 0.15 becomes 15 in the
                            // label, and Math.Round on a decimal rounds halves to even, so 0.125
                            // gives 12. The amount shown comes from quote.Discount, not from
                            // DiscountValue.
                            case QuoteDiscountType.Percent: // percent
                                _discountLabel.Text = string.Format(LocalizedStrings.IntPercentDiscount,
                                    Math.Round(quote.DiscountValue.Value * 100, 0));
                                _discountValue.Text = "-" + LocalizedStrings.DollarSign + $"{quote.Discount.ToString(DollarStringFormat)}";
                                break;
                            case QuoteDiscountType.FlatRate:
                                _discountLabel.Text = LocalizedStrings.Discount;
                                _discountValue.Text = "-" + LocalizedStrings.DollarSign + $"{quote.Discount.ToString(DollarStringFormat)}";
                                break;
                        }
                    }

                    // This return exits only the UI-thread lambda; no grid is created when there
                    // is nothing to show.
                    if (attachments.IsNullOrEmpty())
                    {
                        _attachmentContainer.Visibility = ViewStates.Gone;
                        return;
                    }

                    // A grid already under the tag means SetSummary ran before; the old reference
                    // is disposed, and Replace below swaps the fragment out under the same tag.
                    if (ChildFragmentManager.FindFragmentByTag(AttachmentTag) != null)
                    {
                        _attachmentsFrag?.Dispose();
                        _attachmentsFrag = null;
                    }

                    _attachmentsFrag = AttachmentsGridViewFragment.CreateInstance(attachments, true);

                    _attachmentContainer.Visibility = ViewStates.Visible;

                    // This is set before the transaction commits so that taps from the new grid
                    // reach the shared subject; Commit is asynchronous, so the grid attaches on a
                    // later pass of the main thread.
                    _attachmentsFrag.AttachmentTapSub = _onAttachTappedSub;
                    ChildFragmentManager.BeginTransaction()
                                        .SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentFade)
                                        .Replace(Resource.Id.attachmentContainer, _attachmentsFrag, AttachmentTag)
                                        .Commit();
                }
                catch (Exception e)
                {
                    _reportingService.HandledException(e);
                }
            });
        }

        public void PushAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete)
        {
            // Resolves the details view through the view factory by its interface, then casts it
            // to the Android fragment so delete visibility can be set before NavigationHelper.Push
            // receives it with a fixed tag string and the localized title.
            var frag = _viewFactory.GetView<AttachmentDetailsUI.IAttachmentDetailsView>(attachmentDetailsParams) as AttachmentDetailsFragment;
            frag.SetDeleteVisibility(isDelete);
            NavigationHelper.Push(frag, "attachment_details", LocalizedStrings.AttachmentDetails);
        }

        /// <summary>
        /// Presenter errors are shown as a short toast on the UI thread.
        /// </summary>
        public override void OnError(string message)
        {
            ShowMessage(message);
        }

        public void ShowMessage(string message)
        {
            ((Activity)Activity)?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// An immutable title and amount pair for one summary row.
        /// </summary>
        public class QuoteLineItem
        {
            public string Title { get; }
            public decimal Value { get; }

            public QuoteLineItem(string title, decimal value)
            {
                Title = title;
                Value = value;
            }
        }
    }

    /// <summary>
    /// Binds QuoteLineItem rows from a position-keyed dictionary; it holds no items until
    /// SetLineItems is called.
    /// </summary>
    public class QuoteLineItemAdapter : RecyclerView.Adapter
    {
        private const string DollarStringFormat = "#,##0.00";

        private System.Collections.Generic.Dictionary<int, QuoteSummaryFragment.QuoteLineItem> _lineItems;

        /// <summary>
        /// The count is zero before SetLineItems, so the RecyclerView draws nothing instead of
        /// reading a null dictionary.
        /// </summary>
        public override int ItemCount => _lineItems?.Count ?? 0;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast holds because every holder comes from OnCreateViewHolder below.
            var quoteSectionViewHolder = (ViewHolder) holder;
            // Position is used as the dictionary key, so the keys must run from 0 to ItemCount - 1
            // or this indexer throws KeyNotFoundException.
            var lineItem = _lineItems[position];

            quoteSectionViewHolder.TitleLabel.Text = lineItem.Title;
            quoteSectionViewHolder.ValueLabel.Text = LocalizedStrings.DollarSign + lineItem.Value.ToString(DollarStringFormat);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because the RecyclerView adds the row view itself.
            View view = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.simple_title_and_value_listview_item, parent, false);

            var vh = new ViewHolder(view);
            return vh;
        }

        public void SetLineItems(System.Collections.Generic.Dictionary<int, QuoteSummaryFragment.QuoteLineItem> lineItems)
        {
            _lineItems = lineItems;
            // Replacing the dictionary triggers a full rebind of every row.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Keeps the two label lookups so that binding does not search the row layout each time.
        /// </summary>
        private sealed class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView TitleLabel { get; }
            public TextView ValueLabel { get; }

            public ViewHolder(View view)
                : base(view)
            {
                TitleLabel = view.FindViewById<TextView>(Resource.Id.titleLabel);
                ValueLabel = view.FindViewById<TextView>(Resource.Id.valueLabel);
            }
        }
    }
}
