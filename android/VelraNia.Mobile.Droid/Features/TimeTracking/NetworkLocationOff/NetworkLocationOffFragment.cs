/*
 * Shows two status indicators on a time-tracking screen, one for location being off and one for
 * having no network connection, and reports taps on the location indicator. OnViewCreated finds
 * both text views and sets their localized labels. The Show methods later toggle visibility inside
 * RunOnUiThread, so a caller on any thread can drive them. Taps reach subscribers through
 * LocationOffIndicatorTapped.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking.LocationOff;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.NetworkLocationOff
{
    public class NetworkLocationOffFragment : DrivenFragment, INetworkLocationOffView
    {
        TextView _locationOffView;
        TextView _offlineView;
        
        /// <summary>
        /// Backs LocationOffIndicatorTapped. The value pushed is the fragment instance itself, so
        /// subscribers can treat each emission only as a signal that a tap happened.
        /// </summary>
        private readonly Subject<object> _locationOffIndicatorTapSub = new Subject<object>();
        
        public IObservable<object> LocationOffIndicatorTapped => _locationOffIndicatorTapSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.LocationNetworkView, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _locationOffView = view.FindViewById<TextView>(Resource.Id.locationoff_indicator);
            _offlineView = view.FindViewById<TextView>(Resource.Id.offline_indicator);

            _locationOffView.Text = UI.LocalizedStrings.LocationOff;
            _offlineView.Text = UI.LocalizedStrings.NoNetworkConnection;
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, UI.LocalizedStrings.Error, message).Show();
            });
        }

        public void ShowLocationOffView(bool isShowLocationView)
        {
            Activity.RunOnUiThread(() =>
            {
                _locationOffView.Visibility = isShowLocationView ? ViewStates.Visible : ViewStates.Gone;

                // A listener is attached on each show call. SetOnClickListener replaces the
                // previous one, so repeated calls do not stack handlers.
                if (isShowLocationView)
                {
                    _locationOffView.SetOnClickListener(
                        new OnClickListener(v => { _locationOffIndicatorTapSub.OnNext(this); }));
                }
            });

        }

        public void ShowOfflineView(bool isShowOfflineView)
        {
            Activity.RunOnUiThread(() =>
            {
                _offlineView.Visibility = isShowOfflineView ? ViewStates.Visible : ViewStates.Gone;
            });

        }
    }
}
