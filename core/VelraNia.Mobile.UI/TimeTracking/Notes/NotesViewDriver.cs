/*
 * Drives a notes editor that shows the text with a 2000-character limit and a live length counter,
 * and switches between reading and editing. When editing ends, the text goes either to the
 * caller's NotesSaved callback or onto the current employee's clock event. _currentNotes holds the
 * last committed text, and cancel compares against it to decide whether to ask before discarding
 * changes. Subscriptions are made on appear and released on disappear.
 */
using VelraNia.Mobile.Drivers;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking.Notes
{
    public class NotesViewDriver : ViewDriver<INotesView>
    {
        /// <summary>
        /// The same limit is passed to the view and shown as the denominator of the length counter.
        /// </summary>
        private const int NotesLengthLimit = 2000;
        private readonly IReportingService _reportingService;
        private readonly Func<Domain.Authentication.User> _getUser;
        private readonly NotesParams _notesParams;
        private readonly Mobile.TimeTracking.ITimeClock _timeClock;
        /// <summary>
        /// The last committed text; cancel compares the edited text against it.
        /// </summary>
        private string _currentNotes;
        private bool _editingMode;
        private IDisposable _backBtnTpdDisp;
        private IDisposable _notesChangedDisp;
        private IDisposable _inEditingModeDisp;
        private IDisposable _cancelBtnTpdDisp;
        private IDisposable _editNotesDoneDisp;

        public NotesViewDriver(INotesView view,
            NotesParams notesParams,
            IReportingService reportingService,
            Mobile.TimeTracking.ITimeClock timeClock,
            Func<Domain.Authentication.User> getUser)
        {
            // Null notes become empty so that the later comparisons and Length calls work.
            _currentNotes = notesParams.Notes ?? string.Empty;
            _notesParams = notesParams;
            _reportingService = reportingService;
            _timeClock = timeClock;
            _getUser = getUser;
            SetView(view);
        }
        protected override void OnViewAppeared(INotesView view)
        {
            View.ShowLoading();
            _backBtnTpdDisp?.Dispose();
            _backBtnTpdDisp = View.BackTapped.Subscribe(BackButtonTapped);

            _inEditingModeDisp?.Dispose();
            _inEditingModeDisp = View.InEditingMode.Subscribe(InEditingMode);

            _notesChangedDisp?.Dispose();
            _notesChangedDisp = View.NotesChanged.Subscribe(NotesChanged);

            _cancelBtnTpdDisp?.Dispose();
            _cancelBtnTpdDisp = View.CancelTapped.Subscribe(OnCancelTapped);

            _editNotesDoneDisp?.Dispose();
            // A lambda is used because OnEditingDone has a second, optional parameter, and a
            // method group with two parameters cannot convert to a one-argument Action.
            _editNotesDoneDisp = View.NotesEditingDone.Subscribe(notes => OnEditingDone(notes));
            SetupView();
            View.HideLoading();
        }
        protected override void OnViewDisappeared(INotesView view)
        {
            _backBtnTpdDisp?.Dispose();
            _backBtnTpdDisp = null;

            _cancelBtnTpdDisp?.Dispose();
            _cancelBtnTpdDisp = null;

            _inEditingModeDisp?.Dispose();
            _inEditingModeDisp = null;

            _notesChangedDisp?.Dispose();
            _notesChangedDisp = null;

            _editNotesDoneDisp?.Dispose();
            _editNotesDoneDisp = null;
        }
        private void SetupView()
        {
            View.SetNotesLengthLimit(NotesLengthLimit);
            View.ShowEditButton(!_notesParams.IsReadOnly);
            View.SetNotes(_currentNotes);
            // The initial mode comes from the params and is applied after the text is set, so the
            // counter reflects the current notes.
            InEditingMode(_notesParams.EditMode);
        }
        private void OnCancelTapped(string newNotes)
        {
            // Null or empty on both sides, or equal strings, count as unchanged: editing ends and
            // the unchanged text is committed, which also pops the view. For example, current ""
            // and new null are treated as unchanged.
            if ((string.IsNullOrEmpty(_currentNotes) && string.IsNullOrEmpty(newNotes))
               || _currentNotes == newNotes)
            {
                InEditingMode(false);
                OnEditingDone(_currentNotes, true);
            }
            else if (_editingMode)
            {
                // A changed text prompts only in edit mode. Choosing Discard leaves edit mode and
                // recommits the old text without popping the view. Outside edit mode, a changed
                // text triggers nothing.
                View.ShowDiscardChangesAlert(LocalizedStrings.DiscardChanges, LocalizedStrings.AreYourSureYouWantToDiscardYourChanges,
                    LocalizedStrings.Discard, LocalizedStrings.KeepEditing, (keepEditing) =>
                    {
                        if (!keepEditing)
                        {
                            InEditingMode(false);
                            OnEditingDone(_currentNotes, false);
                        }
                    });
            }
        }
        private void NotesChanged(string notes)
        {
            // For example, 120 characters produce a label formatted from 120 and 2000.
            View.SetNotesLength(string.Format(LocalizedStrings.IntOfInt, notes.Length, NotesLengthLimit));
        }
        /// <summary>
        /// async void, because it is called from event handlers. The NotesSaved callback takes
        /// precedence, and the clock is bound only when no callback is set. The view pops
        /// afterwards unless doPop is false.
        /// </summary>
        private async void OnEditingDone(string notes, bool doPop = true)
        {
            if (_notesParams.NotesSaved != null) _notesParams.NotesSaved(notes);
            else await BindNotes(notes);

            if (doPop)
                View?.PopView();
        }
        private async Task BindNotes(string notes)
        {
            View.ShowLoading();
            try
            {
                // The text is committed locally before the clock call, so the view keeps the new
                // notes even if binding fails.
                _currentNotes = notes;
                View.SetNotes(_currentNotes);
                // Notes reach the time clock only when the current employee's context entry is a
                // ClockEventEmployeeState; otherwise they stay local.
                if (_timeClock.CurrentContext[_getUser().EmployeeId] is Mobile.TimeTracking.States.ClockEventEmployeeState state)
                {
                    await _timeClock.BindNotes(state, notes);
                }
            }
            catch (Exception e)
            {
                // Failures are reported and shown to the user. Loading is hidden after success and
                // after failure alike.
                _reportingService.HandledException(e, (Dictionary<string, string>)null);

                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
            }

            View?.HideLoading();
        }
        private void InEditingMode(bool editingMode)
        {
            _editingMode = editingMode;
            // Read-only params keep the non-editing options even when edit mode is requested, but
            // _editingMode is still recorded, and the cancel prompt depends on it.
            if (_editingMode && !_notesParams.IsReadOnly)
            {
                View?.ShowCancelButton(true);
                View?.ShowEditingModeOptions();
                // Refreshes the counter for the committed text as editing starts.
                NotesChanged(_currentNotes);
            }
            else
            {
                View?.ShowCancelButton(false);
                View?.ShowNotEditingModeOptions();
            }
        }
        private void BackButtonTapped(object obj)
        {
            View.PopView();
        }
    }

    public class NotesParams
    {
        public string Notes { get; set; }
        public bool IsReadOnly { get; set; }
        public bool EditMode { get; set; }
        public Action<string> NotesSaved { get; set; }
    }
}
