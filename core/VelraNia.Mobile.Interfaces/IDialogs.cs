using System;
using System.Threading.Tasks;


namespace VelraNia.Mobile.Interfaces
{
    /// <summary>
    /// Platform-neutral contract for alerts, confirmations, toasts and the loading dialog. Confirm
    /// yields the chosen button as a bool and ActionSheet the chosen option text. ShowLoading and
    /// HideLoading are separate calls, so a caller that shows the loading dialog must hide it on
    /// every exit path, failures included.
    /// </summary>
    public interface IDialogs
    {
        /// <summary>
        /// Shows an alert that will block any interaction
        /// </summary>
        void Alert(string message, string title = null, string buttonText = null);

        /// <summary>
        /// Shows an alert that will block any interaction
        /// </summary>
        Task AlertAsync(string message, string title = null,
                               string okText = null);

        /// <summary>
        /// Presents a confirmation dialog with a title, ok and cancel buttons
        /// </summary>
        Task<bool> Confirm(string title, string message, string confirmBtn = null, string cancelBtn = null);

        /// <summary>
        /// Shows the Success Dialog
        /// </summary>
        /// <param name="timeout">How long the dialog stays on screen, 0 means stay indefinitely.</param>
        void ShowSuccess(string message, int timeout = 1000);
        /// <summary>
        /// Shows the Loading Dialog
        /// </summary>
        void ShowLoading(string message = null);

        /// <summary>
        /// Hides the Loading Dialog
        /// </summary>
        void HideLoading();

        /// <summary>
        /// Presents a simple message
        /// </summary>
        IDisposable Toast(string message, TimeSpan? dismiss = null);

        /// <summary>
        /// Presents a simple message
        /// </summary>
        IDisposable Toast(string message, string actionText, Action action, TimeSpan? dismiss = null);

        /// <summary>
        /// This function display a list of options to process for the user.
        /// </summary>
        Task<string> ActionSheet(string title, string cancelText = null, params string[] options);
    }
}
