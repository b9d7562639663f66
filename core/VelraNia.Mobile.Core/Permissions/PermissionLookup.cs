/*
 * Decides whether the signed-in user's employee permissions are satisfied by the device's location
 * state, and picks which permission dialog to show when they are not. Both interface methods read
 * the current user through the injected delegate, reject anyone who is not authenticated, and
 * support only the Location use case. Each delegates to a private helper that weighs the
 * LocationServicesRequired and GpsTrakEnabled flags against the location service's Permitted and
 * CurrentlyEnabled state.
 */
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Permissions;
using System;


namespace VelraNia.Mobile.Core.Permissions
{
	public class PermissionLookup : IPermissionLookup
	{
		readonly ILocationService _locationService;
		readonly Func<User> _getUser;

		#region Strings
		/// <summary>
		/// Shared dialog texts returned by GetPermissionRequestForLocations; callers receive these
		/// same static instances.
		/// </summary>
		public static readonly PermissionRequest RequiredLocationPermitDialog = new PermissionRequest("Location Permission Required", "Your employer requires location services to remain active while clocked in. Would you like to permit VelraNia to use your location?");
		public static readonly PermissionRequest LocationUsedPermitDialog = new PermissionRequest("Grant Location Service Permission?", "VelraNia is able to use periodic location updates to provide your location to your employer while you are on the clock. Would you like to give permission to VelraNia for using your location?");
		public static readonly PermissionRequest RequiredLocationEnableDialog = new PermissionRequest("Location Service Required", "Your employer requires location services remain active while clocked in. Location services must be enabled to continue.");
		#endregion

		public PermissionLookup(ILocationService locationService, Func<User> getUser)
		{
			_locationService = locationService;
			_getUser = getUser;
		}

		#region IPermissionLookup Members
		PermissionRequest IPermissionLookup.GetPermissionRationalForUseCase(PermissionUse useCase)
		{
			// The delegate is invoked on each call rather than cached. Any user that is not an
			// AuthenticatedUser, including null, raises InvalidOperationException.
			var user = _getUser() as AuthenticatedUser;
			if (user == null)
				throw new InvalidOperationException("User must be authenticated to request permissions.");

			if (useCase == PermissionUse.Location)
				return GetPermissionRequestForLocations(user.Permissions);

			throw new System.NotSupportedException($"Use case check for {useCase} is not supported.");
		}

		bool IPermissionLookup.HasUserPermissionForUseCase(PermissionUse useCase)
		{
			var user = _getUser() as AuthenticatedUser;
			if (user == null)
				throw new InvalidOperationException("User must be authenticated to request permissions.");

			if (useCase == PermissionUse.Location)
				return CheckLocationUseCase(user.Permissions);

			throw new System.NotSupportedException($"Use case check for {useCase} is not supported.");
		}
		#endregion

		bool CheckLocationUseCase(AuthenticatedUser.EmployeePermissions empPerms)
		{
			if (empPerms == null)
				throw new ArgumentNullException(nameof(empPerms));

			// When location is required, the permission must be granted and the service must be
			// enabled. Otherwise, with GpsTrakEnabled true and Permitted false the result is
			// false; with GpsTrakEnabled false it is true whatever the device state.
			if (empPerms.LocationServicesRequired)
				return _locationService.CurrentlyEnabled && _locationService.Permitted;

			return !empPerms.GpsTrakEnabled || _locationService.Permitted;
		}

		PermissionRequest GetPermissionRequestForLocations(AuthenticatedUser.EmployeePermissions empPerms)
		{
			if (empPerms == null)
				throw new ArgumentNullException(nameof(empPerms));

			// Permission is checked before enablement, so a required-location user who has neither
			// sees the permit dialog first. A user with neither flag set falls through even
			// without permission.
			if (!_locationService.Permitted)
			{
				if (empPerms.LocationServicesRequired)
					return RequiredLocationPermitDialog;
				if (empPerms.GpsTrakEnabled)
					return LocationUsedPermitDialog;
			}

			// Only a required-location user whose permission is granted but whose service is
			// disabled gets the enable dialog.
			if (!_locationService.CurrentlyEnabled && empPerms.LocationServicesRequired)
				return RequiredLocationEnableDialog;

			// Nothing enforced (this returns null permit request)
			return null;
		}
	}
}
