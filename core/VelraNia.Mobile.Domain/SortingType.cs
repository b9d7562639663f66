/*
 * Four sort orders numbered 0 to 3, with alias names mapped onto the same values.
 * ListSortingSetting defaults to 0.
 */
namespace VelraNia.Mobile.Domain
{
    public enum SortingType
    {
        NameAscending = 0,
        NameDescending = 1,
        CodeAscending = 2,
        CodeDescending = 3,
        NameAlphabetical = NameAscending,
        NameIsReverseAlphabetical = NameDescending,
        CodeAlphabetical = CodeAscending,
        CodeIsReverseAlphabetical = CodeDescending
    }
}
