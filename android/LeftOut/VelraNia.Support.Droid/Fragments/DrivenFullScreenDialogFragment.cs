/*
 * Base full-screen dialog fragment that exposes the same IView streams as DrivenFragment and
 * routes the Back key to an overridable OnBackPressed. It applies a no-title full-screen theme and
 * a bottom-up window animation, registers itself as the dialog's key listener, and detaches that
 * listener when its view is destroyed.
 */
using System;
using System.Reactive.Subjects;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Views;
using Keycode = Android.Views.Keycode;

namespace VelraNia.Support.Droid.Fragments
{
    public abstract class DrivenFullScreenDialogFragment : DialogFragment, IView, IDialogInterfaceOnKeyListener
    {
        System.IObservable<IView> IView.ViewReady => _viewReady;
        System.IObservable<bool> IView.IsVisible => _isVisible;

        private readonly Subject<IView> _viewReady = new Subject<IView>();
        private readonly Subject<bool> _isVisible = new Subject<bool>();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The style has to be set here, before OnCreateDialog builds the dialog.
            SetStyle(StyleNormal, Android.Resource.Style.ThemeNoTitleBarFullscreen);
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window.Attributes.WindowAnimations = Resource.Style.bottom_up_dialog_animation;
            dialog.SetOnKeyListener(this);
            return dialog;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // There is no setup hook here; ViewReady emits right after the base call.
            _viewReady.OnNext(this);
        }

        public override void OnResume()
        {
            base.OnResume();
            _isVisible.OnNext(true);
        }

        public override void OnPause()
        {
            base.OnPause();
            _isVisible.OnNext(false);
        }

        public override void OnDestroyView()
        {
            // Detaches the key listener and completes ViewReady before the base tears down the
            // view.
            Dialog.SetOnKeyListener(null);
            _viewReady.OnCompleted();
            base.OnDestroyView();
        }

        protected virtual void OnBackPressed()
        {
        }

        bool IDialogInterfaceOnKeyListener.OnKey(IDialogInterface dialog, [GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Only Back's key-up is consumed and forwarded; Back's key-down and every other key
            // return false and get the dialog's default handling.
            if (keyCode == Keycode.Back && e.Action == KeyEventActions.Up)
            {
                OnBackPressed();
                return true;
            }

            return false;
        }

        public abstract void OnError(string message);
    }
}
