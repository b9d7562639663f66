/*
 * Base for fragments that act as an IView, reporting through two Rx subjects when the view has
 * been built and whether the fragment is on screen. Subclasses put their setup in OnViewReady and
 * their teardown in OnViewCompleted, while the lifecycle overrides drive the subjects.
 */
using System;
using System.Reactive.Subjects;
using Android.OS;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Views;
using Android.Views;

namespace VelraNia.Mobile.Droid.Fragments
{
    public abstract class DrivenFragment : Fragment, IView
    {
        IObservable<IView> IView.ViewReady => _viewReadySub;

        IObservable<bool> IView.IsVisible => _visibilitySub;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The hook runs before ViewReady fires, so subscribers see a view that is already set
            // up.
            OnViewReady(view, savedInstanceState);

            _viewReadySub.OnNext(this);
        }

        public override void OnResume()
        {
            base.OnResume();
            _visibilitySub.OnNext(true);
        }

        public override void OnPause()
        {
            // False is pushed before base.OnPause, so observers react while the fragment is still
            // resumed.
            _visibilitySub.OnNext(false);
            base.OnPause();
        }

        public override void OnDestroy()
        {
            OnViewCompleted();

            // After completion, a late ViewReady subscriber receives only the completion signal.
            _viewReadySub.OnCompleted();

            base.OnDestroy();
        }
        
        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        public abstract void OnError(string message);

        protected virtual void OnViewReady(View view, Bundle savedInstanceState) { }
        protected virtual void OnViewCompleted() { }

        readonly Subject<bool> _visibilitySub = new Subject<bool>();
        readonly Subject<IView> _viewReadySub = new Subject<IView>();
    }
}
