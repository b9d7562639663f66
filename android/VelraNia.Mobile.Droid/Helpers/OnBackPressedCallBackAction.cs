/*
 * Adapts a plain delegate to AndroidX's back-press callback so that each handled back press runs
 * the action. The one-argument constructor creates the callback already enabled.
 */
using System;
using AndroidX.Activity;

namespace VelraNia.Mobile.Droid.Helpers
{
    public class OnBackPressedCallBackAction : OnBackPressedCallback
    {
        private readonly Action _action;

        public OnBackPressedCallBackAction(Action action) : this(true, action)
        {
        }

        public OnBackPressedCallBackAction(bool enabled, Action action) : base(enabled)
        {
            _action = action;
        }

        public override void HandleOnBackPressed()
        {
            _action.Invoke();
        }
    }
}
