/*
 * Event payload that pairs the crossed geofence with its transition kind;
 * CSGeofenceServiceBase.HandleBoundsCrossed builds one for each OnBoundsCrossed invocation.
 */
using System;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Geofencing
{
	public class GeofenceBoundsCrossedEventArgs : EventArgs
	{
		public GeofenceModel Options { get; }

		public CSTransitionType TransitionType { get; }

		public GeofenceBoundsCrossedEventArgs(GeofenceModel optionsUsed, CSTransitionType transitionType)
		{
			Options = optionsUsed;
			TransitionType = transitionType;
		}
	}
}
