/*
 * Contract for the job details screen, the widest view here. It streams back, edit, geofence info,
 * navigation, clock action, follow, customer, create quote and stage menu taps. It also streams
 * map readiness, permission and location-enabled results, a selected GeocodeResult and a selected
 * JobStage. The driving code sets up the map, loads locations and stages, and fills job name,
 * number, description, stage, color, address and customer. It swaps between the clock-in and
 * switch buttons, draws the geofence overlay, and navigates to the task picker, customer details,
 * edit job, customer picker and communication screens.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.Views;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.TimeTracking.JobDetails
{
    public interface IJobDetailsIndexView : IView
    {
        public IObservable<object> BackTapped { get; }

        public IObservable<object> EditTapped { get; }

        public IObservable<object> GeoFenceInfoTapped { get; }

        public IObservable<object> NavigationTapped { get; }

        public IObservable<object> ClockActionTapped { get; }

        public IObservable<GeocodeResult> LocationSelected { get; }

        public IObservable<bool> MapReady { get; }

        public IObservable<bool> PermissionResult { get; }

        public IObservable<bool> LocationEnabled { get; }

        public IObservable<object> UpdateStageMenuTapped { get; }

        public IObservable<JobStage> StageSelected { get; }

        public IObservable<object> FollowTapped { get; }

        public IObservable<object> CustomerTapped { get; }

        public IObservable<object> CreateQuoteTapped { get; }

        void SetupMap();

        void ShowLocationSettingsDialog(string title, string message, string okText, string cancelText);

        void CheckLocationPermissions();

        void ShowPermissionDetails();

        void LoadLocations(IEnumerable<GeocodeResult> geocodeResultList);

        void ShowUpdateStageMenuItem(bool show);

        /// <summary>
        /// currentStage defaults to null when none is passed.
        /// </summary>
        void LoadStages(IEnumerable<JobStage> stages, JobStage currentStage = null);

        void SetAddress(string address);

        void SetJobDescription(string jobDescription);

        void SetJobStage(string jobStage);

        void SetJobName(string jobName);

        void SetJobNumber(string jobNumber);

        /// <summary>
        /// Neither this nor ShowSwitchButton takes a flag, so the caller picks one of the two for
        /// each state.
        /// </summary>
        void ShowClockInButton();

        void ShowSwitchButton();

        void ShowLoading(string message = null);

        void HideLoading();

        /// <summary>
        /// The body comes first, then the title, then the action text.
        /// </summary>
        void ShowWarning(string body, string title, string actionString);

        void PopToRoot();

        void PopView();

        void SetJobColor(string color);

        void ShowTaskPicker(TaskPickerParams paramz);

        /// <summary>
        /// This overload takes the header first and the body second, a different order from the
        /// three-argument form.
        /// </summary>
        void ShowWarning(string errorHeader, string errorBody);

        /// <summary>
        /// Returns a bool; commentId and customerId are nullable and can be passed as null.
        /// </summary>
        bool ShowCommunication(int jobId, int? commentId, int? customerId);

        void UpdateFollowText(string followText);

        void ShowCreateQuoteOption(bool show);

        void ShowConfirmationMessage(string message);

        void SetCustomerDetails(CustomerType customerType, string customerName, bool showBorder);

        void ShowCustomerDetials(CustomerDetailsViewParam paramz);

        void ShowGpsGeoFenceInfo();

        void ShowGpsGeoFenceButton(bool show);

        void ShowUserLocation(bool show);

        void ShowGpsGeoFenceMapOverlay(Geofence geofence);

        void ShowEditJob(JobTaskAddViewParam paramz);

        void ShowEditMenuItem(bool show);

        void PresentCustomerPicker(CustomerPickerParam paramz);

        void NavigateToView(IView view, string tag, string title);
    }
}
