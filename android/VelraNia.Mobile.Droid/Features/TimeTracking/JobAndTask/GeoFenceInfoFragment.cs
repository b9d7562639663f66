/*
 * Shows a static screen telling the user that the job site has a geofence. The fragment must be
 * hosted in MainActivity. On resume it hides the main toolbar and makes its own toolbar's
 * navigation button pop the screen. On stop it restores the main toolbar as the support action
 * bar, with its navigation handler, and shows it again. Property injection in OnCreateView
 * supplies the reporting service used when the toolbar lookup fails.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using System;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.JobAndTask
{
    public class GeoFenceInfoFragment : DrivenFragment, IGeofenceInfoView
    {
        #region Private Fields

        [Inject] private IReportingService _reportingService { get; set; }
        private Toolbar _toolbar;

        #endregion
        
        #region Overrides

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnStop()
        {
            // The main toolbar is made the support action bar again, gets its navigation handler
            // back and is made visible, all before base.OnStop.
            var activity = Activity as MainActivity;
            activity.SetSupportActionBar(activity.MainToolbar);
            activity.RestoreMainToolbarNavHandler();
            activity.MainToolbar.Visibility = ViewStates.Visible;
            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();
            (Activity as MainActivity).MainToolbar.Visibility = ViewStates.Gone;

            // The listener is set again on each resume and needs _toolbar to have been found in
            // OnViewReady.
            _toolbar.SetNavigationOnClickListener(new OnClickListener(v => { NavigationHelper.Pop(); }));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            VelraNia
                .Mobile
                .Services
                .ServiceInjector
                .InjectProperties(this);

            var view = inflater.Inflate(Resource.Layout.GeoFenceInfo_Fragment, container, false);
            return view;
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Long).Show(); });
        }
        #endregion

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // A failed lookup is reported and shown as a toast instead of stopping view setup, so
            // the labels below are still filled.
            try
            {
                _toolbar = view.FindViewById<Toolbar>(Resource.Id.info_toolbar);
            }
            catch (Exception e)
            {
                Toast.MakeText(Context, LocalizedStrings.SorryButAnErrorHasOccurred, ToastLength.Short).Show();
                _reportingService.HandledException(e);
            }

            var geofenceOverlayLabel = view.FindViewById<TextView>(Resource.Id.beacon_overlay_label);
            geofenceOverlayLabel.Text = LocalizedStrings.Geofence;

            var geofenceOverlayDescriptionLabel = view.FindViewById<TextView>(Resource.Id.beacon_overlay_description);
            geofenceOverlayDescriptionLabel.Text = LocalizedStrings.ThisJobSiteHasAGeofence;
        }
    }
}
