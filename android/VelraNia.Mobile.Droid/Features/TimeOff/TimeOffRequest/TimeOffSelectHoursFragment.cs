/*
 * Lets the user set hours for each day of a date range in a list backed by
 * TimeOffSelectHoursAdapter. The range arrives as two JSON dates in the arguments. On first view
 * creation the fragment builds one 4-hour item per day. Each edit from the adapter replaces the
 * matching item by Id, passes the whole list to a weakly held IOnDaysItemHandler, and rebinds the
 * adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Google.Android.Material.BottomSheet;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.UI;
using Newtonsoft.Json;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffSelectHoursFragment : RecyclerFragment
    {
        #region Private variables
        
        private const string StartDateKey = "start_key";
        private const string EndDateKey = "end_key";

        private List<TimeOffSelectHoursAdapter.ItemDay> _itemList;
        private WeakReference<IOnDaysItemHandler> _onDaysItemHandler;
        private IDisposable _itemSub;
        #endregion


        #region Instantiate
        public static TimeOffSelectHoursFragment CreateInstance(DateTime start, DateTime end)
        {
            var args = new Bundle();
            // DateTime values go through JSON so that OnViewCreated can restore them, time of day
            // included.
            args.PutString(StartDateKey, JsonConvert.SerializeObject(start));
            args.PutString(EndDateKey, JsonConvert.SerializeObject(end));

            var fragment = new TimeOffSelectHoursFragment
            {
                Arguments = args
            };

            return fragment;
        }
        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var startDateStr = Arguments.GetString(StartDateKey);
            var endDateStr = Arguments.GetString(EndDateKey);

            var startDate = JsonConvert.DeserializeObject<DateTime>(startDateStr);
            var endDate = JsonConvert.DeserializeObject<DateTime>(endDateStr);

            // The list is built only once per fragment instance, so a recreated view keeps earlier
            // edits.
            if (_itemList == null)
            {
                _itemList = new List<TimeOffSelectHoursAdapter.ItemDay>();

                var currDate = startDate;
                var i = 0;
                // The bound includes the end: from Mon 9:00 to Wed 9:00 gives three items with Ids
                // 0 to 2, but an end of Wed 8:00 gives only two, because the start's time of day
                // is kept on every step.
                while (currDate <= endDate)
                {
                    var entItem = new TimeOffSelectHoursAdapter.ItemDay
                    {
                        Id = i,
                        Start = currDate,
                        End = currDate.AddHours(4),
                        EndHours = (decimal)4
                    };
                    _itemList.Add(entItem);

                    currDate = currDate.AddDays(1);
                    i++;
                }
            }

            // A new adapter is made on every view creation, so the old subscription is disposed
            // before the new one is made.
            var adapter = new TimeOffSelectHoursAdapter(_itemList, Activity.SupportFragmentManager, LayoutInflater);
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            RecyclerView.SetAdapter(adapter);

            _itemSub?.Dispose();
            _itemSub = adapter.ItemChangeSubject.Subscribe(item =>
            {
                // Items are matched by Id, which is the item's position in the list, so the order
                // is kept.
                _itemList = _itemList.Select(x => x.Id != item.Id ? x : item).ToList();
                // Expects SetOnDaysAddedListener to have been called before the first edit.
                if (_onDaysItemHandler.TryGetTarget(out var target))
                {
                    target.OnDaysAdded(_itemList);
                }

                // The adapter gets a fresh position-keyed dictionary and a full rebind, so every
                // row shows the stored values.
                adapter.ItemDays = _itemList.IndexedByRow();
                adapter.NotifyDataSetChanged();
            });
        }

        public override void OnDestroy()
        {
            // Ends the subscription so adapter events stop reaching this fragment.
            _itemSub?.Dispose();
            _itemSub = null;
            base.OnDestroy();
        }

        /// <summary>
        /// The first call creates the weak reference and later calls retarget it; SetTarget also
        /// runs on the first call, which has no extra effect.
        /// </summary>
        public void SetOnDaysAddedListener(IOnDaysItemHandler listener)
        {
            if (_onDaysItemHandler == null)
                _onDaysItemHandler = new WeakReference<IOnDaysItemHandler>(listener);

            _onDaysItemHandler.SetTarget(listener);
        }
    }
}
