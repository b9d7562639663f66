using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    /// <summary>
    /// Values reported through IOnControlSelected.
    /// </summary>
    public enum ControlStatus
    {
        SelectHours,
        SendRequest,
        Notes,
        Confirm
    }

    public enum RequestDurationType
    {
        FullDays,
        PartialDays
    }

    /// <summary>
    /// Implemented by the owner of the details footer. The footer keeps only a weak reference to
    /// it.
    /// </summary>
    public interface IOnCancelTappedListener
    {
        void OnCancelTapped();
    }

    public interface IOnControlSelected
    {
        void OnControlSelected(ControlStatus controlStatus);
    }

    public interface IOnNotesChanged
    {
        void OnNotesChanged(string notes);
    }

    public interface IOnRequestHeaderSelection
    {
        void OnRequestDurationSelected(RequestDurationType requestDurationType);

        void OnFromDateSet(DateTime fromDate);

        void OnToDateSet(DateTime toDate);
    }

    /// <summary>
    /// Receives the whole list of day items at once, not one day at a time.
    /// </summary>
    public interface IOnDaysItemHandler
    {
        void OnDaysAdded(List<TimeOffSelectHoursAdapter.ItemDay> days);
    }
}
