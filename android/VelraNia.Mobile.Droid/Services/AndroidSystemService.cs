namespace VelraNia.Mobile.Droid.Services
{
    using System;
    using System.Reactive;
    using Android.App;
    using Android.Content;
    using Android.Net;
    using Android.OS;
    using VelraNia.Mobile.Domain;
    using VelraNia.Mobile.Services;

    using System.Reactive.Disposables;
    using System.Reactive.Subjects;

    public class AndroidSystemService : BroadcastReceiver, ISystemService
    {
        private readonly BehaviorSubject<double> _powerSubject;

        IObservable<double> ISystemService.PowerLevel => _powerSubject;

        public AndroidSystemService()
        {
            // -1 means the level is not yet known; subscribers get it until the first battery
            // broadcast.
            _powerSubject = new BehaviorSubject<double>(-1);
            var ifilter = new IntentFilter(Intent.ActionBatteryChanged);
            // ActionBatteryChanged is sticky, so the current state is delivered right after
            // registering.
            Application.Context.RegisterReceiver(this, ifilter);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // This is the raw level, not scaled by ExtraScale; -1 if the extra is absent.
            var level = intent.GetIntExtra(BatteryManager.ExtraLevel, -1);
            _powerSubject.OnNext(level);
        }
    }
}
