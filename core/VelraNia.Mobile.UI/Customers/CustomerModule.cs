/*
 * Registers Autofac factories for the customer screens: details, contact details, customer picker,
 * add/edit contact, add/edit customer and the contacts list. It also defines the customer picker's
 * item, parameter and driver types. Each factory resolves its services, takes any resolve-time
 * argument by type, and registers the driver as its base driver type with external ownership, so
 * the container does not dispose it. Picker items are either a button row or a customer row.
 * Search keeps button rows and matches customer rows by name, ignoring case. The picker driver
 * applies the parameter's search and add-button flags and logs a view event before handing over to
 * the base driver.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI.Helpers;
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.Customers
{
    public class CustomerModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The caller must supply a CustomerDetailsViewParam when resolving this driver.
            builder.Register((ctx, paramz) =>
            {
                var param = paramz.TypedAs<CustomerDetailsViewParam>();
                var view = ctx.Resolve<ICustomerDetails>();
                var customersService = ctx.Resolve<ICustomerService>();
                var geocoder = ctx.Resolve<IGeocoder>();
                var reportingService = ctx.Resolve<IReportingService>();
                var navService = ctx.Resolve<INavigationService>();
                var commentService = ctx.Resolve<ICommentService>();
                // Resolving Func<User> yields a factory, so the driver resolves User each time it
                // calls it rather than capturing one user at construction.
                var currentUser = ctx.Resolve<Func<User>>();
                var attachmentService = ctx.Resolve<IAttachmentServiceV2>();
                var communicationTabService = ctx.Resolve<ICommunicationTabService>();
                var clock = ctx.Resolve<ITimeClock>();
                var attestationHelper = ctx.Resolve<IAttestationHelper>();
                var emplService = ctx.Resolve<IEmployeeService>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var viewFactory = ctx.Resolve<IViewFactory>();
                var pushObjectEventNotification = ctx.Resolve<IPushObjectEventNotification>();
                return new CustomerDetailsViewDriver(
                    param, view, customersService, geocoder, reportingService, navService,
                    commentService, currentUser, attachmentService, communicationTabService,
                    attestationHelper, clock, emplService, networkStatus, viewFactory, pushObjectEventNotification);
            }).As<ViewDriver<ICustomerDetails>>().ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                // The contact's local id arrives as a plain int parameter, so the resolving code
                // must pass an int-typed argument.
                var contactLocalId = paramz.TypedAs<int>();
                var view = ctx.Resolve<IContactDetails>();
                var customerService = ctx.Resolve<ICustomerService>();
                var emplService = ctx.Resolve<IEmployeeService>();
                return new ContactDetailsViewDriver(contactLocalId, view, customerService, emplService);
            }).As<ViewDriver<IContactDetails>>().ExternallyOwned();

            // Registered under PickerViewDriverBase rather than ViewDriver, so callers must
            // resolve it by that picker base type with the CustomerPickerItem argument.
            builder.Register((ctx, paramz) =>
            {

                var view = ctx.Resolve<ICustomerPickerView>();
                var param = paramz.TypedAs<CustomerPickerParam>();
                var reportingService = ctx.Resolve<IReportingService>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var pushObjectEventNotification = ctx.Resolve<IPushObjectEventNotification>();
                return new CustomerPickerViewDriver(view,reportingService,  networkStatus, param, pushObjectEventNotification);
            }).As<PickerViewDriverBase<ICustomerPickerView, CustomerPickerItem>>().ExternallyOwned();

            builder.Register((ctx, paramz) =>
            {
                var param = paramz.TypedAs<AddEditContactViewParam>();
                var customersService = ctx.Resolve<ICustomerService>();
                var reportingService = ctx.Resolve<IReportingService>();
                var view = ctx.Resolve<IAddEditContact>();
                return new AddEditContactViewDriver(param, view, customersService, reportingService);
            }).As<ViewDriver<IAddEditContact>>().ExternallyOwned();

            // The AddEditCustomerViewParam passed here is the same object the driver changes in
            // place on create and on save.
            builder.Register((ctx, paramz) =>
            {
                var param = paramz.TypedAs<AddEditCustomerViewParam>();
                var customersService = ctx.Resolve<ICustomerService>();
                var reportingService = ctx.Resolve<IReportingService>();
                var view = ctx.Resolve<IAddEditCustomerView>();
                var recentActivityService = ctx.Resolve<IRecentActivityService>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                return new AddEditCustomerViewDriver(param, view, customersService, reportingService,
                    recentActivityService, networkStatus);
            }).As<ViewDriver<IAddEditCustomerView>>().ExternallyOwned();

            // As with the customer picker, the contacts list is registered under its picker base
            // type.
            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IContactsListView>();
                var reportingService = ctx.Resolve<IReportingService>();
                var param = paramz.TypedAs<ContactListViewParam>();
                var pushObjectEventNotification = ctx.Resolve<IPushObjectEventNotification>();
                return new ContactsListViewDriver(param, view, reportingService, pushObjectEventNotification);
            }).As<PickerViewDriverBase<IContactsListView, ContactPickerItem>>().ExternallyOwned();
        }
    }

    /// <summary>
    /// Provides the UI PickerView with a simple collection of data representing the Customers
    /// </summary>
    public class CustomerPickerItem : ISearchable<CustomerPickerItem> {
        /// <summary>
        /// Backs PickerType; fixed at construction and never changed afterwards.
        /// </summary>
        private readonly PickerType _pickerType;
        public Customer Customer { get; }
        public string CustomerName { get; }
        public PickerSectionType SectionType { get; }
        public PickerDataItemType ItemType { get; }
        /// <summary>
        /// Settable after construction, unlike the other properties; starts visible.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Builds the button row: it has no Customer or CustomerName, and its picker type is always
        /// CustomerSearch.
        /// </summary>
        public CustomerPickerItem(PickerSectionType sectionType)
        {
            SectionType = sectionType;
            ItemType = PickerDataItemType.Button;
            _pickerType = PickerType.CustomerSearch;
        }

        /// <summary>
        /// Builds a row for one customer, using the display name given by the caller and the
        /// caller's picker type.
        /// </summary>
        public CustomerPickerItem(Customer customer, string customerName, PickerSectionType sectionType,
            PickerType pickerType)
        {
            Customer = customer;
            CustomerName = customerName;
            SectionType = sectionType;
            ItemType = PickerDataItemType.Customer;
            _pickerType = pickerType;
        }

        PickerSectionType ISearchable<CustomerPickerItem>.SectionType => SectionType;

        public PickerType PickerType => _pickerType;

        /// <summary>
        /// Button rows always match, so they stay in the list during a search. Customer rows match
        /// when the name contains the term, ignoring case; for example, "ann" matches "Joanna".
        /// </summary>
        bool ISearchable<CustomerPickerItem>.IsMatch(string searchTerm)
        {
            if (ItemType == PickerDataItemType.Button)
            {
                return true;
            }
            return CustomerName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only the All and RecentlyViewed sections have titles; every other section type gets an
        /// empty title.
        /// </summary>
        string ISearchable<CustomerPickerItem>.SectionTitle {
            get
            {
                switch (SectionType)
                {
                    case PickerSectionType.All:
                        return LocalizedStrings.AllCustomers;
                    case PickerSectionType.RecentlyViewed:
                        return LocalizedStrings.RecentlyViewedCustomers;

                }

                return string.Empty;
            }

        }
    }

    /// <summary>
    /// Determines how the list of <see cref="CustomerPickerItem"/> should be populated and what the view params should be
    /// </summary>
    public class CustomerPickerParam : PickerParamsBase<CustomerPickerItem>
    {
        /// <summary>
        /// Both flags are read by CustomerPickerViewDriver each time the view appears.
        /// </summary>
        public bool ShowSearch { get;  }
        public bool ShowAddButton { get; }

        /// <summary>
        /// The data, selection, search and refresh callbacks go straight to the base. The picker
        /// type defaults to CustomerPicker and the initial search text defaults to null.
        /// </summary>
        public CustomerPickerParam(Func<System.Threading.Tasks.Task<IEnumerable<CustomerPickerItem>>> getData,
            Action<CustomerPickerItem> itemSelected,
            Action<string> searchTextChanged,Func<System.Threading.Tasks.Task<bool>> dataRefreshed, bool showSearch,
            bool showAddButton,string initialSearchText = null,PickerType pickerType = PickerType.CustomerPicker) : base(getData,
            itemSelected, searchTextChanged, dataRefreshed,pickerType,initialSearchText)
        {
            ShowSearch = showSearch;
            ShowAddButton = showAddButton;
        }
    }

    /// <summary>
    /// View driver for <see cref="ICustomerPickerView"/>
    /// </summary>
    public class CustomerPickerViewDriver : PickerViewDriverBase<ICustomerPickerView, CustomerPickerItem>
    {
        private readonly CustomerPickerParam _viewParams;
        private readonly IReportingService _reportingService;

        /// <summary>
        /// The loading and no-match messages for customers are passed to the base, which uses the
        /// same params object kept here.
        /// </summary>
        public CustomerPickerViewDriver(ICustomerPickerView view, IReportingService reportingService, INetworkStatus networkStatus,CustomerPickerParam paramz,IPushObjectEventNotification pushObjectEventNotification) : base(view, reportingService,paramz,
            networkStatus,LocalizedStrings.LoadingCustomers,LocalizedStrings.NoMatchingCustomers,pushObjectEventNotification)
        {
            _viewParams = paramz;
            _reportingService = reportingService;
        }

        /// <summary>
        /// The search box and add button are set from the params and a view event is logged on
        /// every appearance. All of this happens before the base appearance logic runs.
        /// </summary>
        protected override void OnViewAppeared(ICustomerPickerView view)
        {
            
            view.ShowSearch(_viewParams.ShowSearch);
            view.ShowAddCustomerButton(_viewParams.ShowAddButton);
            
            
            _reportingService.Event("Customer List Viewed");

            base.OnViewAppeared(view);
        }
    }
}
