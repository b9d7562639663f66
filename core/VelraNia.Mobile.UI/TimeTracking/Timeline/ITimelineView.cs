/*
 * Contract between the timeline screen and its driver: taps, back and map readiness flow out as
 * observables, while map, navigation, loading and selection commands flow in as methods.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
	public partial interface ITimelineView
	{
		void SetLocationOnMap(ClockEventLocation location);

		IObservable<TimelineDataItem> ItemTapped { get; }

		IObservable<object> BackTapped { get; }

		IObservable<object> HIMLTTapped { get; }

		void PopView();

		void PushHIMLTView();

		void ShowLocationMissingView();

		void ShowLoading();

		void HideLoading();

		/// <summary>
		/// Emits whether the map can be used; the driver replays the last value once the timeline
		/// data has loaded.
		/// </summary>
		IObservable<bool> MapReady { get; }

		IObservable<TimelineDataItem> GpsTrakSectionTapped { get; }
		IObservable<GpsTrakItem> GpsTrakItemTapped { get; }

		void SelectFirstItem();
		void DrawPathLine(TimelineDataItem item);
	}
}
