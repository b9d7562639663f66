/*
 * Fills a static help screen. Each time the view appears, it sets the title and five pairs of
 * label and explanation text from localized strings, one pair for each time-clock action. The
 * driver keeps no state or subscriptions, and the null-conditional calls do nothing when no view
 * is set.
 */
using VelraNia.Mobile.Drivers;

namespace VelraNia.Mobile.UI.TimeTracking.Help
{
    public class HelpViewDriver : ViewDriver<IHelpView>
    {
        public HelpViewDriver(IHelpView view)
        {
            SetView(view);
        }

        protected override void OnViewAppeared(IHelpView view)
        {
            SetDefaultViews();
        }

        private void SetDefaultViews() 
        {
            View?.SetTitle(LocalizedStrings.HowDoIUseTheTimeClock);
            View?.SetSearchLabelHelpText(LocalizedStrings.SearchJobs, LocalizedStrings.FindAJobAndViewDetailsAttachmentsAndDirectionsOnTheJobCard);
            View?.SetClockInLabelHelpText(LocalizedStrings.ClockIn, LocalizedStrings.TapTheClockInButtonToSelectWhichJobAndTaskYoullClockInto);
            View?.SetTakeBreakLabelHelpText(LocalizedStrings.StartBreak, LocalizedStrings.PauseToStopTheClockAndPlayToResumeYourShift);
            View?.SetSwitchLabelHelpText(LocalizedStrings.Switch, LocalizedStrings.UseTheSwitchButtonToSelectWhichJobAndTaskYoullShartNext);
            View?.SetClockOutLabelHelpText(LocalizedStrings.ClockOut, LocalizedStrings.StopTheClockWhenYoureDone);
        }

    }
}
