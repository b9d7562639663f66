/*
 * Shows a list of quote statuses to pick from and emits the picked one through
 * QuoteStatusSelected. SetQuoteStatusList builds a new QuoteStagesAdapter around this fragment's
 * own subject, so row taps reach this view's listeners directly. Loading indicators go through an
 * injected dialogs factory instead of a progress bar in the layout, and navigation pushes or pops
 * through NavigationHelper.
 */
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using System;
using System.Reactive;
using System.Reactive.Subjects;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuotesStages
{
    public class QuotesStagesPickerFragment : DrivenFragment, IQuotesStatusPickerView
    {
        private readonly Subject<object> _onCancelTapped = new Subject<object>();
        private readonly Subject<QuoteStatusType> _onQuoteStageSelected = new Subject<QuoteStatusType>();
        private RecyclerView _stagesRecyclerView;

        public IObservable<object> CancelTapped => _onCancelTapped;
        public IObservable<QuoteStatusType> QuoteStatusSelected => _onQuoteStageSelected;

        /// <summary>
        /// Set by ServiceInjector.InjectProperties in OnViewReady; ShowLoading and HideLoading
        /// depend on it.
        /// </summary>
        [Inject]
        private IDialogsFactory _dialogsFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.quotes_stages_picker_fragment, container, false);

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            ServiceInjector.InjectProperties(this);
            _stagesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.quotes_stages_recyclerview);

            // Rows are separated by a vertical divider built from the grey drawable.
            var dividerLine = new DividerItemDecoration(Context, DividerItemDecoration.Vertical)
            {
                Drawable = Context.GetDrawable(Resource.Drawable.divider_grey_big)
            };

            _stagesRecyclerView.AddItemDecoration(dividerLine);
        }

        public void NavigateToView(IQuoteRequestedChangesEditView quoteChangesRequestedView, string tag, string title)
        {
            NavigationHelper.Push(quoteChangesRequestedView as DrivenFragment, tag, title);
        }

        public void PopView()
        {
            NavigationHelper.Pop();
        }

        /// <summary>
        /// Needs OnViewReady to have run, because the RecyclerView is looked up there; each call
        /// replaces the adapter and the layout manager.
        /// </summary>
        public void SetQuoteStatusList(System.Collections.ObjectModel.ReadOnlyCollection<QuoteStatusType> stages)
        {
            var quoteStagesAdapter = new QuoteStagesAdapter(_onQuoteStageSelected);

            // The list becomes the position-keyed map the adapter reads; a null list passes null,
            // which the adapter shows as no rows.
            quoteStagesAdapter.SetStages(stages?.IndexedByRow());
            _stagesRecyclerView.SetAdapter(quoteStagesAdapter);
            _stagesRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
        }

        public void ShowMessage(string message) =>
            Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());

        public override void OnError(string message) { ShowMessage(message); }

        /// <summary>
        /// Activity is used without a null check here, so this requires the fragment to be
        /// attached.
        /// </summary>
        public void ShowLoading(string message) =>
            Activity.RunOnUiThread(() => _dialogsFactory.GetDialogs().ShowLoading(message));

        public void HideLoading() => Activity.RunOnUiThread(() => _dialogsFactory.GetDialogs().HideLoading());
    }
}
