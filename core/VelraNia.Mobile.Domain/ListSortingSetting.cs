/*
 * Holds a sorting choice and a recent-item count, with KeyName as its storage key. CreateDefault
 * gives name ascending with 3 recent items.
 */
namespace VelraNia.Mobile.Domain
{
    public class ListSortingSetting
    {
        public const string KeyName = "ListSortingSetting";

        public SortingType SortingType { get; set; }

        public int RecentItems { get; set; }

        public static ListSortingSetting CreateDefault()
        {
            return new ListSortingSetting()
            {
                SortingType = SortingType.NameAscending, RecentItems = 3
            };
        }
    }
}
