/*
 * Records a time shift applied to a local clock event, with the acting employee, the shift as a
 * TimeSpan and the time zone id. AreDifferent compares every column except the Id key.
 */
using System;

namespace VelraNia.Mobile.Domain
{
  public class ClockEventTimeChange: IDataAccessCompare<ClockEventTimeChange>
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int LocalClockEventId { get; set; }
    public int ActingEmployeeId { get; set; }
    public TimeSpan Delta { get; set; }
    public string TimeZoneId { get; set; }

    public bool AreDifferent(ClockEventTimeChange data)
    {
      return
        this.LocalClockEventId != data.LocalClockEventId ||
        this.ActingEmployeeId != data.ActingEmployeeId ||
        this.Delta != data.Delta ||
        this.TimeZoneId != data.TimeZoneId;
    }
  }
}
