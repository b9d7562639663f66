/*
 * Holds one location sample taken for a clock event, with coordinates, accuracy, an optional error
 * text and the time zone in effect. HasValidCoordinates hands the check to a Location built from
 * the three numeric values, and AreDifferent compares copies column by column.
 */
using System;

namespace VelraNia.Mobile.Domain
{
  public class ClockEventLocation: IDataAccessCompare<ClockEventLocation>
  {
    [PrimaryKey, AutoIncrement]
    public int LocalId { get; set; }
    public int LocalClockEventId { get; set; }
    public int ClockEventLocationId { get; set; }
    public int ClockEventId { get; set; }
    public int EmployeeId { get; set; }
    public DateTimeOffset TimeStamp { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Accuracy { get; set; }
    public string? Error { get; set; }
    public TimeSpan? TimeZoneOffset { get; set; }
    public string? TimeZoneId { get; set; }

    [Ignore]
    public bool HasValidCoordinates
    {
      get
      {
        return this.CheckIsValidLocation();
      }
    }

    private bool CheckIsValidLocation()
    {
      // A new Location is built on each read, so the result always follows the current property
      // values.
      var location = new Location(this.Latitude, this.Longitude, this.Accuracy);
      return location.HasValidCoordinates;
    }

    public bool AreDifferent(ClockEventLocation data)
    {
      // Compares every column except the LocalId key; doubles are compared exactly, and two null
      // time zone values count as equal.
      return
        this.LocalClockEventId != data.LocalClockEventId ||
        this.ClockEventLocationId != data.ClockEventLocationId ||
        this.ClockEventId != data.ClockEventId ||
        this.EmployeeId != data.EmployeeId ||
        this.TimeStamp != data.TimeStamp ||
        this.Latitude != data.Latitude ||
        this.Longitude != data.Longitude ||
        this.Accuracy != data.Accuracy ||
        this.Error != data.Error ||
        this.TimeZoneOffset != data.TimeZoneOffset ||
        this.TimeZoneId != data.TimeZoneId;
    }
  }
}
