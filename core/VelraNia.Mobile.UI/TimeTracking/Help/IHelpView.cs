/*
 * Help screen filled with a title, plus a label and help text pair for each of search, clock in,
 * break, switch and clock out.
 */
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Help
{
    public interface IHelpView : IView
    {
        void SetTitle(string title);

        void SetSearchLabelHelpText(string labelText, string helpText);

        void SetClockInLabelHelpText(string labelText, string helpText);

        void SetTakeBreakLabelHelpText(string labelText, string helpText);

        void SetSwitchLabelHelpText(string labelText, string helpText);

        void SetClockOutLabelHelpText(string labelText, string helpText);
    }
}
