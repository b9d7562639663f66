/*
 * Contract for a job details screen, driven through settable properties for job text, address and
 * attachments and for stepping through geocoded locations by index. The job load and the location
 * lookup each report back through one success method and one failure method.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Views
{
    public interface IJobDetailsView : IView
    {
        Boolean HasJobAddress { get; set; }
        Boolean HasMultipleResults { get; set; }
        Boolean ShouldShowPreviousLocationButton { get; set; }
        Boolean ShouldShowNexLocationButton { get; set; }
        Int32 CurrentLocationIndex { get; set; }
        String CurrentLocation { get; set; }
        String JobName { get; set; }
        String JobNumber { get; set; }
        String Street { get; set; }
        String CityStateZip { get; set; }
        String JobDescription { get; set; }
        IEnumerable<AttachmentModel> Attachments { get; set; }
        void OnJobFinishedLoading(Job job);
        void OnJobFailedToLoad();
        void OnLocationsLoaded(IEnumerable<GeocodeResult> results);
        void OnLocationsFailedToLoad();
    }
}
