/*
 * Holds the delegate that loads a picker's items and the picker type. The list driver calls
 * GetData each time its cache is empty and picks its sync steps from PickerType.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public class JobTaskParamsBase<T>
    {
        public Func<Task<IEnumerable<T>>> GetData { get; set; }

        public JobTaskPickerType PickerType { get; }

        public JobTaskParamsBase(Func<Task<IEnumerable<T>>> getData, JobTaskPickerType type)
        {
            GetData = getData;
            PickerType = type;
        }
    }
}
