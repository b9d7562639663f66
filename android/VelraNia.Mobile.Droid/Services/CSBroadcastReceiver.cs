namespace VelraNia.Mobile.Droid.Services
{
    using System;
    using Android.Content;

    /// <summary>
    ///     A receiver registered at run time that hands each broadcast to the given action.
    /// </summary>
    public class CSBroadcastReceiver : BroadcastReceiver
    {
        private readonly Action<Context, Intent> _onReceive;

        /// <summary>
        /// No filtering happens here. The IntentFilter given at registration decides which
        /// broadcasts reach the action.
        /// </summary>
        public CSBroadcastReceiver(Action<Context, Intent> onReceive)
        {
            _onReceive = onReceive;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _onReceive(context, intent);
        }
    }
}
