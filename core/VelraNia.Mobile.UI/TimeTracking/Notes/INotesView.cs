/*
 * Notes editor contract. It emits editing mode, back, cancel with text, text changes and editing
 * done. It takes the notes, a length string and an int limit, editability, mode switches, loading,
 * the cancel button and a discard alert.
 */
using System;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Notes
{
    public interface INotesView : IView
    {
        public IObservable<bool> InEditingMode { get; }

        public IObservable<object> BackTapped { get; }

        public IObservable<string> CancelTapped { get; }

        public IObservable<string> NotesChanged { get; }

        public IObservable<string> NotesEditingDone { get; }

        void ShowLoading();

        void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action);

        void HideLoading();

        void ShowCancelButton(bool showCancel);

        void PopView();

        void ShowNotEditingModeOptions();

        void ShowEditingModeOptions();

        void SetNotes(string notes);

        /// <summary>
        /// The length is passed as a display string, while the limit is set as an int.
        /// </summary>
        void SetNotesLength(string notesLengthString);

        void SetNotesLengthLimit(int notesLengthLimit);

        void ShowEditButton(bool canEditNotes);
    }
}
