/*
 * Implements IDialogs with calls that return at once and show nothing. Callers that await a dialog
 * get fixed outcomes: confirmations resolve to false, action sheets resolve to the cancel text,
 * and toasts return a handle whose disposal has no effect.
 */
namespace VelraNia.Mobile.Helpers
{
	using System;
	using System.Threading.Tasks;
	using Extensions;
	using Interfaces;
	using UI;

	public class DefaultDialogs : IDialogs
	{
		public void Alert(string message, string title = null, string buttonText = null)
		{
			buttonText = buttonText ?? LocalizedStrings.Ok;
		}

		public Task AlertAsync(string message, string title = null, string okText = null)
		{
			okText = okText ?? LocalizedStrings.Ok;

			return Task.FromResult(0);
		}

		/// <summary>
		/// Always resolves to false, as if the user declined.
		/// </summary>
		public Task<bool> Confirm(string title, string message, string confirmBtn = null, string cancelBtn = null)
		{
			confirmBtn = confirmBtn ?? LocalizedStrings.Ok;
			cancelBtn = cancelBtn ?? LocalizedStrings.Cancel;

			return Task.FromResult(false);
		}

		public void ShowSuccess(string message, int timeout = 1000)
		{
		}

		public void ShowLoading(string message = null)
		{
		}

		public void HideLoading()
		{
		}

		/// <summary>
		/// The returned disposable runs an empty action, so disposing it has no effect.
		/// </summary>
		public IDisposable Toast(string message, TimeSpan? dismiss = null)
		{
			return new DisposableAction(() => { });
		}

		public IDisposable Toast(string message, string actionText, Action action, TimeSpan? dismiss = null)
		{
			return new DisposableAction(() => { });
		}

		/// <summary>
		/// Resolves to the given cancel text, or the localized Cancel when none is given, as if the
		/// sheet were dismissed.
		/// </summary>
		public Task<string> ActionSheet(string title, string cancelText = null, params string[] options)
		{
			cancelText = cancelText ?? LocalizedStrings.Cancel;

			return Task.FromResult(cancelText);
		}
	}
}
