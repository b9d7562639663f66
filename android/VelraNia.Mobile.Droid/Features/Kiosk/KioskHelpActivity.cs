/*
 * Hosts the kiosk help screen as a full-screen, portrait activity. It hides the window title and
 * installs a toolbar whose up arrow finishes the activity. On a fresh start it places a
 * KioskHelpFragment into the content container.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Droid.Resources;
using VelraNia.Mobile.UI;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    [Activity(Label = "KioskHelpActivity", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/VelraNiaTheme")]
    public class KioskHelpActivity : AppCompatActivity
    {
        /// <summary>
        /// Builds an explicit intent with no extras; callers start the activity with it.
        /// </summary>
        public static Intent CreateIntent(Context context)
        {
            var intent = new Intent(context, typeof(KioskHelpActivity));
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Window features have to be requested before SetContentView adds the content, so this
            // call comes first.
            RequestWindowFeature(WindowFeatures.NoTitle);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            SetContentView(Resource.Layout.kiosk_help_activity);
            
            var toolbar = FindViewById<Toolbar>(Resource.Id.k_help_toolbar);

            // The title is blanked here and title display is switched off below, so the toolbar
            // shows only the custom back arrow.
            toolbar.Title = string.Empty;

            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayShowHomeEnabled(true);  
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_a_back);

            SupportActionBar.SetDisplayShowTitleEnabled(false);

            // The navigation icon finishes this activity directly instead of going through the
            // default up handling.
            toolbar.SetNavigationOnClickListener(new OnClickListener(v =>
            {
                Finish();
            }));

            // Only on a fresh start: after recreation the fragment manager restores the existing
            // fragment, so adding another one here would stack a duplicate.
            if (savedInstanceState is null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.k_help_activity_content_fragment, KioskHelpFragment.CreateInstance()).Commit();
            }                              
        }
    }
}
