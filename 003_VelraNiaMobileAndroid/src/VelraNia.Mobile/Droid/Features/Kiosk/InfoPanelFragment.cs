using AndroidX.Fragment.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI.Extensions;
using System;
using System.Globalization;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class InfoPanelFragment : Fragment
    {
        TextView _date;
        TextView _time;
        IDisposable _counterSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_kiosk_info_panel, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _date = view.FindViewById<TextView>(Resource.Id.kiosk_date);
            _time = view.FindViewById<TextView>(Resource.Id.kiosk_time);
            UpdateDate();

            // update the date and time every minute.
            _counterSub?.Dispose();
            _counterSub = System.Reactive.Linq.Observable.Interval(TimeSpan.FromMinutes(1)).Subscribe(x =>
            {
                Activity.RunOnUiThread(() => {
                    UpdateDate();
                });
            });
        }

        private void UpdateDate()
        {
            var now = DateTime.Now;
            var dayOfWeek = now.DayOfWeek.GetDayOfWeekString();
            var month = now.ToString("MMMM", CultureInfo.InvariantCulture);
            var date = now.Day;
            _date.Text = $"{dayOfWeek},\n{month} {date}";
            _time.Text = now.GetShortTimeString();
        }

        public override void OnDestroy()
        {
            _counterSub?.Dispose();
            _counterSub = null;

            base.OnDestroy();
        }
    }
}
