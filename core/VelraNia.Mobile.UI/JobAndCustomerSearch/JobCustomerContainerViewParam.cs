/*
 * Carries the two callbacks through which the container search screen hands a chosen job or
 * customer back to whoever opened it.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Customers;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public class JobCustomerContainerViewParam
    {
        public Action<Customer> CustomerSelected { get; }
        public Action<Job> JobSelected { get; }

        public JobCustomerContainerViewParam(Action<Job> jobSelected, Action<Customer> customerSelected)
        {
            JobSelected = jobSelected;
            CustomerSelected = customerSelected;
        }
    }
}
