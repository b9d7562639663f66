/*
 * Contract for a tabbed picker: it emits the selected tab, search text and chosen item, and is
 * told which tabs exist, which items a tab holds, which tab is selected, and when to close.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Views
{
    public interface IPickerView : IView
    {
        IObservable<Tab> PickerTypeSelection { get; }
        IObservable<string> SearchText { get; }
        IObservable<PickerItem> ItemSelection { get; }

        void OnPickingTypesSet(Tab[] tabs);
        void OnPickerSetChanged(IReadOnlyList<PickerItem> items, Tab tab);
        void OnPickerTypeSelected(Tab tab);
        void ClosePicker();
    }
}
