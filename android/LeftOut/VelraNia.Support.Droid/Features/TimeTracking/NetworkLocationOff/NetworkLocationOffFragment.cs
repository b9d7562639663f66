/*
 * A fragment with two status texts, one for location being off and one for being offline, each
 * switched between visible and gone. Visibility changes and error alerts are run on the UI thread
 * through the hosting activity. A tap on the location-off text is pushed to subscribers of
 * LocationOffIndicatorTapped. Both text views are looked up in OnViewCreated, so the Show methods
 * depend on the view having been created first.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI.TimeTracking.LocationOff;
using VelraNia.Mobile.Views;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Common;
using System;
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Support.Droid.Features.TimeTracking.NetworkLocationOff
{
    public class NetworkLocationOffFragment : DrivenFragment, INetworkLocationOffView
    {
        /// <summary>
        /// Emits the fragment itself as the payload on each tap of the location-off text, and
        /// nothing else in this class feeds it.
        /// </summary>
        private readonly Subject<Object> _locationOffIndicatorTapSub = new Subject<Object>();
        public IObservable<Object> LocationOffIndicatorTapped => _locationOffIndicatorTapSub;
        
        private TextView _locationOffView;
        private TextView _offlineView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_network_location_off, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            this._locationOffView = view.FindViewById<TextView>(Resource.Id.network_location_off_text);
            this._offlineView = view.FindViewById<TextView>(Resource.Id.network_location_off_offline_text);
        }

        public override void OnError(string message)
        {
            base.Activity.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(this.Context, "Error", message, "Ok").Show();
            });
        }

        public void ShowLocationOffView(bool isShowLocationView)
        {
            base.Activity.RunOnUiThread(() =>
            {
                _locationOffView.Visibility = (isShowLocationView) ? ViewStates.Visible : ViewStates.Gone;

                if (isShowLocationView)
                {
                    // SetOnClickListener replaces any earlier listener, so showing the view
                    // repeatedly keeps a single handler. Hiding it leaves the listener attached,
                    // but a gone view receives no taps.
                    _locationOffView.SetOnClickListener(new OnClickListener(v =>
                    {
                        _locationOffIndicatorTapSub.OnNext(this);
                    }));
                }
            });
        }

        public void ShowOfflineView(bool isShowOfflineView)
        {
            base.Activity.RunOnUiThread(() =>
            {
                _offlineView.Visibility = (isShowOfflineView) ? ViewStates.Visible : ViewStates.Gone;
            });
        }

    }
}
