/*
 * Contract for the notifications list. The view emits refresh requests and tapped
 * NotificationDataItem values. It is given a read-only list to display, a notification flag,
 * loading and warning states, and a general navigation call.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.UI.Notification.Model;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Notification
{
    public interface INotificationView : IView
    {
        public IObservable<object> DataRefreshed { get; }

        public IObservable<NotificationDataItem> OnNotificationTapped { get; }

        void PopulateNotificationData(IReadOnlyList<NotificationDataItem> notificationDataItems);

        void UpdateNotificationFlag(bool flag);

        void StopRefreshing();

        void ShowLoading();

        void HideLoading();

        void ShowWarning(string title, string message);

        void NavigateToView(IView view, string tag, string title);
    }
}
