/*
 * Base fragment that turns the Android lifecycle into the IView streams: ViewReady fires once a
 * subclass has wired its views, and IsVisible follows resume and pause. Subclasses override
 * OnViewReady for setup and OnViewCompleted for teardown, and must implement OnError.
 */
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Views;

namespace VelraNia.Support.Droid.Fragments
{
    public abstract class DrivenFragment : Fragment, IView
    {
        System.IObservable<IView> IView.ViewReady => _viewReadySub;
        System.IObservable<bool> IView.IsVisible => _visibilitySub;

        private readonly Subject<bool> _visibilitySub = new Subject<bool>();
        private readonly Subject<IView> _viewReadySub = new Subject<IView>();

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // The hook runs before ViewReady emits, so subscribers see a view the subclass has
            // already wired.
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
            // False is emitted before base.OnPause, while the fragment is still in its resumed
            // state.
            _visibilitySub.OnNext(false);
            base.OnPause();
        }

        public override void OnDestroy()
        {
            // The subclass teardown hook runs first, then ViewReady completes; this happens in
            // OnDestroy rather than OnDestroyView.
            OnViewCompleted();
            _viewReadySub.OnCompleted();
            base.OnDestroy();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
        }

        protected virtual void OnViewReady(View view, Bundle savedInstanceState)
        {
        }

        protected virtual void OnViewCompleted()
        {
        }

        public abstract void OnError(string message);
    }
}
