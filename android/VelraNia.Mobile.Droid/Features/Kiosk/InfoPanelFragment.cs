/*
 * Shows the current date, time and weather on the kiosk side panel. The date and time are written
 * once when the view is created and then refreshed by a one-minute timer that runs on the UI
 * thread. Weather comes from KioskWeatherService: the fragment binds to the service and registers
 * itself as its listener. OnDestroy disposes the timer and unbinds the service.
 */
using AndroidX.Fragment.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Extensions;
using System;
using System.Globalization;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class InfoPanelFragment : Fragment, KioskWeatherService.IOnWeatherStateChangedListener
    {
        TextView _date;
        TextView _time;
        TextView _weather;
        IDisposable _counterSub;
        /// <summary>
        /// Created in OnViewCreated and kept so that OnDestroy can unbind the same connection
        /// object.
        /// </summary>
        KioskWeatherService.ServiceConnection _weatherConnection;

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
            _weather = view.FindViewById<TextView>(Resource.Id.kiosk_weather);
            // Interval's first tick comes only after a full minute, so the fields are filled right
            // away here.
            UpdateDate();

            // bind first, then start the service: its update then reaches this panel
            var weatherIntent = new Intent(Activity, typeof(KioskWeatherService));
            _weatherConnection = new KioskWeatherService.ServiceConnection();
            _weatherConnection.ServiceConnected += (sender, e) =>
            {
                _weatherConnection.Binder.Service.SetOnWeatherChangedListener(this);
                // Pushes the weather the service already holds, so the panel is filled without
                // waiting for the next change. OnWeatherChanged ignores a model that is missing or
                // has no hourly data.
                OnWeatherChanged(_weatherConnection.Binder.Service.CurrentWeather);
                Activity?.StartService(weatherIntent);
            };
            Activity.BindService(weatherIntent, _weatherConnection, Bind.AutoCreate);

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
            // Invariant culture gives the English month name. The day is not padded, so the fifth
            // shows as March 5 after the line break.
            var month = now.ToString("MMMM", CultureInfo.InvariantCulture);
            var date = now.Day;
            _date.Text = $"{dayOfWeek},\n{month} {date}";
            _time.Text = now.GetShortTimeString();
        }

        public void OnWeatherUpdating()
        {
        }

        public void OnWeatherChanged(WeatherModel weather)
        {
            // The null-conditional also makes this test true when the whole model is null.
            if (weather?.Hourly == null)
                return;

            Activity?.RunOnUiThread(() =>
            {
                // The temperature is rounded to a whole number, so 21.6 with the summary Cloudy
                // shows as 22° Cloudy.
                _weather.Text = $"{Math.Round(weather.Hourly.Temp)}° {weather.Hourly.Summary}";
            });
        }

        public override void OnDestroy()
        {
            _counterSub?.Dispose();
            _counterSub = null;

            if (_weatherConnection != null)
            {
                Activity?.UnbindService(_weatherConnection);
                _weatherConnection = null;
            }

            base.OnDestroy();
        }
    }
}
