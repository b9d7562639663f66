/*
 * A dialog that consults a callback before handling the back button. A true result, or no callback
 * at all, lets the default back handling run, while false swallows the press.
 */
using System;
using Android.App;
using Android.Content;

namespace VelraNia.Mobile.Droid.DialogsWithBackPress
{
    public class DialogWithBackPress : Dialog
    {
        private readonly Func<bool> _onBackPressed;

        public DialogWithBackPress(Context context, Func<bool> onBackPressed) : base(context)
        {
            _onBackPressed = onBackPressed;
        }

        public DialogWithBackPress(Context context, int themeResId, Func<bool> onBackPressed) : base(context, themeResId)
        {
            _onBackPressed = onBackPressed;
        }

        /// <summary>
        /// These protected constructors leave the callback null, so back always goes to the default
        /// handling.
        /// </summary>
        protected DialogWithBackPress(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected DialogWithBackPress(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(context, cancelable, cancelListener)
        {
        }

        protected DialogWithBackPress(Context context, bool cancelable, EventHandler cancelHandler) : base(context, cancelable, cancelHandler)
        {
        }

        public override void OnBackPressed()
        {
            if (_onBackPressed?.Invoke() ?? true)
            {
                base.OnBackPressed();
            }
        }
    }
}
