/*
 * Shared contract for an add screen for jobs or tasks; T is the payload the save stream carries,
 * as JobModel is for IJobAddView.
 */
using System;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public interface IJobTaskAddView<T> : IView
    {
        public IObservable<object> CancelTapped { get; }

        public IObservable<T> SaveTapped { get; }

        public IObservable<string> NameTextChanged { get; }

        void ShowSaveButton(bool show);

        void PopView();

        void ShowMessage(string message);

        /// <summary>
        /// The message defaults to null.
        /// </summary>
        void ShowLoading(string message = null);

        void HideLoading();
    }
}
