/*
 * Pairs a clock event's id with a time offset held as a TimeSpan.
 */
using System;

public class DeviceTimeChangeModel
{
    public int ClockEventId { get; set; }
    public TimeSpan Delta { get; set; }
}
