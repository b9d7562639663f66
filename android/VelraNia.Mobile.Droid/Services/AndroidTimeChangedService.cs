namespace VelraNia.Mobile.Droid.Services
{
    using System;
    using System.Reactive.Subjects;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using VelraNia.Mobile.Droid.Common;
    using VelraNia.Mobile.Services.DataPersistence;
    using VelraNia.Mobile.Services.TimeTampering;
    using Serilog;

    public class AndroidTimeChangedService : TimeChangedService
    {
        private readonly Subject<DateTime> _timeChangedSubject = new Subject<DateTime>();

        public override IObservable<DateTime> DeviceTimeChanges => _timeChangedSubject;

        public AndroidTimeChangedService(ILogger logger, IKeyValueStore keyValueStore, Context context) : base(logger, keyValueStore)
        {
            TimeSpan timeLastSeen;
            DateTime timeShown;
            string timezone;
            var timeChanged = base.HasPreviousTimeChangedInfo(out timeLastSeen, out timeShown, out timezone);

            // The baseline is set only when nothing is stored, so an existing record survives app
            // restarts.
            if (!timeChanged)
            {
                base.InitializeWithValue(DateTime.UtcNow);
            }

            var receiver = new CSBroadcastReceiver(this.OnReceive);
            var filter = new IntentFilter();
            filter.AddAction(Intent.ActionTimeChanged);
            filter.AddAction(Intent.ActionTimezoneChanged);
            context.RegisterReceiver(receiver, filter);
        }

        public override TimeSpan GetTimeSinceBoot()
        {
            // ElapsedRealtime counts milliseconds since boot, including sleep, and ignores
            // wall-clock changes; it restarts at zero after reboot.
            return TimeSpan.FromMilliseconds(SystemClock.ElapsedRealtime());
        }

        private void OnReceive(Context context, Intent intent)
        {
            // Both time and timezone changes emit the current UTC time; the intent's contents are
            // not read.
            _timeChangedSubject.OnNext(DateTime.UtcNow);
        }
    }
}
