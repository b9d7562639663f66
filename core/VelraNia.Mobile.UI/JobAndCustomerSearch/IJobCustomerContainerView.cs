/*
 * Tabbed container for searching jobs, customers or both. It emits the tapped tab index, is told
 * which search view to push (each with its own parameter type), and shows or hides loading.
 */
using System;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public interface IJobCustomerContainerView : IView
    {
        public IObservable<int> TabTapped { get; }

        void PushJobSearchView(JobSearchViewParams paramz);

        void PushJobCustomerSearchView(JobCustomerSearchViewParam paramz);

        void PushCustomerSearchView(CustomerPickerParam paramz);

        void ShowLoading();

        void HideLoading();
    }
}
