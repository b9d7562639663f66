/*
 * Identifies one picker tab by its adapter's Ordinal and Title; PickerViewDriver matches a tab to
 * its adapter by Title.
 */
namespace VelraNia.Mobile.UI.ViewModels
{
    public struct Tab
    {
        public int Ordinal { get; }
        public string Title { get; }

        public Tab(int ordinal, string title)
        {
            Ordinal = ordinal;
            Title = title;
        }
    }
}
