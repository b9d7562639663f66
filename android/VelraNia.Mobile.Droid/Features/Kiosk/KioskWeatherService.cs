/*
 * A bound and started Android service that keeps the latest weather from the kiosk service and
 * pushes it to one weakly held listener. OnCreate injects dependencies, starts a first fetch, and
 * subscribes to throttled location updates; a location fix triggers a fetch only while no weather
 * has been obtained yet. OnStartCommand starts an hourly polling loop that runs until OnDestroy
 * cancels the shared token source. Clients bind through ServiceConnection, get the ServiceBinder,
 * and reach the service instance through it to read CurrentWeather or set the listener.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Kiosk;
using VelraNia.Mobile.Services.Native;
using Serilog;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
	[Service]
	public class KioskWeatherService : global::Android.App.Service
	{
		private const string Tag = "WeatherService";
		private const string LatitudeKey = "lat";
		private const string LongitudeKey = "lon";
		
		private IBinder _binder;
		/// <summary>
		/// Held weakly so the service does not keep the listener alive; once it is collected,
		/// GetListener returns null and updates are quietly not delivered.
		/// </summary>
		private WeakReference<IOnWeatherStateChangedListener> _listener;
		private CancellationTokenSource _cancellation;

		public WeatherModel CurrentWeather { get; private set; }
		
		[Inject] public ILocationService LocationsService { get; set; }
		[Inject] public IKioskService KioskService { get; set; }
		[Inject] public ReportingService ReportingService { get; set; }
		[Inject] public ILogger Logger { get; set; }
		
		public override void OnCreate()
		{
			// Must run first, because GetInitialWeather below already uses KioskService.
			ServiceInjector.InjectProperties(this);
			
			// Step 1: Get the initial weather information
			GetInitialWeather();
			
			// Step 2: Setup Gps location logic
			base.OnCreate();

			// Created in OnCreate, before OnStartCommand can start the polling loop that reads it.
			_cancellation = new CancellationTokenSource();
			// Rx Throttle passes a location on only after 15 minutes with no newer one. So fixes
			// that keep arriving more often than that produce no update.
			LocationsService.Locations
				.Throttle(TimeSpan.FromMinutes(15))
				.Subscribe(OnLocationUpdated);
		}

		public override IBinder OnBind(Intent intent)
		{
			Logger.Debug("OnBind to Client");
			
			// Return this same binder to everyone who binds
			if (_binder == null)
			{
				_binder = new ServiceBinder(this);
			}
			return _binder;
		}

		public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
		{
			Logger.Debug("OnStartCommand");
			StartPolling();
			// Sticky lets the system recreate the service after killing it and call OnStartCommand
			// again, which restarts polling.
			return StartCommandResult.Sticky;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Cancelling ends the hour-long Task.Delay in StartPolling early; its catch swallows
			// the cancellation, and the loop condition then exits.
			_cancellation.Cancel();
			
			if (_binder != null)
			{
				_binder.Dispose();
				_binder = null;
			}
			
			_listener = null;
		}

		/// <summary>
		/// Null clears the reference. Otherwise the existing weak reference is retargeted instead
		/// of replaced.
		/// </summary>
		public void SetOnWeatherChangedListener(IOnWeatherStateChangedListener listener)
		{
			if (listener == null)
			{
				_listener = null;
				return;
			}

			if (_listener == null)
			{
				_listener = new WeakReference<IOnWeatherStateChangedListener>(listener);
				return;
			}
			
			_listener.SetTarget(listener);
		}

		#region Location Changed
		
		private async void OnLocationUpdated(GpsTrakLocation location)
		{
			// Fixes with errors are ignored, and once any weather is held, location changes no
			// longer trigger fetches.
			if (CurrentWeather == null && !location.HasError)
			{
				await RunWeatherForcastUpdate();
			}
		}
		
		/// <summary>
		/// The listener gets OnWeatherUpdating before the fetch and OnWeatherChanged after it. On
		/// failure CurrentWeather keeps its previous value and no change is reported.
		/// </summary>
		private async Task RunWeatherForcastUpdate()
		{
			try
			{
				var listener = GetListener();
				listener?.OnWeatherUpdating();
				
				var updated = await KioskService.GetWeatherForNow();
				CurrentWeather = updated;
				listener?.OnWeatherChanged(updated);
			}
			catch (Exception ex)
			{
				ReportingService.HandledException(ex);
				Logger.Error(ex, "KioskWeatherService.RunWeatherForcastUpdate");
			}
		}
		
		#endregion
		
		#region Getting Data
		
		/// <summary>
		/// async void, so OnCreate does not wait for it. It may finish after the first polling
		/// fetch, and whichever assignment runs last sets CurrentWeather.
		/// </summary>
		private async void GetInitialWeather()
		{
			try
			{
				var initial = await KioskService.GetWeatherForNow();
				CurrentWeather = initial;
				GetListener()?.OnWeatherChanged(initial);
			}
			catch (Exception ex)
			{
				ReportingService.HandledException(ex);
				Logger.Error(ex, "KioskWeatherService.GetInitialWeather");
			}
		}

		/// <summary>
		/// Each pass fetches and then waits one hour. The wait is cut short on cancellation, and
		/// the loop then ends on its condition check.
		/// </summary>
		private async void StartPolling()
		{
			while (!_cancellation.IsCancellationRequested)
			{
				await RunWeatherForcastUpdate();
				
				try
				{
					await Task.Delay(TimeSpan.FromHours(1), _cancellation.Token);
				}
				catch (TaskCanceledException)
				{
					// okay
				}
			}
		}
		
		private IOnWeatherStateChangedListener GetListener()
		{
			if (_listener != null && _listener.TryGetTarget(out var listener))
			{
				return listener;
			}

			return null;
		}
		
		#endregion
		
		/// <summary>
		/// Carries a direct reference to the service instance, which in-process clients read after
		/// binding.
		/// </summary>
		public class ServiceBinder : Binder
		{
			public KioskWeatherService Service { get; }

			public ServiceBinder(KioskWeatherService service)
			{
				Service = service;
			}
		}
		
		public class ServiceConnection : Java.Lang.Object, IServiceConnection
		{
			public event EventHandler ServiceConnected;
		    
			public ServiceBinder Binder { get; private set; }
			public bool IsBound { get; private set; }

			/// <summary>
			/// Any other binder type throws. IsBound and ServiceConnected are set only after Binder
			/// is assigned, so event handlers can use Binder.
			/// </summary>
			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				// Get this connection's binder, which will be used to get the service
				if (service is ServiceBinder serviceBinder)
				{
					Binder = serviceBinder;
				}
				else
				{
					throw new InvalidOperationException($"Service connection must use a binder of type '{nameof(ServiceBinder)}'");
				}

				IsBound = true;
				ServiceConnected?.Invoke(this, EventArgs.Empty);
			}

			/// <summary>
			/// Disposes and clears the binder so a stale service reference is not kept after the
			/// connection drops.
			/// </summary>
			public void OnServiceDisconnected(ComponentName name)
			{
				if (Binder != null)
				{
					Binder.Dispose();
					Binder = null;
				}

				IsBound = false;
			}
		}

		/// <summary>
		/// OnWeatherUpdating comes only from refresh fetches, not from the first fetch.
		/// OnWeatherChanged follows each successful fetch.
		/// </summary>
		public interface IOnWeatherStateChangedListener
		{
			void OnWeatherUpdating();
			
			void OnWeatherChanged(WeatherModel weather);
		}
	}
}
