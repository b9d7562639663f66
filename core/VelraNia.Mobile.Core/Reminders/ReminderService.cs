/*
 * Stores reminders and their single trigger, which is either a behavior or a calendar trigger kept
 * in its own data store, and announces saves and deletes through two Rx subjects. Every public
 * method runs under one static lock, so calls from all instances are serialized. Saving validates
 * the reminder, inserts or updates it, then writes its trigger, removing a trigger of the other
 * kind first. Reads load the reminders, then attach triggers gathered from both trigger stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Reminders;

namespace VelraNia.Mobile.Core.Reminders
{
	public class ReminderService : IReminderService
	{
		/// <summary>
		/// Static, so the lock is shared by every instance, not only this one.
		/// </summary>
		private static readonly object _opLock = new object();

		/// <summary>
		/// Feeds ChangedReminders and is raised after a save and after enabling or disabling.
		/// </summary>
		private readonly Subject<Reminder> _reminderAdded;
		private readonly Subject<Reminder> _reminderDeleted;
		private readonly IDataAccess<Reminder> _reminderDataAccess;
		private readonly IDataAccess<BehaviorTrigger> _btDataAccess;
		private readonly IDataAccess<CalendarTrigger> _ctDataAccess;

		public IObservable<Reminder> ChangedReminders => _reminderAdded;
		public IObservable<Reminder> DeletedReminders => _reminderDeleted;

		public ReminderService(IDataAccess<Reminder> reminderDataAccess, IDataAccess<BehaviorTrigger> btDataAccess, IDataAccess<CalendarTrigger> ctDataAccess)
		{
			_reminderDataAccess = reminderDataAccess;
			_btDataAccess = btDataAccess;
			_ctDataAccess = ctDataAccess;

			_reminderAdded = new Subject<Reminder>();
			_reminderDeleted = new Subject<Reminder>();
		}

		public void DeleteReminder(Reminder reminder)
		{
			lock (_opLock)
			{
				_reminderDataAccess.Delete(reminder);

				// Remove whatever reminder trigger is associated with this reminder
				var existingTrigger = GetExistingTrigger(reminder.Id);

				// A reminder with no stored trigger matches neither case, so only the reminder row
				// is removed, and subscribers are still notified.
				switch (existingTrigger)
				{
					case BehaviorTrigger bt:
						_btDataAccess.Delete(bt);

						break;
					case CalendarTrigger ct:
						_ctDataAccess.Delete(ct);

						break;
				}

				_reminderDeleted.OnNext(reminder);
			}
		}

		public void SaveReminder(Reminder reminder)
		{
			lock (_opLock)
			{
				// The checks run before anything is written, so an invalid reminder leaves the
				// stores untouched.
				if (reminder.Trigger == null)
				{
					throw new ArgumentException("Reminder must have trigger");
				}

				if (reminder.EmployeeId == 0)
				{
					throw new ArgumentException("Reminder must have employee id");
				}

				if (string.IsNullOrWhiteSpace(reminder.Name))
				{
					throw new ArgumentException("Reminder must have name");
				}

				// The reminder is persisted first so that a newly assigned Id exists before the
				// trigger is linked to it.
				var reminderId = PersistReminder(reminder);
				SaveReminderTrigger(reminderId, reminder.Trigger);

				_reminderAdded.OnNext(reminder);
			}
		}

		public Reminder SetReminderEnabled(Guid reminderId, bool isEnabled)
		{
			lock (_opLock)
			{
				// The trigger lookup doubles as the existence check, so a reminder without a
				// trigger is reported as not found.
				var trigger = GetExistingTrigger(reminderId);
				if (trigger == null)
				{
					throw new ArgumentException($"Reminder not found with id {reminderId}");
				}

				trigger.Enabled = isEnabled;
				SaveReminderTrigger(reminderId, trigger);

				var result = _reminderDataAccess.Find(r => r.Id == reminderId);
				// Reloaded from the stores so the returned reminder carries the trigger as saved,
				// with its ReminderId and Id set.
				result.Trigger = GetExistingTrigger(reminderId);

				_reminderAdded.OnNext(result);

				return result;
			}
		}

		public void SetReminderScheduled(Guid reminderId, bool isScheduled)
		{
			lock (_opLock)
			{
				var reminder = _reminderDataAccess.Find(r => r.Id == reminderId);
				if (reminder == null)
				{
					throw new ArgumentException($"Reminder not found with id {reminderId}");
				}

				// Writes only when the flag changes, and unlike the other writes, nothing is
				// published here.
				if (reminder.IsScheduled != isScheduled)
				{
					reminder.IsScheduled = isScheduled;
					_reminderDataAccess.Update(reminder);
				}
			}
		}

		public IEnumerable<Reminder> GetEmployeeReminders(int employeeId)
		{
			lock (_opLock)
			{
				var result = _reminderDataAccess.Get(r => r.EmployeeId == employeeId).ToArray();
				// ToList inside the lock forces the lazy GetChildren, so the trigger queries also
				// run while the lock is held.
				return GetChildren(result).ToList();
			}
		}

		public IEnumerable<Reminder> GetScheduledReminders()
		{
			lock (_opLock)
			{
				var result = _reminderDataAccess.Get(r => r.IsScheduled).ToArray();
				return GetChildren(result).ToList();
			}
		}

		private void SaveReminderTrigger(Guid reminderId, ReminderTrigger trigger)
		{
			// The match is on the runtime type, and any other ReminderTrigger subclass is
			// rejected.
			switch (trigger)
			{
				case BehaviorTrigger bTrigger:
					SaveBehaviorTrigger(reminderId, bTrigger);
					return;

				case CalendarTrigger cTrigger:
					SaveCalendarTrigger(reminderId, cTrigger);
					return;

				default:
					throw new ArgumentException("Unkown trigger type of " + trigger.GetType().FullName);
			}
		}

		private void SaveBehaviorTrigger(Guid reminderId, BehaviorTrigger bTrigger)
		{
			// If behavior trigger replaces calendar trigger, make sure to delete the old calendar trigger
			if (GetExistingTrigger(reminderId) is CalendarTrigger ct)
			{
				_ctDataAccess.Delete(ct);
			}

			bTrigger.ReminderId = reminderId;
			// An empty Guid marks a new trigger, which gets a fresh Id and is inserted; otherwise
			// the stored one is updated.
			if (bTrigger.Id == default(Guid))
			{
				bTrigger.Id = Guid.NewGuid();
				_btDataAccess.Insert(bTrigger);
			}
			else
			{
				_btDataAccess.Update(bTrigger);
			}
		}

		private void SaveCalendarTrigger(Guid reminderId, CalendarTrigger cTrigger)
		{
			// If calendar trigger trigger replaces behavior trigger, make sure to delete the old behavior trigger
			if (GetExistingTrigger(reminderId) is BehaviorTrigger bt)
			{
				_btDataAccess.Delete(bt);
			}

			cTrigger.ReminderId = reminderId;
			if (cTrigger.Id == default(Guid))
			{
				cTrigger.Id = Guid.NewGuid();
				_ctDataAccess.Insert(cTrigger);
			}
			else
			{
				_ctDataAccess.Update(cTrigger);
			}
		}

		private Guid PersistReminder(Reminder reminder)
		{
			// For example, a new reminder with Id Guid.Empty gets a new Guid and a UTC CreatedDate
			// before Insert, while an existing Id is updated without touching CreatedDate.
			if (reminder.Id == default(Guid))
			{
				reminder.Id = Guid.NewGuid();
				reminder.CreatedDate = DateTime.UtcNow;
				_reminderDataAccess.Insert(reminder);
			}
			else
			{
				_reminderDataAccess.Update(reminder);
			}

			return reminder.Id;
		}

		/// <summary>
		/// Works for getting both the behavior and calendar trigger
		/// </summary>
		private ReminderTrigger GetExistingTrigger(Guid reminderId)
		{
			// Behavior triggers are checked first, so if both kinds were stored for one reminder
			// the behavior trigger would be returned.
			var trigger = (ReminderTrigger)_btDataAccess.Find(x => x.ReminderId == reminderId);
			if (trigger == null)
			{
				trigger = _ctDataAccess.Find(x => x.ReminderId == reminderId);
			}
			return trigger;
		}

		private IEnumerable<Reminder> GetChildren(IEnumerable<Reminder> reminders)
		{
			// Null or empty input yields an empty sequence without querying the trigger stores.
			if (reminders.IsNullOrEmpty()) yield break;

			var ids = reminders.Select(r => r.Id).ToHashSet();
			// Keyed by ReminderId, which assumes at most one trigger per reminder, because a
			// duplicate key makes ToDictionary throw.
			var triggers = GetTriggersForReminders(ids).ToDictionary(k => k.ReminderId);

			foreach (var r in reminders)
			{
				// Reminders without a stored trigger get Trigger set to null rather than keeping
				// any value they had.
				r.Trigger = triggers.TryGetValue(r.Id, out var t) ? t : null;

				yield return r;
			}
		}

		private IEnumerable<ReminderTrigger> GetTriggersForReminders(HashSet<Guid> reminderIds)
		{
			var behaviorTriggers = _btDataAccess
				.Get()
				.Where(rt => reminderIds.Contains(rt.ReminderId))
				.AsEnumerable();

			var calendarTriggers = _ctDataAccess
				.Get()
				.Where(ct => reminderIds.Contains(ct.ReminderId))
				.AsEnumerable();

			return behaviorTriggers.Concat<ReminderTrigger>(calendarTriggers);
		}
	}
}
