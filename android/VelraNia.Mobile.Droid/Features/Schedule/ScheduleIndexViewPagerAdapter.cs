/*
 * Builds the pages of a ViewPager2 schedule view. Each page is a new ScheduleIndexPageFragment
 * whose argument bundle carries a week offset, the employee, job and edit flag given to the
 * constructor, and the picker item as JSON.
 */
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.ViewPager2.Adapter;
using VelraNia.Mobile.UI.ViewModels;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    public class ScheduleIndexViewPagerAdapter : FragmentStateAdapter
    {
        /// <summary>
        /// Pager position of week offset zero; the two earlier positions hold offsets -2 and -1.
        /// </summary>
        public const int PageStartIndex = 2;

        private readonly int _employeeId;
        private readonly int _jobId;
        private readonly bool _canEdit;
        private readonly SchedulerPickerItem _pickerItem;

        /// <summary>
        /// 2*2+25 = 29 pages, so offsets run from -2 at index 0 to 26 at index 28.
        /// </summary>
        public override int ItemCount => (PageStartIndex * 2) + 25;

        public ScheduleIndexViewPagerAdapter(
            Fragment fragment,
            int employeeId,
            bool canEdit,
            SchedulerPickerItem pickerItem,
            int jobId = 0) : base(fragment)
        {
            this._employeeId = employeeId;
            this._canEdit = canEdit;
            this._jobId = jobId;
            this._pickerItem = pickerItem;
        }

        public override Fragment CreateFragment(int index)
        {
            var bundle = new Bundle();
            bundle.PutInt("CompanyWeekIndex", index - PageStartIndex);
            bundle.PutInt("EmployeeId", this._employeeId);
            // False only on the last page, index 28.
            bundle.PutBoolean("CanMoveForward", index + 1 < ItemCount);
            bundle.PutBoolean("CanMoveBack", index > 0);
            bundle.PutBoolean("CanEdit", this._canEdit);
            bundle.PutInt("JobIdKey", this._jobId);
            // Stored as a JSON string.
            bundle.PutString("pickerItemKey", JsonConvert.SerializeObject(this._pickerItem));

            return new ScheduleIndexPageFragment
            {
                Arguments = bundle
            };
        }
    }
}
