namespace VelraNia.Mobile.Droid.GpsTrak
{
    using Android.Content;

    /// <summary>
    /// Starts and stops background GpsTrak sampling. Both calls need an Android Context to reach
    /// the service.
    /// </summary>
    public interface IGpsTrakInitializer
    {
        void Start(Context context);

        void Stop(Context context);
    }
}
