using System;
using System.Threading;

namespace VelraNia.Mobile.Services.Helpers
{
    /// <summary>
    /// Runs the callback every interval for as long as it returns true.
    /// </summary>
    public class DeviceTimer
    {
        public void Start(TimeSpan interval, Func<bool> callback)
        {
            // Declared before it is assigned so that the callback can dispose of its own timer.
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null, interval, interval);
        }
    }
}
