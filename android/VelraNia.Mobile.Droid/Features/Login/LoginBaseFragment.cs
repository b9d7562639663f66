using Android.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.Login
{
	/// <summary>
	/// A step of the login shown by <see cref="LoginActivity"/>: the progress and message dialogs the steps share.
	/// </summary>
	public abstract class LoginBaseFragment : Fragment
	{
		private ProgressDialog _progress;

		protected LoginActivity LoginActivity => Activity as LoginActivity;

		#region Helpers

		/// <summary>
		/// Any earlier dialog is dismissed first, so only one progress dialog is ever held and can
		/// be hidden.
		/// </summary>
		protected void ShowProgress(int messageId)
		{
			HideProgress();
			_progress = Dialogs.IndeterminateProgress(Context, GetString(messageId));
			_progress.Show();
		}

		protected void HideProgress()
		{
			_progress?.Dismiss();
			_progress = null;
		}

		protected void ShowMessage(string message)
		{
			Dialogs.SimpleAlert(Context, null, message).Show();
		}

		protected void ShowError(string message)
		{
			// A null message falls back to the generic error text.
			Dialogs.ErrorAlert(Context, message ?? LocalizedStrings.SorryButAnErrorHasOccurred).Show();
		}

		#endregion
	}
}
