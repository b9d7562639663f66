using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.Views;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.Quotes.QuoteMain
{
    /// <summary>
    /// Quote list screen. Taps are exposed as observables, and the setter calls marshal onto the UI
    /// thread, so the presenter can call them from any thread.
    /// </summary>
    public class QuoteMainFragment : DrivenFragment, IQuoteMainView
    {
        private readonly Subject<int> _quoteTappedSub = new Subject<int>();
        private readonly Subject<object> _addQuoteTappedSub = new Subject<object>();

        private QuoteListAdapter _adapter;
        private FloatingActionButton _addButton;

        public IObservable<int> OnQuoteTapped => _quoteTappedSub;

        public IObservable<object> OnAddQuoteTapped => _addQuoteTappedSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_quote_main, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // The adapter only reports the tapped quote's Id; routing the tap is left to
            // subscribers of OnQuoteTapped.
            _adapter = new QuoteListAdapter(id => _quoteTappedSub.OnNext(id));

            var list = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            list.SetLayoutManager(new LinearLayoutManager(Context));
            list.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            list.SetAdapter(_adapter);

            _addButton = view.FindViewById<FloatingActionButton>(Resource.Id.fab);
            // Starts hidden, so the add button appears only after SetAddQuotes(true).
            _addButton.Visibility = ViewStates.Gone;
            // The payload is the fragment itself; subscribers should only rely on the fact that a
            // tap happened.
            _addButton.SetOnClickListener(new OnClickListener(v => _addQuoteTappedSub.OnNext(this)));
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        public bool SetQuotes(IEnumerable<Quote> quoteList)
        {
            // If Activity is null (fragment detached) or _adapter is null (view not ready), the
            // update is silently dropped, yet true is still returned.
            Activity?.RunOnUiThread(() => _adapter?.SetQuotes(quoteList));
            return true;
        }

        public bool SetAddQuotes(bool canAddQuote)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (_addButton != null)
                {
                    _addButton.Visibility = canAddQuote ? ViewStates.Visible : ViewStates.Gone;
                }
            });
            return true;
        }

        public bool NavigateToView(IView view, string tag, string title)
        {
            // Only Fragment-based views can be pushed; any other IView returns false and nothing
            // is pushed.
            if (!(view is Fragment fragment))
            {
                return false;
            }

            NavigationHelper.Push(fragment, tag, title);
            return true;
        }

        private class QuoteListAdapter : RecyclerView.Adapter
        {
            private readonly Action<int> _quoteTapped;
            private List<Quote> _quotes = new List<Quote>();

            public override int ItemCount => _quotes.Count;

            public QuoteListAdapter(Action<int> quoteTapped)
            {
                _quoteTapped = quoteTapped;
            }

            public void SetQuotes(IEnumerable<Quote> quotes)
            {
                // A null sequence becomes an empty list. ToList copies the items, so later changes
                // to the caller's source don't affect the rows.
                _quotes = quotes?.ToList() ?? new List<Quote>();
                NotifyDataSetChanged();
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.QuoteListCell, parent, false);
                return new QuoteListRecyclerAdapterViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var vh = (QuoteListRecyclerAdapterViewHolder)holder;
                var quote = _quotes[position];

                vh.QuoteMessage.Text = quote.QuoteDisplayId;

                // Both branches set Visibility because holders are recycled; a row without a
                // customer must hide the label a previous quote made visible.
                if (quote.Customer != null)
                {
                    vh.Customer.Visibility = ViewStates.Visible;
                    vh.Customer.Text = quote.Customer.CustomerName;
                }
                else
                {
                    vh.Customer.Visibility = ViewStates.Gone;
                }

                // The listener is replaced on every bind so a recycled holder reports the quote it
                // now shows, not the one it was created for.
                vh.ItemView.SetOnClickListener(new OnClickListener(v => _quoteTapped(quote.Id)));
            }
        }
    }
}
