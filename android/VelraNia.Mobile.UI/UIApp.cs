/*
 * Listens on the application message dispatcher for unauthorized messages and responds by asking
 * the main activity to show the login screen.
 */
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using System;
using System.Reactive.Linq;

namespace VelraNia.Mobile.UI
{
    public class UIApp
    {
        private readonly IDialogsFactory _dialogsFactory;

        public UIApp(IDialogsFactory dialogsFactory, ApplicationMessageDispatcher messageDispatch)
        {
            _dialogsFactory = dialogsFactory;

            // Throttle forwards a message only after one second with no newer one, so a burst of
            // unauthorized messages opens the login screen once.
            messageDispatch.OfType<UnauthorizedMessage>()
                .Throttle(TimeSpan.FromSeconds(1))
                .Subscribe(OnUnauthorized);
        }

        private void OnUnauthorized(UnauthorizedMessage message)
        {
            (_dialogsFactory.GetDialogs() as Droid.MainActivity)?.ShowLogin(true);
        }
    }
}
