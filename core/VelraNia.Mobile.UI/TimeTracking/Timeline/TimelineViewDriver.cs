/*
 * Drives the timeline screen by wiring the view's tap and map-ready streams to handlers when it
 * appears, then loading the user's clock events on a background task. GetTimelineData groups each
 * clock-in with the chain of task switches that follow it, and GetChildDataItems turns each event
 * into clock-in, break, GPS track and clock-out rows. The loaded _data and the _mapReady flag are
 * shared between the load and OnMapReady, so the first row is centred whichever of the two
 * finishes last. Subscriptions are released when the view disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.ClockEvents;
using VelraNia.Mobile.TimeTracking;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
	public class TimelineViewDriver : ViewDriver<ITimelineView>
	{
		readonly IClockEventService _clockEventService;
		readonly Func<User> _getUser;
		readonly ITimeClock _timeClock;

		/// <summary>
		/// Each subscription handle is disposed before it is replaced on appear, and disposed and
		/// nulled on disappear, so handlers never stack up across visits.
		/// </summary>
		IDisposable _itemTapObs;
		IDisposable _gpsTrakItemTapObs;
		IDisposable _gpsTrakSectionTapObs;
		IDisposable _backTapObs;
		IDisposable _HIMLTTapped;
		IDisposable _mapReadyObs;
		IDisposable _timeClockSub;
		/// <summary>
		/// Per-job entries from the last load; null until the first load completes.
		/// </summary>
		IReadOnlyCollection<TimelineJobItem> _data;
		/// <summary>
		/// Last value seen on MapReady, kept so it can be replayed after the data arrives.
		/// </summary>
		bool _mapReady;

		public TimelineViewDriver(
			ITimelineView view, 
			IClockEventService clockEventService, 
			Func<User> getUser,
			ITimeClock timeClock)
		{
			_clockEventService = clockEventService;
			_getUser = getUser;
			_timeClock = timeClock;

			SetView(view);
		}

		protected override async Task OnViewAppearedAsync(ITimelineView view)
		{
			View.ShowLoading();

			_mapReadyObs?.Dispose();
			_mapReadyObs = view.MapReady.Subscribe(OnMapReady);

			_itemTapObs?.Dispose();
			_itemTapObs = view.ItemTapped.Subscribe(OnItemTapped);

			_backTapObs?.Dispose();
			_backTapObs = view.BackTapped.Subscribe(OnBackTapped);

			_HIMLTTapped?.Dispose();
			_HIMLTTapped = view.HIMLTTapped.Subscribe(OnHIMLTViewTapped);

			_gpsTrakSectionTapObs?.Dispose();
			_gpsTrakSectionTapObs = view.GpsTrakSectionTapped.Subscribe(OnGpsTrakSectionTapped);

			_gpsTrakItemTapObs?.Dispose();
			_gpsTrakItemTapObs = view.GpsTrakItemTapped.Subscribe(OnGpsTrakItemTapped);

			// The data must be in _data before OnMapReady is replayed, since the replay reads its
			// first row.
			_data = await Task.Run(async () => 
			{
				return await GetTimelineData();
			});
			View?.LoadData(_data);
			if (_mapReady)
			{
				OnMapReady(true);
			}

			_timeClockSub?.Dispose();
			_timeClockSub = _timeClock.ContextEvent.Subscribe(evt => 
			{
			});
			View?.HideLoading();
		}

		protected override void OnViewDisappeared(ITimelineView view)
		{
			_itemTapObs?.Dispose();
			_itemTapObs = null;

			_gpsTrakItemTapObs?.Dispose();
			_gpsTrakItemTapObs = null;
			
			_backTapObs?.Dispose();
			_backTapObs = null;
			
			_HIMLTTapped?.Dispose();
			_HIMLTTapped = null;
			
			_mapReadyObs?.Dispose();
			_mapReadyObs = null;

			_gpsTrakSectionTapObs?.Dispose();
			_gpsTrakSectionTapObs = null;

			_timeClockSub?.Dispose();
			_timeClockSub = null;
		}

		void OnHIMLTViewTapped(object obj)
		{
			View?.PushHIMLTView();
		}

		void OnBackTapped(object obj)
		{
			View?.PopView();
		}

		Task<IReadOnlyCollection<TimelineJobItem>> GetTimelineData()
		{
			return Task.Run<IReadOnlyCollection<TimelineJobItem>>(async () => 
			{
				// Events are sorted by start so the grouping below sees clock-ins in chronological
				// order.
				var clockEvents = (await _clockEventService.GetClockEventsForTimeline(_getUser().EmployeeId))
					.EmptyIfNull()
					.OrderBy(a => a.Start)
					.ToList();

				if (clockEvents.IsNullOrEmpty())
				{
					return new TimelineJobItem[0];
				}

				var grouped = new Dictionary<int, List<ClockEvent>>();
				// Task switches are keyed by the id of the event they follow, so a chain can be
				// walked: clock-in A, switch B (previous A), switch C (previous B) gives A → [B] →
				// [C].
				var taskSwitchMap = clockEvents.Where(a => a.IsTaskSwitch)
					.OrderByDescending(a => a.Start)
					.ToSafeDictionaryOfLists(a => a.LocalPreviousClockEventId);

				// Each event that is not a task switch starts its own group, keyed by its local
				// id.
				foreach (var item in clockEvents.Where(a => !a.IsTaskSwitch).ToList())
				{
					grouped.Add(item.LocalId, new List<ClockEvent>
					{
						item
					});

					var curId = item.LocalId;
					// Walks the chain until an id has no follower; when several switches follow
					// one id, the walk continues from the last one in its list.
					while (taskSwitchMap.TryGetValue(curId, out var taskSwitches))
					{
						foreach (var taskSwitch in taskSwitches)
						{
							grouped[item.LocalId].Add(taskSwitch);
							curId = taskSwitch.LocalId;
						}
					}
				}

				// A stack, so the job pushed last comes first when enumerated.
				var retVal = new Stack<TimelineJobItem>(grouped.Count);
				foreach (var pair in grouped)
				{
					var ceSwitches = pair.Value;
					// Only ended events count, each minus its breaks: an 8h event with 30m of
					// breaks plus a still-running switch gives 7h30m.
					var dur = TimeSpan.FromTicks(ceSwitches.Sum(a => 
						a.End.HasValue ? a.Duration.Ticks - a.BreaksDuration.Ticks : 0));
					retVal.Push(new TimelineJobItem(
						GetChildDataItems(ceSwitches), 
						ceSwitches[0].JobId, 
						ceSwitches[0].JobNameRealTime, 
						dur));
				}

				return retVal;
			});
		}

		IReadOnlyCollection<TimelineDataItem> GetChildDataItems(IEnumerable<ClockEvent> clockEvents)
		{
			// Rows are pushed in time order for each event and come out in reverse when the stack
			// is enumerated.
			var retVal = new Stack<TimelineDataItem>();
			// Id for a GPS group recorded before an event's first break; later groups get a fresh
			// id. Each GpsTrakItem carries its group's id, so a point can be tied to its section.
			var sectionId = Guid.NewGuid();
			foreach (var ce in clockEvents)
			{
				var loc = new ClockEventLocation
				{
					Latitude = ce.StartLatitude,
					Longitude = ce.StartLongitude,
					Accuracy = ce.StartPositionAccuracy
				};

				// An event with a previous event is a new task, otherwise a clock-in; it is a job
				// switch only when it has a previous event but is not a task switch.
				retVal.Push(new TimelineDataItem(ce.LocalId, loc, ce.Start.ToLocalTime(), 
					ce.LocalPreviousClockEventId.HasValue ? 
						TimelineDataItemType.NewTask : 
						TimelineDataItemType.ClockIn)
				{
					TaskName = ce.TaskNameRealTime,
					IsTaskSwitch = ce.IsTaskSwitch,
					IsJobSwitch = ce.LocalPreviousClockEventId.HasValue && 
						!ce.IsTaskSwitch
				});

				// Points with an unset timestamp are dropped and the rest are ordered newest
				// first.
				var preGpsLocs = ce.Locations
					.Where(a => a.TimeStamp.DateTime != DateTime.MinValue)
					.EmptyIfNull()
					.OrderByDescending(a => a.TimeStamp.DateTime)
					.ToList();

				if (ce.HasBreaks)
				{
					// Built from breaks ordered latest first, so Pop returns the earliest break
					// first.
					var breakQueue = new Stack<ClockEventBreak>(ce.Breaks
						.OrderByDescending(a => a.Start));

					// Lower bound of the GPS window shown before the break being processed.
					var curStart = ce.Start;

					do
					{
						var b = breakQueue.Pop();
						// Missing break coordinates become 0.0.
						var st = new ClockEventLocation
						{
							Latitude = b.StartLat ?? 0.0,
							Longitude = b.StartLong ?? 0.0,
							Accuracy = b.StartAccuracy ?? 0.0
						};

						// Points strictly between curStart and the break's start form the track
						// shown before this break.
						var gpsLocs = preGpsLocs
							.Where(t => t.TimeStamp.DateTime > curStart && t.TimeStamp.DateTime < b.Start)
							.ToList();

						if (!gpsLocs.IsNullOrEmpty())
						{
							retVal.Push(new TimelineDataItem(sectionId,
							gpsLocs.Select(a => new GpsTrakItem(a, sectionId)).ToList(),
							TimelineDataItemType.GpsTrakGroup));
						}

						retVal.Push(new TimelineDataItem(b.ClockEventBreakId, st, 
							b.Start.ToLocalTime(), 
							TimelineDataItemType.StartBreak));

						if (b.End != null)
						{
							var e = new ClockEventLocation
							{
								Latitude = b.EndLat ?? 0.0,
								Longitude = b.EndLong ?? 0.0,
								Accuracy = b.EndAccuracy ?? 0.0
							};

							retVal.Push(new TimelineDataItem(b.ClockEventBreakId, e, 
								b.End.Value.ToLocalTime(), 
								TimelineDataItemType.EndBreak));

							// Points after this break's end are capped by the next break's start
							// or, after the last break, by the event's end.
							gpsLocs = preGpsLocs
							.Where(t => t.TimeStamp.DateTime > b.End)
							.ToList();

							if (!gpsLocs.IsNullOrEmpty())
							{
								if (breakQueue.Count > 0)
								{
									var nextBreak = breakQueue.Peek();
									gpsLocs = gpsLocs.Where(t => t.TimeStamp.DateTime < nextBreak.Start)
										.ToList();

									if (nextBreak.End != null)
									{
										curStart = nextBreak.End.Value;
									}
								}
								else if (ce.End != null)
								{
									gpsLocs = gpsLocs.Where(t => t.TimeStamp.DateTime < ce.End)
										.ToList();
								}

								if (!gpsLocs.IsNullOrEmpty())
								{
									sectionId = Guid.NewGuid();
									retVal.Push(new TimelineDataItem(sectionId,
										gpsLocs.Select(a => new GpsTrakItem(a, sectionId)).ToList(),
										TimelineDataItemType.GpsTrakGroup));
								}
							}
							else
							{
								curStart = b.End == null ? b.Start : b.End.Value;
							}
						}
					} while (breakQueue.Count > 0);
				}
				else
				{
					// Without breaks, one group holds every point after the start and, for an
					// ended event, before its end.
					var gpsLocs = preGpsLocs
							.Where(t => t.TimeStamp.DateTime > ce.Start)
							.ToList();

					if (ce.End != null)
					{
						gpsLocs = gpsLocs.Where(t => t.TimeStamp.DateTime < ce.End)
							.ToList();
					}


					if (!gpsLocs.IsNullOrEmpty())
					{
						sectionId = Guid.NewGuid();
						retVal.Push(new TimelineDataItem(sectionId,
							gpsLocs.Select(a => new GpsTrakItem(a, sectionId)).ToList(),
							TimelineDataItemType.GpsTrakGroup));
					}
				}

				// A clock-out row appears only for ended events flagged to show it.
				bool showClockout = ce.End != null && ce.ShowClockoutOnTimeline;
				if (showClockout)
				{
					var endLoc = new ClockEventLocation
					{
						Latitude = ce.EndLatitude,
						Longitude = ce.EndLongitude,
						Accuracy = ce.EndPositionAccuracy
					};

					retVal.Push(new TimelineDataItem(ce.LocalId, endLoc,
						ce.End.Value.ToLocalTime(), TimelineDataItemType.ClockOut));
				}
			}

			return retVal;
		}

		void OnGpsTrakSectionTapped(TimelineDataItem item)
		{
			// An empty section has no path to draw.
			if (item.Count == 0)
			{
				return;
			}

			View.DrawPathLine(item);
		}

		void OnGpsTrakItemTapped(GpsTrakItem item)
		{
			HandleLocationTap(item.Location);
		}

		void OnItemTapped(TimelineDataItem item)
		{
			HandleLocationTap(item.Location);
		}

		void HandleLocationTap(ClockEventLocation location)
		{
			// A null location, or one without valid coordinates, shows the missing-location view
			// instead of moving the map.
			if ((location?.HasValidCoordinates ?? false))
			{
				View?.SetLocationOnMap(location);
			}
			else
			{
				View?.ShowLocationMissingView();
			}
		}

		void OnMapReady(bool mapReady)
		{
			// Centres on the first row of the first job as enumerated: a GPS group uses its first
			// point, and any other row uses its own location if valid.
			if (mapReady && !_data.IsNullOrEmpty())
			{
				var firstItem = _data.ElementAt(0).Items.ElementAt(0);
				if (firstItem.ItemType == TimelineDataItemType.GpsTrakGroup)
				{
					View?.SetLocationOnMap(firstItem.GpsTrakItems[0].Location);
				}
				else if (firstItem.Location.HasValidCoordinates)
				{
					View?.SetLocationOnMap(firstItem.Location);
				}
				else
				{
					View?.ShowLocationMissingView();
				}

				View?.SelectFirstItem();
			}

			// Stored even when there is no data yet, so OnViewAppearedAsync can replay the call
			// after loading.
			_mapReady = mapReady;
		}
	}
}
