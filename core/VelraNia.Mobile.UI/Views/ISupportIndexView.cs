/*
 * Contract for a support screen. Chat, email and phone taps are streamed, the phone number and
 * email are readable and writable properties, and working hours arrive as a title plus a
 * string-to-string dictionary.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Views
{
    public interface ISupportIndexView : IView
    {
        IObservable<object> LaunchChatTapped { get; }

        IObservable<object> EmailTapped { get; }

        IObservable<object> PhoneTapped { get; }

        string SupportPhoneNumber { get; set; }

        string SupportEmail { get; set; }

        void ShowOpenAttemptFailed(string message);

        void OnSetWorkingHours(string hoursTitle, IDictionary<string,string> workingHours);

        void OnSetIsOpen(bool isOpen, string message);
    }
}
