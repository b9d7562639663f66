/*
 * Feeds a RecyclerView for the picker screens. SetData turns a flat list of searchable items into
 * a position-keyed map of header and item rows, and GetItemViewType picks a layout code for each
 * position. OnCreateViewHolder inflates the holder for that code, falling back to the adapter's
 * picker type for plain cells. OnBindViewHolder then fills the holder and wires its taps. Item
 * taps are pushed into the subject given to the constructor, add and view-more taps go to the
 * Action properties the owner sets, and every binding step runs through RunInUI so view work lands
 * on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Invoices;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Quotes;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    /// <summary>
    /// Generic over the item type. SetData fills CellItems only with HeaderItem and
    /// CellItem&lt;T&gt;, so at most one CellItem&lt;...&gt; branch in OnBindViewHolder matches for
    /// a given T. The subject cast inside that branch therefore yields the subject passed to the
    /// constructor.
    /// </summary>
    class PickerAdapterBase<T> : RecyclerView.Adapter where T : class, ISearchable<T>
    {
        /// <summary>
        /// Layout codes returned by GetItemViewType and read by OnCreateViewHolder. CellViewType
        /// and EmployeeViewType have no case in the first switch there, so they fall through to the
        /// picker-type switch.
        /// </summary>
        protected const int HeaderViewType = 0;
        protected const int CellViewType = 1;
        protected const int JobCustomerSearch_JobViewType = 2;
        protected const int JobCustomerSearch_CustomerViewType = 3;
        protected const int AddButtonsViewType = 4;
        protected const int LabelViewType = 5;
        protected const int EmployeeViewType = 6;

        /// <summary>
        /// Receives each tapped item; it is supplied by the caller, so taps reach the caller as an
        /// observable stream.
        /// </summary>
        private readonly Subject<T> _itemTappedSub;
        /// <summary>
        /// Bound to the main looper when the adapter is constructed, so actions posted from any
        /// thread run on the UI thread.
        /// </summary>
        private readonly Handler _mainUiHandler;

        private readonly IReportingService _reporting;
        private readonly PickerType _pickerType;
        /// <summary>
        /// Maps a row position to its display item. GetItemViewType and OnBindViewHolder index it
        /// directly by adapter position, so the keys must cover 0 to Count-1 with no gaps or the
        /// indexer throws.
        /// </summary>
        protected Dictionary<int, CellBase> CellItems { get; set; } = new Dictionary<int, CellBase>();
        public Action AddQuoteTapped { get; set; }
        public Action AddJobTapped { get; set; }
        public Action AddCustomerTapped { get; set; }
        /// <summary>
        /// Receives which section's view-more label was tapped, either Customer or Job.
        /// </summary>
        public Action<PickerDataItemType> ViewMoreTapped { get; set; }

        public PickerAdapterBase(Subject<T> itemTappedSub, IReportingService reporting, PickerType pickerType)
        {
            _itemTappedSub = itemTappedSub;
            _reporting = reporting;
            _pickerType = pickerType;
            _mainUiHandler = new Handler(Looper.MainLooper);
        }

        /// <summary>
        /// Builds the new rows on a worker thread and assigns CellItems only after the await. It
        /// does not notify the RecyclerView, so the caller must refresh the list once the task
        /// completes.
        /// </summary>
        public async Task SetData(IEnumerable<T> data)
        {
            if (!data.IsNullOrEmpty())
            {
                CellItems = await Task.Run(() =>
                {
                    var results = new List<CellBase>();

                    // Footer items are left out of the grouping here and appended after all
                    // sections, so they end the list whatever their SectionTitle is.
                    var grouped = data
                        .Where(a => !PickerSectionType.Footer.Equals(a.SectionType))
                        .ToSafeDictionaryOfLists(a => a.SectionTitle);

                    if (!grouped.IsNullOrEmpty())
                    {
                        foreach (var group in grouped)
                        {
                            // Only titled groups get a header row. For example, a group titled
                            // 'Recent' with two items yields Header, Cell, Cell, while an untitled
                            // group with one item yields just Cell.
                            if (!string.IsNullOrEmpty(group.Key))
                                results.Add(new HeaderItem(group.Key));

                            results.AddRange(group.Value.Select(a => new CellItem<T>(a)));
                        }
                    }

                    // Because this filters the same input again, each footer item keeps its
                    // original relative order.
                    var footerItems = data.Where(a => PickerSectionType.Footer.Equals(a.SectionType)).EmptyIfNull();

                    if (!footerItems.IsNullOrEmpty())
                        results.AddRange(footerItems.Select(a => new CellItem<T>(a)));

                    // The returned map is what GetItemViewType and OnBindViewHolder index by
                    // adapter position.
                    return results.IndexedByRow();
                });
            }
            else
            {
                // Null or empty input clears the rows rather than keeping the previous ones.
                CellItems = new Dictionary<int, CellBase>();
            }
        }

        /// <summary>
        /// Maps a position to a layout code. Headers become 0, job/customer search items are split
        /// by their ItemType, add-button rows of the customer or job search pickers become
        /// AddButtonsViewType, and everything else is a plain cell.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            // Returns -1 when there are no rows. OnCreateViewHolder has no case for -1, so such a
            // code is resolved by picker type like a plain cell.
            if (CellItems.IsNullOrEmpty())
                return -1;

            var item = CellItems[position];

            switch (item)
            {
                case HeaderItem headerItem:
                    return HeaderViewType;

                case CellItem<T> cellItem:
                    {
                        if (cellItem.Item is JobCustomerSearchItem searchItem)
                        {
                            switch (searchItem.ItemType)
                            {
                                case PickerDataItemType.Customer:
                                    return JobCustomerSearch_CustomerViewType;

                                case PickerDataItemType.Job:
                                    return JobCustomerSearch_JobViewType;

                                case PickerDataItemType.Button:
                                    return AddButtonsViewType;

                                case PickerDataItemType.Label:
                                    return LabelViewType;

                                default:
                                    // Any other ItemType on a search item throws instead of
                                    // guessing a layout.
                                    throw new NotSupportedException($"Item type {searchItem.ItemType} is not supported.");
                            }
                        }

                        // A button item counts as the add-buttons layout only when its picker type
                        // is the matching search picker. In any other picker it falls through to
                        // CellViewType.
                        if (cellItem.Item is CustomerPickerItem cp && cp.PickerType == PickerType.CustomerSearch && cp.ItemType == PickerDataItemType.Button)
                            return AddButtonsViewType;

                        if (cellItem.Item is JobPickerItem jb && jb.PickerType == PickerType.JobSearch && jb.ItemType == PickerDataItemType.Button)
                            return AddButtonsViewType;

                        return CellViewType;
                    }

                default:
                    return -1;
            }
        }

        /// <summary>
        /// Null-safe count. CellItems starts as an empty map, so this is 0 before the first
        /// SetData.
        /// </summary>
        public override int ItemCount => CellItems?.Count ?? 0;

        /// <summary>
        /// The specific layout codes are resolved first. Codes with no case in this switch
        /// (CellViewType, EmployeeViewType or -1) take their layout from the adapter's picker type
        /// instead.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            var inflater = Android.Views.LayoutInflater.From(parent.Context);

            switch (viewType)
            {
                case HeaderViewType:
                    return new HeaderViewHolder(inflater.Inflate(Resource.Layout.PickerListHeader, parent, false));

                case JobCustomerSearch_CustomerViewType:
                    return new CustomerSearchViewHolder(inflater.Inflate(Resource.Layout.CustomerSearchItem, parent, false));

                case JobCustomerSearch_JobViewType:
                    return new JobSearchViewHolder(inflater.Inflate(Resource.Layout.JobSearchCell, parent, false));

                case AddButtonsViewType:
                    return new AddJobCustomerButtonItemViewHolder(inflater.Inflate(Resource.Layout.AddJobCustomerButtonsCell, parent, false));

                case LabelViewType:
                    return new LabelItemViewHolder(inflater.Inflate(Resource.Layout.LabelItemView, parent, false));
            }

            // For example, a Task picker's CellViewType rows get the TaskCell layout.
            // JobAndCustomerSearch and CustomerSearch reuse the same search layouts as the search
            // item codes above.
            switch (_pickerType)
            {
                case PickerType.Job:
                    return new JobPickerViewHolder(inflater.Inflate(Resource.Layout.JobCell, parent, false));

                case PickerType.Task:
                    return new TaskCellViewHolder(inflater.Inflate(Resource.Layout.TaskCell, parent, false));

                case PickerType.Employee:
                    return new EmployeeCellViewHolder(inflater.Inflate(Resource.Layout.EmployeePickerItem, parent, false));
                
                case PickerType.Customer:
                    return new CustomerPickerViewHolder(inflater.Inflate(Resource.Layout.CustomerCell, parent, false));

                case PickerType.Contact:
                    return new ContactListRecyclerAdapterViewHolder(inflater.Inflate(Resource.Layout.ContactCell, parent, false));

                case PickerType.Quote:
                    return new QuoteListRecyclerAdapterViewHolder(inflater.Inflate(Resource.Layout.QuoteListCell, parent, false));

                case PickerType.Invoice:
                    return new InvoiceListRecyclerAdapterViewHolder(inflater.Inflate(Resource.Layout.InvoiceListCell, parent, false));

                case PickerType.JobAndCustomerSearch:
                    return new JobSearchViewHolder(inflater.Inflate(Resource.Layout.JobSearchCell, parent, false));

                case PickerType.CustomerSearch:
                    return new CustomerSearchViewHolder(inflater.Inflate(Resource.Layout.CustomerSearchItem, parent, false));

                default:
                    // An unresolved picker type is reported as a handled exception and then
                    // rethrown, so the list fails at once instead of showing a blank row.
                    var ex = new ArgumentException("Error in OnCreateViewHolder - could not resolve viewType.", nameof(viewType));
                    _reporting.HandledException(ex);
                    throw ex;
            }
        }

        /// <summary>
        /// Matches the row against its concrete CellItem&lt;...&gt; type, and each branch casts the
        /// holder to what OnCreateViewHolder made for that item. Click listeners are set again on
        /// every bind because holders are recycled across positions and must report the item now
        /// shown.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var cellItem = CellItems[position];

            switch (cellItem)
            {
                case HeaderItem headerItem:
                    {
                        var headerCell = viewHolder as HeaderViewHolder;

                        // Header rows only need their title text.
                        RunInUI(() => { headerCell.TitleTextView.Text = headerItem.Title; }, _mainUiHandler);
                    }

                    break;

                case CellItem<JobPickerItem> jobCellItem:
                    {
                        RunInUI(() =>
                        {
                            // Add-button rows in the job picker show the add-job button according
                            // to IsVisible. The customer button is always hidden here and gets no
                            // callback.
                            if (viewHolder is AddJobCustomerButtonItemViewHolder addJobCustomerButtonItemViewHolder)
                            {
                                addJobCustomerButtonItemViewHolder.Bind(jobCellItem.Item.IsVisible, false, AddJobTapped, null);
                                return;
                            }

                            // Holders of any other type are left untouched.
                            if (!(viewHolder is JobCellViewHolder jobCellViewHolder))
                                return;

                            // Because T is JobPickerItem in this branch, this cast yields the
                            // constructor's subject.
                            var jobTapSub = _itemTappedSub as Subject<JobPickerItem>;

                            jobCellViewHolder.ItemView.SetOnClickListener(new OnClickListener(v => jobTapSub.OnNext(jobCellItem.Item)));
                            jobCellViewHolder.Bind(jobCellItem.Item.Job);
                        }, _mainUiHandler);
                    }

                    break;

                case CellItem<TaskPickerItem> taskCellItem:
                    {
                        var taskCell = viewHolder as TaskCellViewHolder;

                        // TaskCellViewHolder.Bind receives the subject itself, so tap wiring for
                        // task rows happens inside the holder.
                        RunInUI(() => taskCell.Bind(taskCellItem.Item, _itemTappedSub as Subject<TaskPickerItem>), _mainUiHandler);
                    }

                    break;

                case CellItem<EmployeePickerItem> employeeCellItem:
                    {
                        var employeeCell = viewHolder as EmployeeCellViewHolder;

                        RunInUI(() => employeeCell.Bind(employeeCellItem.Item, _itemTappedSub as Subject<EmployeePickerItem>), _mainUiHandler);
                    }
                    break;

                case CellItem<JobCustomerSearchItem> jobCustomerCellItem:
                    {
                        // These local functions capture this row's item and section. Each listener
                        // created from them reports what is bound at this position.
                        var _jobCustomerItemTap = _itemTappedSub as Subject<JobCustomerSearchItem>;

                        void CustomerInnerTap(Android.Views.View v)
                        {
                            _jobCustomerItemTap.OnNext(jobCustomerCellItem.Item);
                        }

                        void SearchMoreTap(Android.Views.View v)
                        {
                            ViewMoreTapped?.Invoke(PickerDataItemType.Customer);
                        }

                        void SearchJobMoreTap(Android.Views.View v)
                        {
                            ViewMoreTapped?.Invoke(PickerDataItemType.Job);
                        }

                        RunInUI(() =>
                        {
                            if (viewHolder is AddJobCustomerButtonItemViewHolder addJobCustomerButtonItemViewHolder)
                            {
                                addJobCustomerButtonItemViewHolder.Bind(jobCustomerCellItem.Item.ShowAddJobButton, jobCustomerCellItem.Item.ShowAddCustomerButton, AddJobTapped, AddCustomerTapped);
                                return;
                            }

                            // A label row's section picks both its text and its target. The
                            // Customers section opens more customers, and any other section opens
                            // more jobs.
                            if (viewHolder is LabelItemViewHolder labelItemViewHolder)
                            {
                                if (jobCustomerCellItem.Item.SectionType == PickerSectionType.Customers)
                                {
                                    labelItemViewHolder.Bind(LocalizedStrings.ViewMoreCustomers);
                                    labelItemViewHolder.ItemView.SetOnClickListener(new OnClickListener(SearchMoreTap));
                                }
                                else
                                {
                                    labelItemViewHolder.Bind(LocalizedStrings.ViewMoreJobs);
                                    labelItemViewHolder.ItemView.SetOnClickListener(new OnClickListener(SearchJobMoreTap));
                                }
                            }
                            else
                            {
                                // Job and customer result rows share one tap handler that emits
                                // the whole search item. The ItemType then decides which holder
                                // cast and Bind call fill the row.
                                viewHolder.ItemView.SetOnClickListener(new OnClickListener(CustomerInnerTap));
                                if (jobCustomerCellItem.Item.ItemType == PickerDataItemType.Job)
                                {
                                    var searchJobViewHolder = viewHolder as JobSearchViewHolder;
                                    searchJobViewHolder.Bind(jobCustomerCellItem.Item.Job);
                                }
                                else if (jobCustomerCellItem.Item.ItemType == PickerDataItemType.Customer)
                                {
                                    var searchCustomerViewHolder = viewHolder as CustomerSearchViewHolder;
                                    searchCustomerViewHolder.Bind(jobCustomerCellItem.Item.Customer,
                                        jobCustomerCellItem.Item.CustomerName);
                                }
                            }
                        }, _mainUiHandler);
                    }

                    break;

                case CellItem<CustomerPickerItem> customerCellItem:
                    {
                        var customerItemTap = _itemTappedSub as Subject<CustomerPickerItem>;

                        void CustomerTapped(Android.Views.View v)
                        {
                            customerItemTap.OnNext(customerCellItem.Item);
                        }

                        RunInUI(() =>
                        {
                            if (viewHolder is AddJobCustomerButtonItemViewHolder addJobCustomerButtonItemViewHolder)
                            {
                                // Customer pickers always hide the add-job button and show
                                // add-customer according to IsVisible, with only the customer
                                // callback wired.
                                addJobCustomerButtonItemViewHolder.Bind(false, customerCellItem.Item.IsVisible, null, AddCustomerTapped);
                                return;
                            }


                            // Holders that are not a CustomerViewHolder receive no listener or
                            // data.
                            if (viewHolder is CustomerViewHolder customerCell)
                            {
                                customerCell.ItemView.SetOnClickListener(new OnClickListener(CustomerTapped));
                                customerCell.Bind(customerCellItem.Item.Customer, customerCellItem.Item.CustomerName);
                            }
                        }, _mainUiHandler);
                    }

                    break;

                case CellItem<ContactPickerItem> contactCellItem:
                    {
                        var contactItemTap = _itemTappedSub as Subject<ContactPickerItem>;

                        void ContactTapped(Android.Views.View a)
                        {
                            contactItemTap.OnNext(contactCellItem.Item);
                        }

                        RunInUI(() =>
                        {
                            var contactListRecyclerAdapterViewHolder = viewHolder as ContactListRecyclerAdapterViewHolder;
                            contactListRecyclerAdapterViewHolder.ItemView.SetOnClickListener(new OnClickListener(ContactTapped));
                            // The name is first and last name joined by one space. A null part
                            // leaves a leading or trailing space, since concatenating null gives
                            // an empty string.
                            contactListRecyclerAdapterViewHolder.ContactName.Text = contactCellItem.Item.Contact.FirstName + " " + contactCellItem.Item.Contact.LastName;

                            // Visibility is set in both branches because a recycled holder may
                            // still show a previous contact's role.
                            if (!string.IsNullOrEmpty(contactCellItem.Item.Contact.Role))
                            {
                                contactListRecyclerAdapterViewHolder.ContactRole.Visibility = Android.Views.ViewStates.Visible;
                                contactListRecyclerAdapterViewHolder.ContactRole.Text = contactCellItem.Item.Contact.Role ?? "";
                            }
                            else
                            {
                                contactListRecyclerAdapterViewHolder.ContactRole.Visibility = Android.Views.ViewStates.Gone;
                            }

                        }, _mainUiHandler);
                    }
                    break;

                case CellItem<QuotePickerItem> quoteCellItem:
                    {
                        RunInUI(() =>
                        {
                            var quoteListRecyclerAdapterViewHolder = viewHolder as QuoteListRecyclerAdapterViewHolder;
                            var quoteItemTap = _itemTappedSub as Subject<QuotePickerItem>;

                            // The listener is replaced on each bind so a recycled row emits the
                            // quote it now shows, not an earlier one.
                            quoteListRecyclerAdapterViewHolder.ItemView.SetOnClickListener(new OnClickListener(_ =>
                            {
                                quoteItemTap.OnNext(quoteCellItem.Item);
                            }));

                            quoteListRecyclerAdapterViewHolder.QuoteMessage.Text = quoteCellItem.Item.Quote.QuoteDisplayId;

                            // The customer line appears only when the item asks for it and the
                            // quote has a customer. Otherwise it is set to Gone so it takes no
                            // space.
                            if (quoteCellItem.Item.IsCustomerVisible && quoteCellItem.Item.Quote.Customer != null)
                            {
                                quoteListRecyclerAdapterViewHolder.Customer.Visibility = Android.Views.ViewStates.Visible;
                                quoteListRecyclerAdapterViewHolder.Customer.Text = quoteCellItem.Item.Quote.Customer.CustomerName;
                            }
                            else
                            {
                                quoteListRecyclerAdapterViewHolder.Customer.Visibility = Android.Views.ViewStates.Gone;
                            }

                        }, _mainUiHandler);
                    }

                    break;

                case CellItem<InvoicePickerItem> invoiceCellItem:
                    {
                        RunInUI(() =>
                        {
                            var invoiceListRecyclerAdapterViewHolder = viewHolder as InvoiceListRecyclerAdapterViewHolder;
                            var invoiceItemTap = _itemTappedSub as Subject<InvoicePickerItem>;

                            // Same per-bind listener replacement as the quote rows, emitting the
                            // invoice item currently bound.
                            invoiceListRecyclerAdapterViewHolder.ItemView.SetOnClickListener(new OnClickListener(x =>
                            {
                                invoiceItemTap.OnNext(invoiceCellItem.Item);
                            }));

                            invoiceListRecyclerAdapterViewHolder.InvoiceMessage.Text = invoiceCellItem.Item.Invoice.InvoiceDisplayId;

                            // As with quotes, the customer name shows only when both
                            // IsCustomerVisible is true and a customer exists. Otherwise the view
                            // is collapsed.
                            if (invoiceCellItem.Item.IsCustomerVisible && invoiceCellItem.Item.Invoice.Customer != null)
                            {
                                invoiceListRecyclerAdapterViewHolder.Customer.Visibility = Android.Views.ViewStates.Visible;
                                invoiceListRecyclerAdapterViewHolder.Customer.Text = invoiceCellItem.Item.Invoice.Customer.CustomerName;
                            }
                            else
                            {
                                invoiceListRecyclerAdapterViewHolder.Customer.Visibility = Android.Views.ViewStates.Gone;
                            }

                        }, _mainUiHandler);
                    }

                    break;
            }
        }

        /// <summary>
        /// Runs the action at once when already on the main looper's thread, so binding stays
        /// synchronous in the usual case. From any other thread it queues the action on the
        /// handler, and it then runs after this method has returned.
        /// </summary>
        void RunInUI(Action action, Handler handler)
        {
            if (Looper.MainLooper.Equals(Looper.MyLooper()))
            {
                action();
            }
            else
            {
                handler.Post(() => action());
            }
        }
    }

    /// <summary>
    /// Single-text row used for the view-more links. OnBindViewHolder sets both its text and its
    /// click listener.
    /// </summary>
    class LabelItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView LabelTextView { get; }

        public LabelItemViewHolder(Android.Views.View view) : base(view)
        {
            // The child view is looked up once per holder, so rebinding a recycled row needs no
            // further search.
            LabelTextView = view.FindViewById<TextView>(Resource.Id.LabelTextView);
        }

        internal void Bind(string labelText)
        {
            LabelTextView.Text = labelText;
        }
    }

    /// <summary>
    /// Row holding the add-job and add-customer buttons, whose visibility and callbacks are set on
    /// each bind.
    /// </summary>
    class AddJobCustomerButtonItemViewHolder : RecyclerView.ViewHolder
    {
        public Button AddJobButton { get; }
        public Button AddCustomerButton { get; }
        public LinearLayout Container { get; }

        public AddJobCustomerButtonItemViewHolder(Android.Views.View view) : base(view)
        {
            AddJobButton = view.FindViewById<Button>(Resource.Id.AddJobButton);
            AddCustomerButton = view.FindViewById<Button>(Resource.Id.AddCustomerButton);
            Container = view.FindViewById<LinearLayout>(Resource.Id.AddButtonsContainer);

            // The captions are set once here because they do not change between binds.
            AddJobButton.Text = LocalizedStrings.Job;
            AddCustomerButton.Text = LocalizedStrings.Customer;
        }

        public void Bind(bool showAddJob, bool showAddCustomer, Action addJobTapped, Action addCustomerTapped)
        {
            // Hidden buttons use Gone, so a single visible button takes the full space left in the
            // container.
            AddJobButton.Visibility = showAddJob ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            AddCustomerButton.Visibility = showAddCustomer ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
            // Listeners are replaced on every bind and invoke the callbacks directly, so any
            // button shown must be given a non-null action.
            AddJobButton.SetOnClickListener(new OnClickListener(v => { addJobTapped(); }));
            AddCustomerButton.SetOnClickListener(new OnClickListener(v => { addCustomerTapped(); }));
        }
    }

    /// <summary>
    /// Caches the quote row's two text views. OnBindViewHolder writes the display id into
    /// QuoteMessage and toggles Customer.
    /// </summary>
    class QuoteListRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView QuoteMessage { get; }

        public TextView Customer { get; }

        public QuoteListRecyclerAdapterViewHolder(Android.Views.View itemView) : base(itemView)
        {
            QuoteMessage = itemView.FindViewById<TextView>(Resource.Id.QuoteCustomerAndRefNumber);
            Customer = itemView.FindViewById<TextView>(Resource.Id.QuoteCustomer);
        }
    }

    /// <summary>
    /// Caches the invoice row's two text views. OnBindViewHolder writes the display id into
    /// InvoiceMessage and toggles Customer.
    /// </summary>
    class InvoiceListRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView InvoiceMessage { get; }

        public TextView Customer { get; }

        public InvoiceListRecyclerAdapterViewHolder(Android.Views.View itemView) : base(itemView)
        {
            InvoiceMessage = itemView.FindViewById<TextView>(Resource.Id.InvoiceCustomerAndRefNumber);
            Customer = itemView.FindViewById<TextView>(Resource.Id.InvoiceCustomer);
        }
    }

    /// <summary>
    /// Caches the contact row's views once, so rebinding a recycled row reuses them without new
    /// lookups.
    /// </summary>
    class ContactListRecyclerAdapterViewHolder : RecyclerView.ViewHolder
    {
        public TextView ContactName { get; }
        public TextView ContactRole { get; }
        public Android.Views.View ContainerView { get; }
        public TextView RightChevron { get; }

        public ContactListRecyclerAdapterViewHolder(Android.Views.View itemView) : base(itemView)
        {
            ContactName = itemView.FindViewById<TextView>(Resource.Id.contact_name);
            ContactRole = itemView.FindViewById<TextView>(Resource.Id.contact_role);
            ContainerView = itemView.FindViewById<Android.Views.View>(Resource.Id.ContactCellContainer);
            RightChevron = itemView.FindViewById<TextView>(Resource.Id.right_chevron);
        }
    }
}
