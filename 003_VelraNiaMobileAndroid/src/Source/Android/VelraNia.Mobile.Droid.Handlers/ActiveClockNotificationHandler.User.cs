using System;
using System.Reactive.Linq;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Droid.Handlers
{
	public partial class ActiveClockNotificationHandler
	{
		private void OnUserChanged((Employee emp, bool isEnabled) user)
		{
			_stateSub?.Dispose();
			_stateSub = null;

			if (user.emp == null || !user.isEnabled)
			{
				StopNotification();
				return;
			}

			_stateSub = _timeClock.ContextEvent
				.Select(package => package.Context?[user.emp.EmployeeId])
				.Where(state => state != null)
				.Subscribe(OnUserStateChanged);
		}
	}
}
