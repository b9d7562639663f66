/*
 * Full-screen dialog base that is also an IView. It reports view readiness and visibility through
 * Rx subjects and routes the Back key to an overridable hook. The style is set in OnCreate, the
 * window animation and key listener in OnCreateDialog, and the listener is cleared again in
 * OnDestroyView.
 */
using System;
using System.Reactive.Subjects;
using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using VelraNia.Mobile.Views;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;

namespace VelraNia.Mobile.Droid.Fragments
{
	public abstract class DrivenFullScreenDialogFragment : DialogFragment, IView, IDialogInterfaceOnKeyListener
	{
		IObservable<IView> IView.ViewReady => _viewReady;
		IObservable<bool> IView.IsVisible => _isVisible;
		
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// SetStyle has to run before the dialog is built in OnCreateDialog, which is why it
			// sits in OnCreate.
			SetStyle(DialogFragment.StyleNormal, Android.Resource.Style.ThemeNoTitleBarFullscreen);
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var dialog = base.OnCreateDialog(savedInstanceState);

			var window = dialog.Window;
			window.Attributes.WindowAnimations = Resource.Style.Animation_Slide;
			dialog.SetOnKeyListener(this);
			
			return dialog;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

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
            // Detaching the listener stops the dialog from calling back into this fragment once
            // its view is gone.
            Dialog.SetOnKeyListener(null);
            
            _viewReady.OnCompleted();
            
            base.OnDestroyView();
        }

		public abstract void OnError(string message);

		protected virtual void OnBackPressed(){}

		bool IDialogInterfaceOnKeyListener.OnKey(IDialogInterface dialog, Keycode keyCode, KeyEvent e)
		{
            // Only the key-up of Back is consumed and passed to OnBackPressed. Returning true
            // keeps the dialog's default key handling from seeing that event, while other keys
            // return false and keep their default handling.
            if (keyCode == Keycode.Back && e.Action == KeyEventActions.Up)
            {
                OnBackPressed();
                return true;
            }
            return false;
		}

		readonly Subject<IView> _viewReady = new Subject<IView>();
		readonly Subject<bool> _isVisible = new Subject<bool>();
	}
}
