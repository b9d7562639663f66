/*
 * Holds a picker's selection callback and the list of adapter types to use.
 */
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.ViewModels
{
    public class PickerOptions
    {
        public Action<PickerItem> SelectionMade { get; set; }
        public IList<Type> ItemAdapterTypes { get; set; } = new List<Type>();
    }
}
