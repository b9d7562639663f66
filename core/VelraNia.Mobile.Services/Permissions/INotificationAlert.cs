/*
 * Exposes a single observable of boolean values for notification alerts.
 */
using System;

namespace VelraNia.Mobile.Services.Permissions
{
    public interface INotificationAlert
    {
        IObservable<bool> NotificationAlertObs { get; }
    }
}
