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

		public TimeSpan DurationFromNow
		{
			get
			{
				var clockEvent = CurrentState.ClockEvent;
				var duration = DateTime.UtcNow - (clockEvent.Start + BreakDuration);
				return duration;
			}
		}

		public TimeSpan BreakDuration
		{
			get
			{
				var clockEvent = CurrentState.ClockEvent;
				if (!clockEvent.HasBreaks)
					return TimeSpan.Zero;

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

				if (employeeClockState is OnBreakState && !employeeClockState.ClockEvent.Breaks.IsNullOrEmpty())
				{
					var allBreaks = employeeClockState.ClockEvent.Breaks.FirstOrDefault(a => !a.End.HasValue);
					if (allBreaks != null)
					{
						Start = allBreaks.Start;
					}
				}

				if (!employeeClockState.ClockEvent.Attachments.IsNullOrEmpty())
				{
					Attachments = employeeClockState.ClockEvent.Attachments.Select(a => _attachmentModelDomainMapper.MapToModel(a.Attachment));
				}

				if (!employeeClockState.ClockEvent.Locations.IsNullOrEmpty())
				{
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
				var allBreaks = clockEvent.Breaks.OrderByDescending(a => a.Start).FirstOrDefault();

				if (allBreaks != null)
				{
					if (allBreaks.Start.ToLocalTime() > lastTime)
					{
						if (allBreaks.StartPositionStatus == PositionStatus.PositionFound)
						{
							if (allBreaks.StartLat.HasValue)
							{
								if (allBreaks.StartLong.HasValue)
								{
									if (allBreaks.StartAccuracy.HasValue)
									{
										latitude = allBreaks.StartLat.Value;
										longitude = allBreaks.StartLong.Value;
										accuracy = allBreaks.StartAccuracy.Value;
										lastTime = allBreaks.Start.ToLocalTime();
									}
								}
							}
						}
					}
				}

				if (allBreaks != null)
				{
					if (allBreaks.End.HasValue)
					{
						if (allBreaks.End.Value.ToLocalTime() > lastTime)
						{
							if (allBreaks.EndPositionStatus == PositionStatus.PositionFound)
							{
								if (allBreaks.EndLat.HasValue)
								{
									if (allBreaks.EndLong.HasValue)
									{
										if (allBreaks.EndAccuracy.HasValue)
										{
											latitude = allBreaks.EndLat.Value;
											longitude = allBreaks.EndLong.Value;
											accuracy = allBreaks.EndAccuracy.Value;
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
