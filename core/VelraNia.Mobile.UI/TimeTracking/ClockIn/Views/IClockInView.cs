/*
 * Clock-in screen contract. It emits clock-in, help and timeline taps and a location permission
 * result. It takes today's total text, timeline button visibility, and a permission check driven
 * by two requirement flags.
 */
using System;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.ClockIn.Views
{
    public interface IClockInView : IView
    {
        public IObservable<object> ClockInPressed { get; }

        public IObservable<object> OnHelpTextTapped { get; }

        public IObservable<bool> LocationPermissionStatus { get; }

        public IObservable<object> OnTimelineBtnTapped { get; }

        void ShowTodaysTotal(bool enable, string text);

        void ShowTimelinebutton(bool show);

        void CheckLocationPermission(bool clockInLocRequired, bool gpsTrakLocRequired);
    }
}
