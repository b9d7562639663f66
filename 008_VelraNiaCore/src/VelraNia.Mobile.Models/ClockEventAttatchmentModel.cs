namespace VelraNia.Mobile.Models
{
    public class ClockEventAttatchmentModel
    {
        public int ClockEventId { get; set; }
        public string Name { get; set; }
    }
}
