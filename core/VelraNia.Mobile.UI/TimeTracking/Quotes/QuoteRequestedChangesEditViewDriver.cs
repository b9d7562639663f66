/*
 * Drives the requested-changes edit screen: when the view is ready it subscribes to the cancel,
 * save and text-change streams. It shows Save only for text that is not blank, and on save it
 * passes the text to the callback from QuoteRequestChangesEditParam and pops the view. Cancelling
 * with pending changes asks before discarding them.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services;
using System;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteRequestedChangesEditViewDriver : ViewDriver<IQuoteRequestedChangesEditView>
    {
        private IDisposable _cancelTapped;
        private IDisposable _onChangesRequestedChanged;
        private IDisposable _saveTapped;
        private readonly QuoteRequestChangesEditParam _quoteRequestChangesEditParam;

        public QuoteRequestedChangesEditViewDriver(QuoteRequestChangesEditParam quoteRequestChangesEditParam, IQuoteRequestedChangesEditView view)
        {
            _quoteRequestChangesEditParam = quoteRequestChangesEditParam;
            SetView(view);
        }

        protected override void OnViewReady(IQuoteRequestedChangesEditView view)
        {
            base.OnViewReady(view);
            // Each old subscription is disposed before resubscribing, so readying the view again
            // keeps one handler per stream.
            _cancelTapped?.Dispose();
            _cancelTapped = view.OnCancelTapped.Subscribe(CancelTapped);
            _saveTapped?.Dispose();
            _saveTapped = view.OnSaveTapped.Subscribe(SaveTapped);
            _onChangesRequestedChanged?.Dispose();
            _onChangesRequestedChanged = view.OnChangesRequestedChanged.Subscribe(OnChangesRequestedTextChanged);
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            _cancelTapped?.Dispose();
            _cancelTapped = null;
            _saveTapped?.Dispose();
            _saveTapped = null;
            _onChangesRequestedChanged?.Dispose();
            _onChangesRequestedChanged = null;
        }

        private void SaveTapped(string reqChanges)
        {
            // The returned task is not awaited, so the view pops as soon as the callback has
            // started.
            _quoteRequestChangesEditParam.RequestedChangedAction(reqChanges);
            View?.PopView();
        }

        private void OnChangesRequestedTextChanged(string text)
        {
            // Text that is only whitespace counts as empty, so "   " hides Save.
            if (string.IsNullOrWhiteSpace(text))
            {
                View.ShowSaveButton(false);
            }
            else
            {
                View.ShowSaveButton(true);
            }
        }

        /// <summary>
        /// changesPending comes from the view; when it is false, the screen pops at once without a
        /// prompt.
        /// </summary>
        private void CancelTapped(bool changesPending)
        {
            if (changesPending)
            {
                View.ShowDiscardChangesAlert(LocalizedStrings.DiscardChanges,
                    LocalizedStrings.AreYouSureYouWantToDiscardYourChanges, LocalizedStrings.Discard,
                    LocalizedStrings.KeepEditing, keepEditing =>
                    {
                        if (!keepEditing)
                        {
                            View?.PopView();
                        }
                    });
            }
            else
            {
                View?.PopView();
            }
        }
    }
}
