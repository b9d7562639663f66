using VelraNia.Mobile.Domain.ApplicationMessages;

namespace VelraNia.Mobile.Services.AppSettings
{
    /// <summary>
    /// Posted on the application message dispatcher when a setting takes a new value.
    /// </summary>
    public class SettingChangedMessage : ApplicationMessage
    {
        /// <summary>
        /// NewValue is an object, so readers must cast it to the type that belongs to SettingKey.
        /// </summary>
        public SettingChangedMessage(string settingKey, object newValue)
        {
            SettingKey = settingKey;
            NewValue = newValue;
        }

        public string SettingKey { get; }

        public object NewValue { get; }
    }
}
