/*
 * Contract for an announcement screen. It streams skip and announcement taps, takes its image as
 * an FFImageLoading TaskParameter, shows skip on request and navigates back.
 */
using System;
using FFImageLoading.Work;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.TimeClock
{
    public interface IAnnouncementView : IView
    {
        IObservable<object> SkipButtonTapped { get; }

        IObservable<object> AnnouncementTapped { get; }

        void SetupSkip(bool showSkip);

        void SetupAnnoucementImage(TaskParameter image);

        void NavigateBack();
    }
}
