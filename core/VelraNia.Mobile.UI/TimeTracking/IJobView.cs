/*
 * Job picking screen: the shared job-and-task view plus a stream of selected jobs.
 */
using System;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public interface IJobView : IJobAndTaskView, IView
    {
        IObservable<Job> JobSelected { get; }
    }
}
