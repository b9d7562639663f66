/*
 * Wraps the entries of a sectioned list: HeaderItem carries a title string and CellItem<T> carries
 * one item, and both share the empty CellBase type.
 */
namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    internal class CellBase
    {
    }

    internal class HeaderItem : CellBase
    {
        public string Title { get; }

        public HeaderItem(string title)
        {
            Title = title;
        }
    }

    internal class CellItem<T> : CellBase
    {
        public T Item { get; }

        public CellItem(T item)
        {
            Item = item;
        }
    }
}
