/*
 * Carries the async callback that receives the requested-changes text when the edit screen saves.
 */
using System;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteRequestChangesEditParam
    {

        public Func<string, System.Threading.Tasks.Task> RequestedChangedAction { get; private set; } 

        public QuoteRequestChangesEditParam(Func<string, System.Threading.Tasks.Task> action)
        {
            RequestedChangedAction = action;
        }

    }
}
