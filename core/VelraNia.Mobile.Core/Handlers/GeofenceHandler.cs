/*
 * Turns geofence crossings into local notifications about clocking in to or out of the job the
 * fence belongs to. A crossing is dropped when no user is signed in, when the fence identifier has
 * no job geofence, when the identifier does not resolve to a job, or when the user is restricted
 * on that job. Enter, initial enter and dwell lead to an arrival check, and exit leads to a
 * departure check; both depend on the user's current time clock state. Geofence service errors are
 * only reported and logged.
 */
using System;
using System.Linq;
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using Serilog;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Core.Handlers
{
	public class GeofenceHandler : ApplicationHandler
	{
		private readonly ILogger _logger;
		private readonly IReportingService _reportingService;
		private readonly IEmployeeService _employeeService;
		private readonly IJobService _jobService;
		private readonly ITimeClock _timeClock;
		private readonly INotificationService _notificationService;
		private readonly ILocalizedStrings _localizedStrings;

		public GeofenceHandler(ILogger logger, IReportingService reporting, IEmployeeService employeeService, IJobService jobService,
			ITimeClock timeClock,
			INotificationService notificationService,
			ILocalizedStrings localizedStrings
			)
		{
			_logger = logger;
			_reportingService = reporting;
			_employeeService = employeeService;
			_jobService = jobService;
			_timeClock = timeClock;
			_notificationService = notificationService;
			_localizedStrings = localizedStrings;
		}

		/// <inheritdoc />
		public override void OnInitialize(IComponentContext context)
		{
			var gpsHandler = context.Resolve<ICSGeofenceService>();
			gpsHandler.OnBoundsCrossed += HandleGeofenceTransition;
			gpsHandler.OnErrorOccurred += HandleGeofenceError;

		}

		public void HandleGeofenceTransition(object sender, GeofenceBoundsCrossedEventArgs args)
		{
			_logger.Information($"GeofenceHandler.HandleGeofenceTransition - Id: {args.Options.Identifier}, Lat: {args.Options.Latitude}, Long: {args.Options.Longitude}, Transition: {args.TransitionType}");

			if(_employeeService.User == null) return;

			EmployeeState userState = _timeClock[_employeeService.User];

			// The fence is looked up by the full identifier, while the job comes from the id that
			// GetJob parses out of that identifier.
			var geofence = _jobService.GetJobGeofence(args.Options.Identifier);
			if(geofence == null) return;

			var job = GetJob(args.Options.Identifier);

			if (job == null || job.RestrictedEmployeeIds.Contains(_employeeService.User.EmployeeId))
			{
				// restricted employee dont get geofence notifications.
				return;
			}

			// Transition types other than the four listed are ignored.
			switch (args.TransitionType)
			{
				case CSTransitionType.Enter:
				case CSTransitionType.InitialEnter:
				case CSTransitionType.Dwell:
					this.SendArrivedNotification(userState, geofence, job);
					break;
				case CSTransitionType.Exit:
					this.SendExitedNotification(userState, geofence, job);
					break;
			}
		}

		public void HandleGeofenceError(object sender, GeofenceErrorEventArgs args)
		{
			var exception = args.Exception;
			_reportingService.HandledException(exception);
			this._logger.Error(exception, "Geofence Error");
		}

		private void SendArrivedNotification(EmployeeState userState, Geofence geofence, Job job)
		{
			// Arrival notifications depend on the fence's enter flags. Being clocked out, on
			// break, or clocked in to a different job all get the same clock-in prompt. Being
			// clocked in to this job, or being in any other state, sends nothing.
			if (geofence.EnterActionFlags.HasFlag(CSRegionActionFlags.HasNotification))
			{
				string content;

				switch (userState)
				{
					case ClockedOutState _:
						content = string.Format(_localizedStrings.GetStringFromResource("ClockInForJob"), job.NameTrim);
						_notificationService.SendGPSFenceNotification(_localizedStrings.GetStringFromResource("OnSite"), content, job.JobId);
						break;
					case ClockedInState clockedInState:
						if (clockedInState.ClockEvent.JobId == job.JobId)
						{
							// already clocked in to the job.
							return;
						}

						content = string.Format(_localizedStrings.GetStringFromResource("ClockInForJob"), job.NameTrim);
						_notificationService.SendGPSFenceNotification(_localizedStrings.GetStringFromResource("OnSite"), content, job.JobId);
						break;
					case OnBreakState _:
						content = string.Format(_localizedStrings.GetStringFromResource("ClockInForJob"), job.NameTrim);
						_notificationService.SendGPSFenceNotification(_localizedStrings.GetStringFromResource("OnSite"), content, job.JobId);
						break;
				}
			}
		}

		private void SendExitedNotification(EmployeeState userState, Geofence geofence, Job job)
		{
			// A departure notification is sent only when the user is clocked in to this very job,
			// and no fence flag is checked here.
			if (userState is ClockedInState clockedInState && clockedInState.ClockEvent.JobId == job?.JobId)
			{
				string content = string.Format(_localizedStrings.GetStringFromResource("ClockOutFromJob"), job.NameTrim);
				_notificationService.SendGpsLeftJobNotification(_localizedStrings.GetStringFromResource("LeftJob"), content);
			}
		}

		/// <summary>
		/// Example: the identifier "gps_42" splits into two parts and yields job 42 if the job
		/// service has that job. "gps_4_2" has three parts and "gps_x" fails to parse, so both give
		/// null.
		/// </summary>
		private Job GetJob(string geofencId)
		{
			// Geofence should be named "x_y" where x is a prefix of gps and y is the job id.
			var splitName = geofencId.Split('_');
			if (splitName.Length != 2)
			{
				// something is wrong with the naming?
				return null;
			}

			if (int.TryParse(splitName[1], out var jobId))
			{
				var job = _jobService.GetJob(jobId);
				if (job == null)
				{
					// job doesnt exist on device for some reason.
					return null;
				}

				return job;
			}

			return null;
		}
	}
}
