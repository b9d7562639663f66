/*
 * Click listener that focuses the given EditText and asks the input method service to show the
 * soft keyboard for it, letting a whole form row act as a tap target for its field.
 */
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Support.Droid.Features.TimeTracking.JobAndTask
{
    internal class JobTaskAddOnClickListener : OnClickListener
    {
        public JobTaskAddOnClickListener(EditText editText, FragmentActivity activity) : base(v =>
        {
            editText.RequestFocus();
            var inputMethodManager = activity?.Application?.GetSystemService(Context.InputMethodService) as
                InputMethodManager;
            inputMethodManager.ShowSoftInput(editText, ShowFlags.Implicit);
        })
        {
        }
    }
}
