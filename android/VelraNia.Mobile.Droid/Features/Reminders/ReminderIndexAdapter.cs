/*
 * Binds reminders into RecyclerView rows. Rows are read from a dictionary keyed by position, and
 * each bind fills the cached views of a ReminderViewHolder and installs fresh click listeners. A
 * tap on a row pushes its reminder into ReminderAdapterTapped. A tap on its switch pushes the
 * reminder's id and the switch's new checked state into ReminderToggled.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI.Helpers;

namespace VelraNia.Mobile.Droid.Features.Reminders
{
    public class ReminderIndexAdapter : RecyclerView.Adapter
    {
        #region Properties

        public Subject<Domain.Reminders.Reminder> ReminderAdapterTapped { get; } = new Subject<Domain.Reminders.Reminder>();

        public Subject<(Guid, bool)> ReminderToggled { get; } = new Subject<(Guid, bool)>();

        private Dictionary<int, Domain.Reminders.Reminder> _reminders = new Dictionary<int, Domain.Reminders.Reminder>();

        public Dictionary<int, Domain.Reminders.Reminder> Reminders
        {
            get => _reminders;
            // A null assignment becomes an empty dictionary, so ItemCount and binding never meet a
            // null map.
            set => _reminders = value ?? new Dictionary<int, Domain.Reminders.Reminder>();
        }

        #endregion

        public override int ItemCount => Reminders.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = (ReminderViewHolder)holder;
            // The lookup is by position, so the dictionary needs a key for every row from 0 to
            // Count-1; a missing key throws KeyNotFoundException.
            var reminder = Reminders[position];

            vh.ReminderTitle.Text = reminder.Name;
            
            // A null, empty or whitespace-only message hides the description line entirely instead
            // of showing blank text.
            if (string.IsNullOrWhiteSpace(reminder.Message))
            {
                vh.ReminderDescription.Visibility = ViewStates.Gone;
            }
            else
            {
                vh.ReminderDescription.Visibility = ViewStates.Visible;
                vh.ReminderDescription.Text = reminder.Message;
            }
            
            vh.ReminderScheduledSwitch.Checked = reminder.Trigger.Enabled;
            vh.ReminderTimeScheduled.Visibility = ViewStates.Visible;
            vh.ReminderTimeScheduled.Text = reminder.Trigger?.GetIndexHelpText();

            // Listeners are replaced on every bind, so a recycled holder reports the reminder it
            // currently shows, not one it showed earlier.
            vh.ReminderScheduledSwitch.SetOnClickListener(new OnClickListener((View v) =>
            {
                // Checked is read at click time. A SwitchCompat flips its own state before the
                // click listener runs, so the tuple carries the new state.
                ReminderToggled.OnNext((reminder.Id, vh.ReminderScheduledSwitch.Checked));
            }));
            
            vh.ItemView.SetOnClickListener(new OnClickListener((View v) =>
            {
                ReminderAdapterTapped.OnNext(reminder);
            }));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            View view = inflater.Inflate(Resource.Layout.reminder_cell, parent, false);
            return new ReminderViewHolder(view);
        }

        public class ReminderViewHolder : RecyclerView.ViewHolder
        {
            public TextView ReminderTitle { get; }
            public TextView ReminderDescription { get; }
            public TextView ReminderTimeScheduled { get; }
            public SwitchCompat ReminderScheduledSwitch { get; }

            public ReminderViewHolder(View itemView) : base(itemView)
            {
                ReminderTitle = itemView.FindViewById<TextView>(Resource.Id.reminder_title);
                ReminderDescription = itemView.FindViewById<TextView>(Resource.Id.reminder_description);
                ReminderTimeScheduled = itemView.FindViewById<TextView>(Resource.Id.reminder_scheduled_time);
                ReminderScheduledSwitch = itemView.FindViewById<SwitchCompat>(Resource.Id.reminder_scheduled_switch);
            }
        }
    }
}
