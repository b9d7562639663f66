/*
 * Immutable value bundling the four strings of a confirmation prompt: its title, its message, and
 * the captions of the confirm and cancel choices.
 */
namespace VelraNia.Mobile.UI.Dialogs
{
    public struct ConfirmDialog
    {
        public string Title { get; }
        public string Message { get; }
        public string ConfirmText { get; }
        public string CancelText { get; }

        public ConfirmDialog(string title, string message, string confirmText, string cancelText)
        {
            Title = title;
            Message = message;
            ConfirmText = confirmText;
            CancelText = cancelText;
        }
    }
}
