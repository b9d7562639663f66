/*
 * Declares shared tab state for quote communication: a current tab and tab id that callers set,
 * plus an observable of tapped tab numbers.
 */
using System;

namespace VelraNia.Mobile.Services
{
    public interface IQuoteCommunicationTabService
    {
        IObservable<int> TabTapped { get; }

        int CurrentTab { get; }

        int CurrentTabId { get; }

        void SetCurrentTab(int currentTab);
        
        void SetCurrentTabId(int currentTabId);
    }
}
