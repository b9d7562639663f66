/*
 * Describes one scheduler picker tab: its ordinal, title, search hint and picker type, all fixed
 * at construction and read-only afterwards.
 */
namespace VelraNia.Mobile.UI.ViewModels
{
    public struct SchedulerTab
    {
        public int Ordinal { get; }
        public string Title { get; }
        public string SearchHint { get; }
        public SchedulerPickerType Type { get; }
        
        public SchedulerTab(int ordinal, string title, string searchHint, SchedulerPickerType type)
        {
            Ordinal = ordinal;
            Title = title;
            SearchHint = searchHint;
            Type = type;
        }
    }
}
