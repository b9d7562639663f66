/*
 * Builds a read-only snapshot of one employee's current clock state for display: identity, a job
 * and task label, start time, last known position, notes, attachments and a time-ordered GPS
 * trail. The constructor injects services first, then copies values from the state and its clock
 * event. When there is no clock event, the fields that come from it stay at their defaults.
 * GetLastLocation picks the newest position among the event's start, its end, its location samples
 * and its latest break. The duration properties are recomputed against the current UTC time on
 * every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile
{
	public class WhosWorkingNowEmployeeModel
	{
		public int EmployeeId { get; }
		public string EmployeeName { get; }
		public string JobAndTask { get; }
		public DateTime Start { get; }
		public double Latitude { get; }
		public double Longitude { get; }
		public double Accuracy { get; }
		public string Notes { get; }
		public IEnumerable<AttachmentModel> Attachments { get; }
		public ClockEventEmployeeState CurrentState { get; }
		public IEnumerable<GpsTrakLocationModel> Locations { get; set; }
		public string Color { get; }

		/// <summary>
		/// Time since start minus breaks, and it needs CurrentState.ClockEvent to be set; e.g. a
		/// 9:00 start, a closed 10:00–10:15 break and an open break since 11:50 give, at 12:00,
		/// 12:00 − 9:25 = 2:35.
		/// </summary>
		public TimeSpan DurationFromNow
		{
			get
			{
				var clockEvent = CurrentState.ClockEvent;
				return DateTime.UtcNow - (clockEvent.Start + BreakDuration);
			}
		}

		public TimeSpan BreakDuration
		{
			get
			{
				var clockEvent = CurrentState.ClockEvent;
				if (!clockEvent.HasBreaks)
					return TimeSpan.Zero;

				// An open break counts up to now; Aggregate has no seed, so it is only reached
				// after the HasBreaks check.
				return clockEvent.Breaks.Select(a => (a.End ?? DateTime.UtcNow) - a.Start)
					.Aggregate((a, b) => a + b);
			}
		}

		[Inject] private IDomainMapper<Attachment, AttachmentModel> _attachmentModelDomainMapper { get; set; }

		public WhosWorkingNowEmployeeModel(ClockEventEmployeeState employeeClockState, CSDateTimeFormat format)
		{
			ServiceInjector.InjectProperties(this);

			EmployeeId = employeeClockState.Employee.EmployeeId;
			EmployeeName = employeeClockState.Employee.FullName;
			// Empty defaults keep Attachments and Locations non-null when there is no clock event
			// or no data.
			Attachments = Enumerable.Empty<AttachmentModel>();
			CurrentState = employeeClockState;
			Locations = Enumerable.Empty<GpsTrakLocationModel>();
			Color = employeeClockState.Employee.Color;

			if (employeeClockState?.ClockEvent != null)
			{
				JobAndTask = $"{employeeClockState.ClockEvent?.JobNameAndNumber ?? LocalizedStrings.DashDashDashDashDash} / {employeeClockState.ClockEvent?.TaskNameRealTime ?? LocalizedStrings.DashDashDashDashDash}";
				Start = employeeClockState.ClockEvent.Start;

				var location = GetLastLocation(employeeClockState.ClockEvent);
				Latitude = location.Item1;
				Longitude = location.Item2;
				Accuracy = location.Item3;

				Notes = employeeClockState.ClockEvent.Notes;

				// While on break, Start becomes the start of the open break instead of the clock
				// event's start.
				if (employeeClockState is OnBreakState && !employeeClockState.ClockEvent.Breaks.IsNullOrEmpty())
				{
					var openBreak = employeeClockState.ClockEvent.Breaks.FirstOrDefault(a => !a.End.HasValue);
					if (openBreak != null)
					{
						Start = openBreak.Start;
					}
				}

				if (!employeeClockState.ClockEvent.Attachments.IsNullOrEmpty())
				{
					// Select is deferred, so the injected mapper runs each time Attachments is
					// enumerated.
					Attachments = employeeClockState.ClockEvent.Attachments.Select(a => _attachmentModelDomainMapper.MapToModel(a.Attachment));
				}

				if (!employeeClockState.ClockEvent.Locations.IsNullOrEmpty())
				{
					// Orders samples oldest first and rounds accuracy half away from zero, so 12.5
					// becomes 13. It rebuilds each timestamp as a UTC DateTime from its UTC ticks
					// and colors each marker with the employee color.
					Locations = employeeClockState.ClockEvent.Locations.OrderBy(a => a.TimeStamp).Select(a =>
						new GpsTrakLocationModel(format)
						{
							Accuracy = Math.Round(a.Accuracy, 0, MidpointRounding.AwayFromZero),
							Latitude = a.Latitude,
							Longitude = a.Longitude,
							UtcTimeStamp = new DateTime(a.TimeStamp.UtcTicks, DateTimeKind.Utc),
							MarkerColor = Color
						});
				}
			}
		}

		/// <summary>
		/// Each candidate replaces the result only if it is strictly later than the newest time
		/// kept so far, so ties keep the source checked earlier; with no found position all three
		/// values stay zero.
		/// </summary>
		public (double, double, double) GetLastLocation(ClockEvent clockEvent)
		{
			double latitude = 0;
			double longitude = 0;
			double accuracy = 0;
			var lastTime = DateTimeOffset.MinValue;

			if (clockEvent.StartPositionStatus == PositionStatus.PositionFound)
			{
				if (clockEvent.Start.ToLocalTime() > lastTime)
				{
					latitude = clockEvent.StartLatitude;
					longitude = clockEvent.StartLongitude;
					accuracy = clockEvent.StartPositionAccuracy;
					lastTime = clockEvent.Start.ToLocalTime();
				}
			}

			if (clockEvent.EndPositionStatus == PositionStatus.PositionFound)
			{
				if (clockEvent.End.HasValue)
				{
					if (clockEvent.End.Value.ToLocalTime() > lastTime)
					{
						latitude = clockEvent.EndLatitude;
						longitude = clockEvent.EndLongitude;
						accuracy = clockEvent.EndPositionAccuracy;
						lastTime = clockEvent.End.Value.ToLocalTime();
					}
				}
			}

			if (!clockEvent.Locations.IsNullOrEmpty())
			{
				// Only the newest location sample takes part.
				var locationEvent = clockEvent.Locations.OrderByDescending(a => a.TimeStamp).FirstOrDefault();

				if (locationEvent != null)
				{
					if (locationEvent.TimeStamp.ToLocalTime() > lastTime)
					{
						latitude = locationEvent.Latitude;
						longitude = locationEvent.Longitude;
						accuracy = locationEvent.Accuracy;
						lastTime = locationEvent.TimeStamp.ToLocalTime();
					}
				}
			}

			if (!clockEvent.Breaks.IsNullOrEmpty())
			{
				// Only the most recently started break is checked, and its start and its end each
				// need a found status and all three coordinates.
				var lastBreak = clockEvent.Breaks.OrderByDescending(a => a.Start).FirstOrDefault();

				if (lastBreak != null)
				{
					if (lastBreak.Start.ToLocalTime() > lastTime)
					{
						if (lastBreak.StartPositionStatus == PositionStatus.PositionFound)
						{
							if (lastBreak.StartLat.HasValue)
							{
								if (lastBreak.StartLong.HasValue)
								{
									if (lastBreak.StartAccuracy.HasValue)
									{
										latitude = lastBreak.StartLat.Value;
										longitude = lastBreak.StartLong.Value;
										accuracy = lastBreak.StartAccuracy.Value;
										lastTime = lastBreak.Start.ToLocalTime();
									}
								}
							}
						}
					}
				}

				// Break end is checked last, so it needs no lastTime update; e.g. a sample at
				// 10:30 beats a break start at 10:00, but that break's end at 10:45 then wins.
				if (lastBreak != null)
				{
					if (lastBreak.End.HasValue)
					{
						if (lastBreak.End.Value.ToLocalTime() > lastTime)
						{
							if (lastBreak.EndPositionStatus == PositionStatus.PositionFound)
							{
								if (lastBreak.EndLat.HasValue)
								{
									if (lastBreak.EndLong.HasValue)
									{
										if (lastBreak.EndAccuracy.HasValue)
										{
											latitude = lastBreak.EndLat.Value;
											longitude = lastBreak.EndLong.Value;
											accuracy = lastBreak.EndAccuracy.Value;
										}
									}
								}
							}
						}
					}
				}
			}

			return (latitude, longitude, accuracy);
		}
	}
}
