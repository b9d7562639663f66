using System;

namespace VelraNia.Mobile.Services.AppSettings
{
    /// <summary>
    /// Base of the settings items. The subclasses differ only by type, except CompanySetting, which
    /// adds a description and a detail.
    /// </summary>
    public abstract class SettingsItem
    {
        public string Title { get; }

        public string Value { get; }

        public string GroupHeader { get; }

        /// <summary>
        /// Settable after construction and null until assigned.
        /// </summary>
        public Action<SettingsItem> Callback { get; set; }

        protected SettingsItem(string title, string value, string groupHeader)
        {
            Title = title;
            Value = value;
            GroupHeader = groupHeader;
        }
    }

    public class AppInfoSetting : SettingsItem
    {
        public AppInfoSetting(string title, string value, string groupHeader) : base(title, value, groupHeader)
        {
        }
    }

    public class UserSetting : SettingsItem
    {
        public UserSetting(string title, string value, string groupHeader) : base(title, value, groupHeader)
        {
        }
    }

    public class LogoutSetting : SettingsItem
    {
        public LogoutSetting(string title, string value, string groupHeader) : base(title, value, groupHeader)
        {
        }
    }

    public class CompanySetting : SettingsItem
    {
        public string Description { get; }

        public string Detail { get; }

        /// <summary>
        /// The description and detail come before groupHeader in this constructor, unlike the base
        /// order.
        /// </summary>
        public CompanySetting(string title, string value, string description, string detail, string groupHeader) : base(title, value, groupHeader)
        {
            Description = description;
            Detail = detail;
        }
    }
}
