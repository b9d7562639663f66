/*
 * Defines the two reminder kinds and the contract of the reminder editor, which can also hold
 * child views by tag. Save, delete and type changes are streamed. Confirm returns a Task<Boolean>
 * to await, while Alert returns nothing.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

#nullable enable

namespace VelraNia.Mobile.Views
{
    public enum ReminderType
    {
        ActionBased,
        CalendarBased
    }

    public interface IReminderEditView : ITaggedView, IView, IContainingView
    {
        IObservable<Object?> SaveTapped { get; }

        IObservable<Object?> DeleteTapped { get; }

        IObservable<ReminderType> ReminderTypeChanged { get; }

        String Name { get; set; }

        String Notes { get; set; }

        String ViewTitle { get; set; }

        void Pop();

        void Alert(String title, String message);

        Task<Boolean> Confirm(String title, String message, String confirmTitle, String cancelTitle);

        void ShowDelete();

        void SetInitialReminderType(ReminderType type);
    }
}
