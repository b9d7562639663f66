/*
 * Hosts the reminder screens in a portrait activity whose parent is MainActivity. OnCreate fills
 * the injected navigation service and sets up the toolbar with an up arrow. It also sends the
 * system back gesture and the up button to CloseActivityOrNavigateBack. That method finishes the
 * activity when the index screen is showing, and otherwise pops one screen off the stack. OnStart
 * pushes the reminder index view through the navigation service.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using VelraNia.Mobile.Services;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.UI.Navigation;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Droid.Navigation;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using AndroidX.Fragment.App;

namespace VelraNia.Mobile.Droid.Features.Reminders
{
    [Activity(
      Label = "ReminderActivity",
      Theme = "@style/VelraNiaTheme",
      ParentActivity = typeof(MainActivity),
      ScreenOrientation = ScreenOrientation.Portrait)]
    public class ReminderActivity : AppCompatActivity
    {
        [Inject]
        private IAppNavigationService _appNavigationService { get; set; }

        /// <summary>
        /// Callers start the screen with this intent, which carries no extras.
        /// </summary>
        public static Intent CreateIntent(Android.Content.Context context)
        {
            var intent = new Intent(context, typeof(ReminderActivity));
             return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before OnStart, because OnStart uses the injected _appNavigationService.
            ServiceInjector.InjectProperties(this);

            SetContentView(Resource.Layout.ReminderActivity);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.Toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            toolbar.Title = LocalizedStrings.EditedBy;

            // System back takes the same path as the toolbar up button, so both either close the
            // activity or pop a screen in the same way.
            OnBackPressedDispatcher.AddCallback(new OnBackPressedCallBackAction(() => CloseActivityOrNavigateBack()));
        }

        protected override void OnStart()
        {
            base.OnStart();

            _appNavigationService.Push<IReminderIndexView>();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    CloseActivityOrNavigateBack();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Looks at the fragment in main_fragment_container. On the index screen there is nothing
        /// to pop, so the activity ends with a Canceled result. Any other fragment is popped one
        /// level.
        /// </summary>
        public void CloseActivityOrNavigateBack() {
           var frag = this.SupportFragmentManager.FindFragmentById(Resource.Id.main_fragment_container);
            
           if(frag is ReminderIndexFragment) {
               this.SetResult(Android.App.Result.Canceled);
               Finish();
               return;
           }

           NavigationHelper.Pop(1, true);
        }
    }
}
