/*
 * Shows clock events that have not yet been synced, grouped under titles, with a button that asks
 * the presenter to sync. ServiceInjector fills the injected dialogs factory in OnCreateView.
 * OnViewReady wires the button, the list and the empty-state text. SetUnSyncedClockEvents later
 * flattens the presenter's groups into the adapter's position-keyed rows, and every
 * presenter-facing method marshals its UI work onto the UI thread.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Sync;
using VelraNia.Mobile.UI.Extensions;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Xamarin.Essentials;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile.Droid.Features.SyncView
{
    public class SyncViewFragment : Fragments.DrivenFragment, UI.Sync.ISyncView
    {
        private readonly Subject<object> _syncNowSub = new Subject<object>();

        private SyncViewAdapter _syncViewAdapter;
        private RecyclerView _recyclerView;
        private TextView _emptyTextView;

        public IObservable<object> SyncNowButtonPressed => _syncNowSub;

        [Inject]
        private IDialogsFactory _dialogsFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ServiceInjector.InjectProperties(this);

            var view = inflater.Inflate(Resource.Layout.fragment_syncview, container, false);
            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            var syncTeamButton = view.FindViewById<Button>(Resource.Id.syncview_header_syncButton);
            // Emits the fragment itself on SyncNowButtonPressed each time the button is tapped.
            syncTeamButton.SetOnClickListener(new OnClickListener(v => { _syncNowSub.OnNext(this); }));

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.syncview_recyclerview);
            _emptyTextView = view.FindViewById<TextView>(Resource.Id.syncview_empty_list_textview);

            _syncViewAdapter = new SyncViewAdapter();
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            _recyclerView.SetAdapter(_syncViewAdapter);

            _emptyTextView.Text = VelraNia.Mobile.UI.LocalizedStrings.NoUnsyncedActivities;
            syncTeamButton.Text = VelraNia.Mobile.UI.LocalizedStrings.SyncNow;
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        public void OnErrorWithHeader(string noNetworkHeader, string noNetworkBody)
        {
            Activity.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, noNetworkHeader, noNetworkBody).Show();
            });
        }

        public async Task SetUnSyncedClockEvents(IEnumerable<ClockEventSyncObject> clockEvents)
        {
            // Null or empty input swaps the list for the empty-state text, and the adapter keeps
            // its previous rows.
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
                // Flattening runs off the UI thread: each group adds its title, then its events.
                // So groups with 2 events and 1 event give five rows, [title1, e1, e2, title2,
                // e3], at positions 0 to 4, and the titles render as headers.
                var dict = await Task.Run(() =>
                {
                    var items = new List<object>();
                    foreach (var clockEventObject in clockEvents)
                    {
                        items.Add(clockEventObject.Title);
                        items.AddRange(clockEventObject.ClockEvents);
                    }
                    return items.IndexedByRow();
                });

                // After the await the fragment may no longer have an activity, and in that case
                // the null-conditional drops the update.
                Activity?.RunOnUiThread(() =>
                {
                    _recyclerView.Visibility = ViewStates.Visible;
                    _emptyTextView.Visibility = ViewStates.Gone;
                    // The whole dictionary is replaced and the list redrawn in one UI-thread step,
                    // so the adapter never sees a partly built list.
                    _syncViewAdapter.SyncViewList = dict;
                    _syncViewAdapter.NotifyDataSetChanged();
                });
            }
        }

        public void ShowLoading(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                // The loading indicator comes from the injected factory, not from this fragment's
                // views.
                _dialogsFactory.GetDialogs().ShowLoading(message);
            });
        }

        public void HideLoading(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                _dialogsFactory.GetDialogs().HideLoading();
            });
        }
    }
}
