/*
 * Adapts a delegate to NumberPicker value changes, passing the picker and then the old and new
 * values in that order. A null delegate is skipped.
 */
using System;
using Android.Widget;

namespace VelraNia.Mobile.Droid.Common
{
    public class OnNumberPickerValueChangedListener : Java.Lang.Object, NumberPicker.IOnValueChangeListener
    {
        readonly Action<NumberPicker, int, int> _action;

        public OnNumberPickerValueChangedListener(Action<NumberPicker, int, int> action)
        {
            _action = action;
        }

        public void OnValueChange(NumberPicker picker, int oldVal, int newVal)
        {
            _action?.Invoke(picker, oldVal, newVal);
        }
    }
}
