/*
 * Stores a clock event summary keyed by a Guid and derives worked time by taking break time out of
 * the span from Start to End.
 */
using System;

namespace VelraNia.Mobile.Domain
{
  public class ClockEventRecord
  {
    [PrimaryKey]
    public Guid Id { get; set; }
    public int LocalClockEventId { get; set; }
    public int EmployeeId { get; set; }
    public DateTime Start { get; set; }
    public DateTime? End { get; set; }
    public TimeSpan BreaksDuration { get; set; }

    [Ignore]
    public TimeSpan Duration
    {
      // For example, 08:00 to 17:00 with 30 minutes of breaks gives 8:30; an open record gives
      // zero.
      get { return this.End == null ? TimeSpan.Zero : this.End.Value - (this.Start + this.BreaksDuration); }
    }
  }
}
