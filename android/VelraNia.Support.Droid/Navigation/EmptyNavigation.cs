using System;
using System.Reactive.Subjects;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

namespace VelraNia.Support.Droid.Navigation
{
    /// <summary>
    /// This will be used when the application has manually killed itself.  It's that or it will have restored an activity with no type passed to it via its extra's bundle on the intent
    /// which will cause and exception when the `MainActivity` class tries to cast it to `MainActvity` resulting in a hard crash.
    /// </summary>
    public class EmptyNavigation : IActivityNavigation
    {
        public void BeginKiosk()
        {
        }

        /// <summary>
        /// Callers get null here, not a toolbar.
        /// </summary>
        public Toolbar MainToolbar => null;

        public void Pop(int count = 1)
        {
        }

        public void PopToRoot()
        {
        }

        public void Push(Fragment fragment, string tag, string title)
        {
        }

        public void RestoreMainToolbarNavHandler()
        {
        }

        public void SetNotificationState(bool state)
        {
        }

        public Action<bool> BackNavInterceptor { get; set; }
        /// <summary>
        /// Each read returns a new subject that nothing emits to, so subscribers never see a back
        /// press.
        /// </summary>
        public IObservable<object> BackPressListener => new Subject<object>();

        public void SetRoot(IMenuItem menuItem)
        {
        }

        public void ShowLogin(bool exprired = false)
        {
        }
    }
}
