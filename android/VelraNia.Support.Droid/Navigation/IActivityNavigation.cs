/*
 * Contract for navigation at activity level: a fragment stack with push, pop and root changes, the
 * main toolbar and back-press handling, notification state, and entry into login or kiosk mode.
 */
using System;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

namespace VelraNia.Support.Droid.Navigation
{
	public interface IActivityNavigation
	{
		void SetNotificationState(bool state);

		void RestoreMainToolbarNavHandler();

		Toolbar MainToolbar { get; }

		Action<bool> BackNavInterceptor { get; set; }

		IObservable<object> BackPressListener { get; }

		void Push(Fragment fragment, string tag, string title);

		/// <summary>
		/// With no argument, a single fragment is popped.
		/// </summary>
		void Pop(int count = 1);

		void PopToRoot();

		void ShowLogin(bool exprired = false);

		void BeginKiosk();

		void SetRoot(IMenuItem menuItem);
	}
}
