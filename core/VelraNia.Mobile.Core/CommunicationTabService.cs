/*
 * Shared state for communication tabs: the current tab index, a tab id and an optional comment id
 * to scroll to. TabTapped announces changes, and both setters emit the current tab index, so
 * subscribers are notified even when only the id changes.
 */
using VelraNia.Mobile.Services;
using System;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Core
{
    public class CommunicationTabService : ICommunicationTabService, IQuoteCommunicationTabService
    {
        /// <summary>
        /// This is a plain Subject, so late subscribers don't receive earlier tab values.
        /// </summary>
        private readonly Subject<int> _tabTappedSub;
        private int _currentTab;
        private int _currentTabId;
        private int? _commentIdScroll;

        public IObservable<int> TabTapped => _tabTappedSub;

        public int CurrentTab => _currentTab;
        public int CurrentTabId => _currentTabId;
        public int? CommentIdScroll
        {
            get
            {
                return _commentIdScroll;
            }

            set
            {
                _commentIdScroll = value;
            }
        }

        public CommunicationTabService()
        {
            _currentTab = 0;
            _currentTabId = 0;
            _tabTappedSub = new Subject<int>();
            _commentIdScroll = null;
        }

        public void SetCurrentTab(int currentTab)
        {
            _currentTab = currentTab;
            _tabTappedSub.OnNext(currentTab);
        }

        public void SetCurrentTabId(int currentTabId)
        {
            _currentTabId = currentTabId;
            // Emits the tab index, not the id. For example, with tab 2 set, SetCurrentTabId(7)
            // emits 2 again.
            _tabTappedSub.OnNext(_currentTab);
        }
    }
}
