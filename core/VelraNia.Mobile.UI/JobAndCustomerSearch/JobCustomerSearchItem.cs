/*
 * Represents one row of the combined job-and-customer search list: a job, a customer, or a row
 * with neither that is built from just a section and an item type, such as a button. The section
 * type picks the header title, and IsMatch decides which rows stay when the list is filtered by
 * search text.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public class JobCustomerSearchItem : ISearchable<JobCustomerSearchItem>
    {
        public Job Job { get; }
        public Customer Customer { get; }
        public string CustomerName { get; }
        public PickerDataItemType ItemType { get; }
        public bool ShowAddJobButton { get; set; }
        public bool ShowAddCustomerButton { get; set; }
        public bool IsVisible { get; set; } = true;

        private readonly PickerSectionType _sectionType;

        /// <summary>
        /// Used for rows with no job or customer; the caller supplies the item type.
        /// </summary>
        public JobCustomerSearchItem(PickerSectionType sectionType, PickerDataItemType dataItemType)
        {
            _sectionType = sectionType;
            ItemType = dataItemType;
        }

        public JobCustomerSearchItem(Customer customer, string customerName, PickerSectionType sectionType)
        {
            Customer = customer;
            CustomerName = customerName;
            _sectionType = sectionType;
            ItemType = PickerDataItemType.Customer;
        }

        public JobCustomerSearchItem(Job job, PickerSectionType sectionType)
        {
            Job = job;
            ItemType = PickerDataItemType.Job;
            _sectionType = sectionType;
        }

        public PickerSectionType SectionType => _sectionType;

        PickerType ISearchable<JobCustomerSearchItem>.PickerType => PickerType.JobAndCustomerSearch;

        string ISearchable<JobCustomerSearchItem>.SectionTitle
        {
            get
            {
                string title;
                switch (_sectionType)
                {
                    case PickerSectionType.RecentlyViewed:
                        // Recently viewed sections get separate titles for customers and jobs,
                        // chosen from this row's item type; unlisted section types get an empty
                        // title.
                        title = ItemType == PickerDataItemType.Customer ? LocalizedStrings.RecentlyViewedCustomers : LocalizedStrings.RecentlyViewedJobs;
                        break;

                    case PickerSectionType.Jobs:
                        title = LocalizedStrings.Jobs;
                        break;
                    case PickerSectionType.Customers:
                        title = LocalizedStrings.Customers;
                        break;
                    default:
                        title = string.Empty;
                        break;
                }

                return title;
            }
        }

        public bool IsMatch(string searchTerm)
        {
            // Button rows match every term, so they stay in the list whatever is typed.
            if (ItemType == PickerDataItemType.Button)
                return true;

            if (ItemType == PickerDataItemType.Job)
                return Job.NameAndNumber.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
            return CustomerName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
        }
    }
}
