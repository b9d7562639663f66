using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
    public enum TimelineDataItemType
    {
        ClockIn,
        ClockOut,
        StartBreak,
        EndBreak,
        Switch,
        GpsTrakGroup
    }

    public interface ITimelineView : IView
    {
        IObservable<TimelineDataItem> ItemTapped { get; }

        IObservable<GpsTrakItem> GpsTrakItemTapped { get; }

        IObservable<TimelineDataItem> GpsTrakSectionTapped { get; }

        IObservable<object> BackTapped { get; }

        IObservable<object> HIMLTTapped { get; }

        IObservable<bool> MapReady { get; }

        void SelectFirstItem();

        void ShowLocationMissingView();

        void SetLocationOnMap(ClockEventLocation location);

        void DrawPathLine(TimelineDataItem sectionItem);

        void LoadData(IReadOnlyCollection<TimelineJobItem> data);

        void ShowLoading();

        void HideLoading();

        void PopView();

        void PushHIMLTView();
    }
}
