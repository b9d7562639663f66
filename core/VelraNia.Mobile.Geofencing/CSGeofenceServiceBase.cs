/*
 * Abstract base for geofence services that keeps the injected store and leaves lifecycle and fence
 * operations to subclasses. It supplies shared helpers for raising error and crossing events,
 * returning a failed status, picking the nearest fences by Haversine distance, and merging fence
 * lists with GeofenceComparer, which matches on identifier or on identical latitude, longitude and
 * radius.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Models;
using System.Threading.Tasks;
using System.Linq;

namespace VelraNia.Mobile.Geofencing
{
	public abstract class CSGeofenceServiceBase : ICSGeofenceService
	{
		protected IGeofenceStore DataStore { get; }

		/// <summary>
		/// Alias of DataStore; both return the instance given to the constructor.
		/// </summary>
		protected IGeofenceStore GeofenceStore => DataStore;

		public bool IsInitialized { get; protected set; }

		public event GeofenceBoundsCrossedEventHandler OnBoundsCrossed;

		public event GeofenceErrorEventHandler OnErrorOccurred;

		public CSGeofenceServiceBase(IGeofenceStore dataStore)
		{
			DataStore = dataStore;
		}

		public abstract Task<bool> StartServices();

		public abstract Task<bool> ShutdownServices();

		public abstract Task<CSGeofenceActionStatus> AddGeofenceAsync(GeofenceModel options);

		public abstract Task<CSGeofenceActionStatus> AddGeofencesAsync(IEnumerable<GeofenceModel> options);

		public abstract Task<IEnumerable<GeofenceModel>> GetCurrentGeofences();

		public abstract Task<CSGeofenceActionStatus> RefreshAsync();

		public abstract Task<CSGeofenceActionStatus> RemoveAllGeofencesAsync();

		public abstract Task<CSGeofenceActionStatus> RemoveGeofencesAsync(params string[] key);

		/// <summary>
		/// Returns the input untouched, in its own order, when it holds fewer than takeAmount
		/// fences; otherwise sorts by distance from the current point and keeps the first
		/// takeAmount. Example: takeAmount 2 with fences 5, 1 and 3 km away yields the 1 km fence,
		/// then the 3 km fence.
		/// </summary>
		protected virtual IEnumerable<GeofenceModel> GetClosestGeofences(int takeAmount, double currentLat, double currentLong, IEnumerable<GeofenceModel> currentFences)
		{
			if (currentFences.Count() < takeAmount)
			{
				return currentFences;
			}

			return currentFences
				.Select(x => new { Distance = Haversine.CalculateDistanceKm(currentLat, currentLong, x.Latitude, x.Longitude), Option = x })
				.OrderBy(x => x.Distance).Select(x => x.Option).Take(takeAmount);
		}

		/// <summary>
		/// Handles the error.
		/// </summary>
		/// <param name="msg">Message</param>
		protected virtual void HandleError(string msg)
		{
			var args = new GeofenceErrorEventArgs(msg);
			// The null-conditional invoke makes this a no-op when nothing subscribes.
			OnErrorOccurred?.Invoke(this, args);
		}

		/// <summary>
		/// Handles the error.
		/// </summary>
		/// <param name="e">Exceptions</param>
		protected virtual void HandleError(Exception e)
		{
			var args = new GeofenceErrorEventArgs(e);
			OnErrorOccurred?.Invoke(this, args);
		}

		/// <summary>
		/// Handles the error and returns the action status
		/// </summary>
		/// <returns>The error.</returns>
		/// <param name="e">E.</param>
		/// <param name="type">Type.</param>
		protected virtual CSGeofenceActionStatus Error(Exception e, ActionType type)
		{
			// The status carries the innermost exception's message, while the event wraps the
			// original exception; the event fires before the status is returned.
			var msg = e.GetBaseException().Message;
			OnErrorOccurred?.Invoke(this, new GeofenceErrorEventArgs(e));
			return new CSGeofenceActionStatus(true, msg, type);
		}

		/// <summary>
		/// Handles the error.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void Error(Exception e)
		{
			OnErrorOccurred?.Invoke(this, new GeofenceErrorEventArgs(e));
		}

		/// <summary>
		/// Handles the error.
		/// </summary>
		/// <param name="message"></param>
		protected virtual void Error(string message)
		{
			var args = new GeofenceErrorEventArgs(message);
			OnErrorOccurred?.Invoke(this, args);
		}

		/// <summary>
		/// Handles the bounds crossed.
		/// </summary>
		/// <param name="geofence">Options.</param>
		/// <param name="type"></param>
		protected virtual void HandleBoundsCrossed(GeofenceModel geofence, CSTransitionType type)
		{
			OnBoundsCrossed?.Invoke(this, new GeofenceBoundsCrossedEventArgs(geofence, type));
		}

		/// <summary>
		/// Incoming fences win on conflict: matched pairs become new models built from the incoming
		/// fence, unmatched incoming fences are added, and existing fences that no incoming fence
		/// matches are kept. The result is lazy. Example: incoming {A at (1,1)} and existing {A at
		/// (2,2), B} give {A at (1,1), B}.
		/// </summary>
		protected IEnumerable<GeofenceModel> MergeFences(IEnumerable<GeofenceModel> incoming, IEnumerable<GeofenceModel> existing)
		{
			if (existing == null || !existing.Any())
			{
				return incoming;
			}

			if (incoming == null || !incoming.Any())
			{
				return existing;
			}

			// GetHashCode is constant, so every set operation below compares items through Equals.
			var equality = new GeofenceComparer();

			var newFences = incoming.Except(existing, equality);
			var notPassed = existing.Except(incoming, equality);

			return incoming.Join(
				existing,
				i => i,
				e => e,
				(i, e) => new GeofenceModel { Identifier = i.Identifier, EnterActions = i.EnterActions, ExitActions = i.ExitActions, Latitude = i.Latitude, Longitude = i.Longitude, Radius = i.Radius },
				equality)
				.Union(newFences, equality)
				.Union(notPassed, equality)
				.Distinct(equality); //Exists/New match (longitude, latitude, radius)
		}
	}
}
