namespace VelraNia.Mobile.Droid.Services
{
    using System;
    using Autofac;
    using VelraNia.Mobile.Drivers;
    using VelraNia.Mobile.UI.Navigation;

    public class AndroidNavigationService : IAppNavigationService
    {
        private readonly ILifetimeScope _lifetimeScope;

        public AndroidNavigationService(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        void IAppNavigationService.Push<TView>()
        {
            var viewDriver = _lifetimeScope.Resolve<ViewDriver<TView>>();
            // If the view is not an AndroidX Fragment, or there is no AppCompat activity, the push
            // does nothing.
            var newFragment = viewDriver.View as AndroidX.Fragment.App.Fragment;
            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as AndroidX.AppCompat.App.AppCompatActivity;
            if (newFragment != null && activity != null)
            {
                // Replace swaps the content of main_fragment_container, and AddToBackStack lets
                // Back return to the previous fragment. Commit is asynchronous, so the fragment is
                // not attached when this returns.
                activity.SupportFragmentManager
                    .BeginTransaction()
                    .SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
                    .Replace(Resource.Id.main_fragment_container, newFragment)
                    .AddToBackStack(null)
                    .Commit();
            }
        }

        void IAppNavigationService.Push<TView, TModel>(TModel parameter)
        {
            // Autofac supplies the parameter to any constructor argument of type TModel while
            // resolving the driver.
            var viewParameter = new TypedParameter(typeof(TModel), parameter);
            var viewDriver = _lifetimeScope.Resolve<ViewDriver<TView>>(viewParameter);
            var newFragment = viewDriver.View as AndroidX.Fragment.App.Fragment;
            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity as AndroidX.AppCompat.App.AppCompatActivity;
            if (newFragment != null && activity != null)
            {
                activity.SupportFragmentManager
                    .BeginTransaction()
                    .SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
                    .Replace(Resource.Id.main_fragment_container, newFragment)
                    .AddToBackStack(null)
                    .Commit();
            }
        }
    }
}
