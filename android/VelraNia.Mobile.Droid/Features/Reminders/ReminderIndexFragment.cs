/*
 * Shows the reminder list with an empty-state message, an add button and a restore-defaults menu
 * item, and reports user actions through four subjects. OnViewReady wires the RecyclerView to a
 * ReminderIndexAdapter and forwards the adapter's tap and toggle subjects into this fragment's
 * own, so subscribers never touch the adapter. Data arrives through OnRemindersLoaded and
 * OnReminderChanged, which both replace the adapter's row dictionary and therefore need
 * OnViewReady to have run first. The forwarding subscriptions are disposed before resubscribing
 * and when the fragment is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Dialogs;
using VelraNia.Mobile.Views;
using Google.Android.Material.FloatingActionButton;

namespace VelraNia.Mobile.Droid.Features.Reminders
{
    public class ReminderIndexFragment : DrivenFragment, IReminderIndexView
    {
        #region Variables

        readonly Subject<(Guid, bool)> _reminderToggled = new Subject<(Guid, bool)>();
        readonly Subject<Domain.Reminders.Reminder> _reminderTapped = new Subject<Domain.Reminders.Reminder>();
        readonly Subject<object> _addTapped = new Subject<object>();
        readonly Subject<object> _restoreDefaultsTapped = new Subject<object>();

        TextView _remindersEmptyTextView;
        ReminderIndexAdapter _adapter;
        RecyclerView _recycler;

        /// <summary>
        /// Kept so that a later OnViewReady or Dispose can end the forwarding from the previous
        /// adapter.
        /// </summary>
        IDisposable _reminderTapSub;
        IDisposable _reminderToggledSub;
        #endregion

        #region Properties

        public IObservable<Domain.Reminders.Reminder> ReminderTapped => _reminderTapped;
        
        public IObservable<object> AddTapped => _addTapped;

        public IObservable<object> ResetToDefaultsTapped => _restoreDefaultsTapped;

        public IObservable<(Guid, bool)> ReminderToggled => _reminderToggled;

        #endregion

        #region Lifecycle

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ServiceInjector.InjectProperties(this);
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_reminders, container, false);
        }

        public override void OnError(string message)
        {
            Dialogs.ErrorAlert(Context, message).Show();
        }

        public void OnRemindersLoaded(IEnumerable<Domain.Reminders.Reminder> reminders)
        {
            // An empty sequence hides the list and shows the hint text in its place; one or more
            // reminders reverse that.
            if (reminders.Count() < 1)
            {
                _recycler.Visibility = ViewStates.Gone;
                _remindersEmptyTextView.Visibility = ViewStates.Visible;

            }
            else
            {
                _recycler.Visibility = ViewStates.Visible;
                _remindersEmptyTextView.Visibility = ViewStates.Gone;
            }

            // Replacing the dictionary alone does not redraw the list; NotifyDataSetChanged makes
            // the recycler rebind its rows.
            _adapter.Reminders = reminders.IndexedByRow();
            _adapter.NotifyDataSetChanged();
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _remindersEmptyTextView = view.FindViewById<TextView>(Resource.Id.remindersEmptyTextView);
            _remindersEmptyTextView.Text = LocalizedStrings.RemindersNotSetTapPlusToAddANewReminder;

            _recycler = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);

            var loadingDialog = Dialogs.IndeterminateProgress(Context, LocalizedStrings.LoadingRemindersPleaseWait);

            var fab = view.FindViewById<FloatingActionButton>(Resource.Id.fab);
            fab.SetOnClickListener(new OnClickListener((View v) =>
            {
                // Emits the clicked button view as the payload.
                _addTapped.OnNext(v);
            }));

            loadingDialog.Show();

            _adapter = new ReminderIndexAdapter();

            _recycler.SetLayoutManager(new LinearLayoutManager(Context));
            _recycler.AddItemDecoration(new RecyclerDividerItemDecoration(Context));
            _recycler.SetAdapter(_adapter);

            // Clearing first leaves the FAB listener as the only scroll listener on the recycler.
            _recycler.ClearOnScrollListeners();
            _recycler.AddOnScrollListener(new FabOnScrollListener(fab));
            _recycler.SetOnFlingListener(new FabOnFlingListener(fab));

            // The cast assumes the recycler's animator is a SimpleItemAnimator, which the default
            // DefaultItemAnimator is.
            var animator = (SimpleItemAnimator)_recycler.GetItemAnimator();
            animator.SupportsChangeAnimations = true;

            loadingDialog.Dismiss();

            // Any earlier subscription is disposed first, so a single adapter event never reaches
            // the fragment's subject twice.
            _reminderTapSub?.Dispose();
            _reminderTapSub = _adapter.ReminderAdapterTapped.Subscribe(r => _reminderTapped.OnNext(r));

            _reminderToggledSub?.Dispose();
            _reminderToggledSub = _adapter.ReminderToggled.Subscribe(r => _reminderToggled.OnNext(r));
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.reminders_menu, menu);
            var restoreDefaultsMenuItem = menu.FindItem(Resource.Id.restore_defaults);
            restoreDefaultsMenuItem.SetTitle(LocalizedStrings.RestoreDefaults);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.restore_defaults:
                    _restoreDefaultsTapped.OnNext(item);
                    // Returning true marks the item as handled; all other items go to the base
                    // implementation.
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void Dispose(bool disposing)
        {
            _reminderTapSub?.Dispose();
            // Nulling each field after disposal makes a repeated Dispose call a no-op for these
            // subscriptions.
            _reminderTapSub = null;

            _reminderToggledSub?.Dispose();
            _reminderToggledSub = null;

            base.Dispose(disposing);
        }

        public override void OnResume()
        {
            base.OnResume();

            ((AppCompatActivity)Activity).SupportActionBar.Title = LocalizedStrings.Reminders;
        }

        #endregion

        #region IReminderIndexView implementation

        public void OnReminderChanged(Domain.Reminders.Reminder reminder)
        {
            // Swaps in the reminder with the matching Id and keeps every other row in its existing
            // order. For rows A, B, C and a changed B', the sequence passed to IndexedByRow is A,
            // B', C; with no matching Id, the rows are rebuilt unchanged.
            _adapter.Reminders = _adapter.Reminders.Values.Select(r => r.Id == reminder.Id ? reminder : r).IndexedByRow();
        }

        public void ConfirmResetToDefaults(ConfirmDialog dialog, Action<bool, Exception> didConfirm)
        {
            try
            {
                // When the user answers, the callback gets that answer with a null exception. If
                // building or showing the dialog throws, the callback gets false together with
                // that exception instead.
                Dialogs.Confirm(Context, dialog.Title, dialog.Message, dialog.ConfirmText, isConfirmed =>
                {
                    didConfirm(isConfirmed, null);
                }, dialog.CancelText).Show();
            }
            catch (Exception e)
            {
                didConfirm(false, e);
            }
        }

        #endregion
    }
}
