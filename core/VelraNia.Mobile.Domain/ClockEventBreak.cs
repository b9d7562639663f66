/*
 * Stores one break within a clock event, with optional start and end coordinates and position
 * status codes kept as plain columns. From these it derives durations, display times and a
 * BreakModel. An open break has a null End: GetDuration and RunningDuration then measure up to the
 * current UTC time, while Duration reports zero. AreDifferent lets callers tell whether two copies
 * of a row differ.
 */
using System;
using System.Globalization;

using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Domain
{
  public class ClockEventBreak: IDataAccessCompare<ClockEventBreak>
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int ClockEventBreakId { get; set; }
    public int LocalClockEventId { get; set; }
    public int ClockEventId { get; set; }
    public bool IsSynced { get; set; }

    public DateTime Start { get; set; }
    public double? StartLat { get; set; }
    public double? StartLong { get; set; }
    public double? StartAccuracy { get; set; }
    public int StartPositionStatusCode { get; set; }

    /// <summary>
    /// The enum is stored only through its int code, and the cast does not check that the code is a
    /// defined PositionStatus member.
    /// </summary>
    [Ignore]
    public PositionStatus StartPositionStatus
    {
      get { return (PositionStatus)this.StartPositionStatusCode; }
      set { this.StartPositionStatusCode = (int)value; }
    }

    public DateTime? End { get; set; }
    public double? EndLat { get; set; }
    public double? EndLong { get; set; }
    public double? EndAccuracy { get; set; }
    public int EndPositionStatusCode { get; set; }

    [Ignore]
    public PositionStatus EndPositionStatus
    {
      get { return (PositionStatus)this.EndPositionStatusCode; }
      set { this.EndPositionStatusCode = (int)value; }
    }

    [Ignore]
    public string StartFormatted
    {
      // Formats with the 12-hour invariant pattern, so a 14:05 start shows as "2:05 PM";
      // ToLocalTime treats an Unspecified Kind as UTC.
      get { return this.Start.ToLocalTime().ToString("h:mm tt", CultureInfo.InvariantCulture); }
    }

    [Ignore]
    public string EndFormatted
    {
      // An open break shows an empty string instead of a time.
      get { return this.End == null ? string.Empty : this.End.Value.ToLocalTime().ToString("h:mm tt", CultureInfo.InvariantCulture); }
    }

    public ClockEventBreak()
    {

    }

    /// <summary>
    /// Subtracts raw ticks, so Start and End must share the same Kind. With no End it measures to
    /// UtcNow, so a break started 20 minutes ago yields 20 minutes.
    /// </summary>
    public TimeSpan GetDuration()
    {
      var duration = new TimeSpan(DateTime.UtcNow.Ticks - this.Start.Ticks);
      if (this.End.HasValue) {
        duration = new TimeSpan(this.End.Value.Ticks - this.Start.Ticks);
      }
      return duration;
    }

    public BreakModel ToModel()
    {
      // A position is built only when latitude, longitude and accuracy are all present; if any one
      // is missing, the whole position is null.
      var startPosition = this.StartLat == null || this.StartLong == null || this.StartAccuracy == null
          ? null
          : new PositionModel {
            Latitude = this.StartLat.Value,
            Longitude = this.StartLong.Value,
            Accuracy = this.StartAccuracy.Value,
            PositionStatus = this.StartPositionStatus
          };
      var endPosition = this.EndLat == null || this.EndLong == null || this.EndAccuracy == null
          ? null
          : new PositionModel {
            Latitude = this.EndLat.Value,
            Longitude = this.EndLong.Value,
            Accuracy = this.EndAccuracy.Value,
            PositionStatus = this.EndPositionStatus
          };

      return new BreakModel {
        ClockEventBreakId = this.ClockEventBreakId,
        ClockEventId = this.ClockEventId,
        End = this.End,
        Minutes = (int)this.GetDuration().TotalMinutes,
        Start = this.Start,
        StartPosition = startPosition,
        EndPosition = endPosition
      };
    }

    /// <summary>
    /// Compares every stored column except the Id key; the two status enums are compared through
    /// their codes.
    /// </summary>
    public bool AreDifferent(ClockEventBreak data)
    {
      return
        this.LocalClockEventId != data.LocalClockEventId ||
        this.ClockEventBreakId != data.ClockEventBreakId ||
        this.ClockEventId != data.ClockEventId ||
        this.IsSynced != data.IsSynced ||
        this.Start != data.Start ||
        this.StartLat != data.StartLat ||
        this.StartLong != data.StartLong ||
        this.StartAccuracy != data.StartAccuracy ||
        this.StartPositionStatusCode != data.StartPositionStatusCode ||
        this.End != data.End ||
        this.EndLat != data.EndLat ||
        this.EndLong != data.EndLong ||
        this.EndAccuracy != data.EndAccuracy ||
        this.EndPositionStatusCode != data.EndPositionStatusCode;
    }
    
    [Ignore]
    public TimeSpan Duration
    {
      get
      {
        // Unlike GetDuration, this treats an open break as zero.
        if (this.End == null)
          return TimeSpan.Zero;

        return new TimeSpan(this.End.Value.Ticks - this.Start.Ticks);
      }
    }

    [Ignore]
    public TimeSpan RunningDuration
    {
      get
      {
        // Falls back to the current UTC time while the break is still open.
        var now = this.End ?? DateTime.UtcNow;
        return new TimeSpan(now.Ticks - this.Start.Ticks);
      }
    }

    [Ignore]
    public int RunningMinutes
    {
      // Goes through ClockEvent.GetRoundedMinutes, whereas ToModel truncates TotalMinutes
      // directly.
      get { return ClockEvent.GetRoundedMinutes(this.RunningDuration.TotalMinutes); }
    }

    [Ignore]
    public int Minutes
    {
      get { return ClockEvent.GetRoundedMinutes(this.Duration.TotalMinutes); }
    }
  }
}
