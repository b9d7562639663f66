/*
 * Contract for editing an action-based reminder trigger. Row taps are streamed, labels are set as
 * nullable strings, and each Select method takes the current value and reports back through a
 * callback carrying a value and a nullable Exception.
 */
using System;
using VelraNia.Mobile.Views;

#nullable enable

namespace VelraNia.Mobile.UI.Views
{
    public interface IActionBasedTriggerView : ITaggedView, IView
    {
        IObservable<object?> ActionTapped { get; }

        IObservable<object?> DurationTapped { get; }

        void SetActionType(string? actionType);

        void SetDuration(string? duration);

        void SetHelpText(string? message);

        void SelectAction(int currentAction, Action<int,Exception?> onSelected);

        void SelectDuration(TimeSpan currentDuration, Action<TimeSpan, Exception?> onSelected);
    }
}
