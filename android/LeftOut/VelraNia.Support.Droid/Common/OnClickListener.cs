/*
 * Adapts a C# delegate to Android's click listener, passing the clicked view to the action.
 */
using Android.Views;

namespace VelraNia.Support.Droid.Common
{
    public class OnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        readonly System.Action<View> _action;

        public OnClickListener(System.Action<View> action)
        {
            _action = action;
        }

        public void OnClick(View v)
        {
            _action(v);
        }
    }
}
