/*
 * Displays clock events that have not been synced yet and reports presses of its sync button
 * through an observable. Each incoming sync group is flattened into a title row followed by its
 * clock events, and that flattening runs off the UI thread. The result is then handed to
 * SyncViewAdapter on the UI thread. Loading dialogs come from a DialogsFactory that is
 * property-injected when the view is created.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Sync;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;

namespace VelraNia.Support.Droid.Features.SyncView
{
    public class SyncViewFragment : DrivenFragment, ISyncView
    {
        /// <summary>
        /// Emits the fragment itself on each sync-button tap; subscribers use the emission only as
        /// a signal.
        /// </summary>
        private readonly Subject<object> _syncNowSub = new Subject<object>();

        private SyncViewAdapter _syncViewAdapter;
        private RecyclerView _recyclerView;
        private TextView _emptyTextView;

        [Inject]
        private IDialogsFactory DialogsFactory { get; set; }
        
        public IObservable<object> SyncNowButtonPressed => _syncNowSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Fills the [Inject] properties, such as DialogsFactory, before any loading dialog
            // method can use them.
            ServiceInjector.InjectProperties(this);
            return inflater.Inflate(Resource.Layout.fragment_sync_view, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            view.FindViewById<Button>(Resource.Id.sync_now_button).SetOnClickListener(new OnClickListener(v =>
            {
                _syncNowSub.OnNext(this);
            }));
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.sync_view_recycler);
            _emptyTextView = view.FindViewById<TextView>(Resource.Id.sync_view_empty_text);
            _syncViewAdapter = new SyncViewAdapter();
            _recyclerView.SetLayoutManager(
                new LinearLayoutManager(Context));

            _recyclerView.AddItemDecoration(
                new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            _recyclerView.SetAdapter(_syncViewAdapter);
        }
        
        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
        }

        public void OnErrorWithHeader(string noNetworkHeader, string noNetworkBody)
        {
            Activity.RunOnUiThread(() => global::VelraNia.Mobile.Droid.Common.Dialogs.SimpleAlert(Context, noNetworkHeader, noNetworkBody, "Ok").Show());
        }

        public async Task SetUnSyncedClockEvents(IEnumerable<ClockEventSyncObject> clockEvents)
        {
            // When there is nothing to show, the adapter's previous list is not cleared; the list
            // view is only hidden and the empty-state text is shown instead.
            if (clockEvents.IsNullOrEmpty())
            {
                Activity.RunOnUiThread(() =>
                {
                    _recyclerView.Visibility = ViewStates.Gone;
                    _emptyTextView.Visibility = ViewStates.Visible;
                });
            }
            else
            {
                // Flattening runs on a worker thread, so clockEvents is enumerated there. For
                // groups A{e1,e2} and B{e3}, it yields rows 0:A, 1:e1, 2:e2, 3:B, 4:e3.
                var syncViewItems = await Task.Run(() =>
                {
                    var tempSyncViewItems = new List<object>();
                    foreach (var clockEventSyncObject in clockEvents)
                    {
                        tempSyncViewItems.Add(clockEventSyncObject.Title);
                        tempSyncViewItems.AddRange(clockEventSyncObject.ClockEvents);
                    }
                    return tempSyncViewItems.IndexedByRow();
                });

                // Activity is null-checked after the await because the fragment may have been
                // detached while the list was built; in that case the update is dropped.
                Activity?.RunOnUiThread(() =>
                {
                    _recyclerView.Visibility = ViewStates.Visible;
                    _emptyTextView.Visibility = ViewStates.Gone;
                    // The list is swapped and the adapter notified together on the UI thread, so
                    // the RecyclerView never sees a count that differs from its data.
                    _syncViewAdapter.SyncViewList = syncViewItems;
                    _syncViewAdapter.NotifyDataSetChanged();
                });
            }
        }

        public void ShowLoading(string message)
        {
            Activity.RunOnUiThread(() => DialogsFactory.GetDialogs().ShowLoading(message));
        }

        public void HideLoading(string message)
        {
            Activity.RunOnUiThread(() => DialogsFactory.GetDialogs().HideLoading());
        }
    }
}
