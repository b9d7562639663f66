using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    ///     Tapping a form row puts the cursor in its edit text and shows the keyboard.
    /// </summary>
    public class FocusEditTextOnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly EditText _editText;
        private readonly Activity _activity;

        public FocusEditTextOnClickListener(EditText editText, Activity activity)
        {
            _editText = editText;
            _activity = activity;
        }

        public void OnClick(View v)
        {
            _editText.RequestFocus();
            // The cursor goes after any existing text instead of at the start.
            _editText.SetSelection(_editText.Text.Length);

            var inputMethodManager = _activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // If no input manager is returned, the field still gets focus but the keyboard is not
            // shown.
            inputMethodManager?.ShowSoftInput(_editText, ShowFlags.Implicit);
        }
    }
}
