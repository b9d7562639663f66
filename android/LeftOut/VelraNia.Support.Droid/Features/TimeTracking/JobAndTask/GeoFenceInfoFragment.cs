/*
 * Shows a geofence info screen with its own toolbar in place of the activity's main one. OnResume
 * hides the main toolbar and wires this toolbar's navigation icon to pop one level; OnStop puts
 * the main toolbar back as the support action bar, restores its navigation handler and makes it
 * visible. The two steps pair up, so the main toolbar stays hidden while this screen is showing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Common.Utilities;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;


namespace VelraNia.Support.Droid.Features.TimeTracking.JobAndTask
{
    public class GeoFenceInfoFragment : DrivenFragment, IGeofenceInfoView
    {
        private Toolbar _toolbar;

        [Inject]
        private IActivityNavigation Navigation { get; set; }

        [Inject]
        private ReportingService Reporting { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

        }

        public override void OnStop()
        {
            (Activity as AppCompatActivity).SetSupportActionBar(Navigation.MainToolbar);
            Navigation.RestoreMainToolbarNavHandler();
            Navigation.MainToolbar.Visibility = ViewStates.Visible;

            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();

            this.Navigation.MainToolbar.Visibility = ViewStates.Gone;
            
            // The listener is set on each resume and needs _toolbar from OnViewReady.
            _toolbar.SetNavigationOnClickListener(new VelraNia.Mobile.Droid.Common.OnClickListener(v => { Navigation.Pop(1); }));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection happens before inflation, so Navigation and Reporting are set before the
            // lifecycle methods that use them.
            ServiceInjector.InjectProperties(this);

            return inflater.Inflate(Resource.Layout.fragment_geofence_info, container, false);
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Long).Show(); });
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            try
            {
                // A lookup failure is reported and shown as a short toast instead of stopping the
                // view setup.
                _toolbar = view.FindViewById<Toolbar>(Resource.Id.jobdetails_toolbar);

            }
            catch (Exception ex)
            {
                Toast.MakeText(Context, "Sorry, but an error has occurred.", ToastLength.Short).Show();
                Reporting.HandledException(ex);
            }
        }
    }
}
