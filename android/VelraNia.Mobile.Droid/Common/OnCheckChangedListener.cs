/*
 * Adapts a C# delegate to the CompoundButton checked-change callback, passing on the button and
 * its new checked state. A null delegate makes the callback do nothing.
 */
using System;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Common
{
    public class OnCheckChangedListener : Java.Lang.Object, CompoundButton.IOnCheckedChangeListener
    {
        readonly Action<CompoundButton, bool> _action;

        public OnCheckChangedListener(Action<CompoundButton, bool> action)
        {
            _action = action;
        }

        void CompoundButton.IOnCheckedChangeListener.OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            _action?.Invoke(buttonView, isChecked);
        }
    }
}
