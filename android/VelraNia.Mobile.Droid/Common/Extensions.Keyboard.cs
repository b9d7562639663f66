using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;

namespace VelraNia.Mobile.Droid.Common
{
	public static partial class Extensions
	{
		/// <summary>
		/// Focus comes first so the soft input has a target. A null activity leaves only the focus
		/// change.
		/// </summary>
		public static void ShowKeyboard(this View view, Activity activity)
		{
			view.RequestFocus();
			var inputMethodManager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
			inputMethodManager?.ShowSoftInput(view, ShowFlags.Implicit);
		}
	}
}
