using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.Quotes;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuotesStages
{
    /// <summary>
    /// Read-only list of the changes requested on a quote, with a text shown when there are none.
    /// </summary>
    public class QuoteRequestedChangesFragment : DrivenFragment, IQuoteRequestedChangesView
    {
        private RecyclerView _recyclerView;
        private TextView _emptyTextView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.fragment_quote_requested_changes, container, false);

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.requested_changes_recycler_view);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

            _emptyTextView = view.FindViewById<TextView>(Resource.Id.requested_changes_empty_text);
            _emptyTextView.Text = LocalizedStrings.NoRequestsFound;
        }

        /// <summary>
        /// requestedChangeList must not be null because its Count is read. Each call replaces the
        /// adapter, so the list is always shown whole rather than patched. An empty list shows the
        /// empty text above an adapter with zero rows.
        /// </summary>
        public void SetRequestedChanges(List<QuoteRequestedChange> requestedChangeList)
        {
            Activity?.RunOnUiThread(() =>
            {
                _emptyTextView.Visibility = requestedChangeList.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
                _recyclerView.SetAdapter(new QuoteRequestedChangesAdapter(requestedChangeList));
            });
        }

        public override void OnError(string message) =>
            Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
    }

    /// <summary>
    /// Keeps the list reference it was given. Changes to that list after construction reach the
    /// rows only when they are next bound, since nothing here notifies the adapter.
    /// </summary>
    internal class QuoteRequestedChangesAdapter : RecyclerView.Adapter
    {
        private readonly List<QuoteRequestedChange> _requestedChanges;

        public QuoteRequestedChangesAdapter(List<QuoteRequestedChange> requestedChanges)
        {
            _requestedChanges = requestedChanges;
        }

        public override int ItemCount => _requestedChanges.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_quote_requested_change, parent, false);
            return new QuoteRequestedChangeViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var requestedChange = _requestedChanges[position];
            var viewHolder = (QuoteRequestedChangeViewHolder)holder;

            viewHolder.Message.Text = requestedChange.Message;
            // DateCreated is converted to device local time and formatted with "g", the current
            // culture's short date plus short time.
            viewHolder.Date.Text = requestedChange.DateCreated.ToLocalTime().ToString("g");
        }
    }

    internal class QuoteRequestedChangeViewHolder : RecyclerView.ViewHolder
    {
        public TextView Message { get; }
        public TextView Date { get; }

        public QuoteRequestedChangeViewHolder(View itemView) : base(itemView)
        {
            Message = itemView.FindViewById<TextView>(Resource.Id.requested_change_message);
            Date = itemView.FindViewById<TextView>(Resource.Id.requested_change_date);
        }
    }
}
