namespace VelraNia.Mobile.Droid.GpsTrak
{
    using Android.Content;

    /// <summary>
    /// Forwards to the service's static start and stop methods, which ignore repeated calls.
    /// </summary>
    public class GpsTrakInitializer : IGpsTrakInitializer
    {
        public void Start(Context context)
        {
            GpsTrakBackgroundService.Start(context);
        }

        public void Stop(Context context)
        {
            GpsTrakBackgroundService.Stop(context);
        }
    }
}
