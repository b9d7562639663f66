/*
 * Defines the sync states and the contract of the time tracking container, which holds child views
 * by tag through IContainingView. It streams search, job and task picks, location-off, sync,
 * timeline and GPS primer retry taps. It offers Push methods for child screens, most taking a
 * parameters object, plus PopView and PopToRoot.
 */
using System;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.TimeTracking.ClockIn;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.LocationOff;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;


namespace VelraNia.Mobile.UI.TimeTracking.TimeContainer.View
{
    public enum SyncStatus
    {
        Unsynced,
        Synced,
        Syncing,
        /// <summary>
        /// Unsync is an alias of Unsynced, value 0. Because 0 is also default(SyncStatus), an unset
        /// status reads as Unsynced.
        /// </summary>
        Unsync = Unsynced
    }
    public interface ITimeContainerView : ITaggedView, IView, IContainingView
    {
        IObservable<object> SearchPressed { get; }

        IObservable<Domain.Job> OnJobSelected { get; }

        IObservable<Domain.TaskCode> OnTaskSelected { get; }

        IObservable<object> OnLocationOffPressed { get; }

        IObservable<object> SyncBtnTapped { get; }

        IObservable<object> TimelineBtnTapped { get; }

        IObservable<object> GpsPrimerRetryBtnTapped { get; }

        void ShowGpsPrimerContainer(bool show);

        /// <summary>
        /// The three flags are independent, so the caller decides whether obtaining, retry and
        /// success show alone or together.
        /// </summary>
        void ToggleGpsPrimerViews(bool showObtaining, bool showRetry, bool showSuccess);

        void ShowNetworkLocationOffView(bool show);

        void PushNetworkLocationOffView(NetworkLocationOffViewParams networkLocationOffViewParams);

        void ShowSyncIndicatorView(bool show);

        void PushSyncIndicatorView(SyncStatus syncStatus, string statusText);

        void PushClockInView(ClockInViewParams paramz);

        void PushJobSearchView(JobSearchViewParams param);

        void PushJobCustomerContainerView(JobCustomerContainerViewParam paramz);

        void PushCustomerDetailsView(CustomerDetailsViewParam paramz);

        void PushJobPickerView();

        void PushPermissionPrimer(PermissionDetailsParams paramz);

        void PushTaskPickerView(TaskPickerParams param);

        void PushTimeLineView();

        void PushTimeClockView(TimeClockViewParams viewParams);

        void PushJobDetails(JobDetailsViewParams paramz);

        void ShowLocationSettingsDialog(string title, string message, string okText, string cancelText);

        void PopToRoot();

        void ShowWarning(string errorHeader, string errorBody);

        void ShowSyncBtn(bool show);

        void ShowStatusText(string status);

        void ShowStatusimage(SyncStatus syncStatus);

        /// <summary>
        /// The null default applies only to calls typed as this interface.
        /// </summary>
        void ShowLoading(string msg = null);

        void HideLoading();

        void PushHelpView();

        void PopView();
        void ShowAnnouncement();
    }
}
