/*
 * Implements the notification alert contract by handing out a private Rx boolean subject as a
 * read-only observable.
 */
using System;
using VelraNia.Mobile.Services.Permissions;

namespace VelraNia.Support.Droid.Implementations
{
    public class NotificationAlert : VelraNia.Mobile.Services.Permissions.INotificationAlert
    {
        private System.Reactive.Subjects.Subject<bool> _notAlert = new System.Reactive.Subjects.Subject<bool>();

        public IObservable<bool> NotificationAlertObs => _notAlert;
    }
}
