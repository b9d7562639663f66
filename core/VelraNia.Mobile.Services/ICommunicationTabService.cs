using System;

namespace VelraNia.Mobile.Services
{
    public interface ICommunicationTabService
    {
        IObservable<int> TabTapped { get; }
        int CurrentTab { get; }
        int CurrentTabId { get; }
        int? CommentIdScroll { get; set; }

        void SetCurrentTab(int currentTab);
        void SetCurrentTabId(int currentTabId);
    }
}
