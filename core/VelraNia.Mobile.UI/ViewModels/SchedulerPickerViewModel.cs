/*
 * One row in a scheduler picker list: an id, picker type, color string, title and subtitle, each
 * assigned once in the constructor.
 */
namespace VelraNia.Mobile.UI.ViewModels
{
    public class SchedulerPickerItem
    {
        public int Id { get; }
        public SchedulerPickerType Type { get; }
        public string Color { get; }
        public string Title { get; }
        public string SubTitle { get; }

        public SchedulerPickerItem(int id, SchedulerPickerType type, string color, string title, string subTitle)
        {
            Id = id;
            Type = type;
            Color = color;
            Title = title;
            SubTitle = subTitle;
        }
    }
}
