namespace VelraNia.Mobile.Helpers
{
	using System;

	/// <summary>
	/// Runs the action once when disposed.
	/// </summary>
	public class DisposableAction : IDisposable
	{
		private Action _action;

		public DisposableAction(Action action)
		{
			_action = action;
		}

		public void Dispose()
		{
			_action?.Invoke();
			// Clearing the action makes a second Dispose do nothing.
			_action = null;
		}
	}
}
