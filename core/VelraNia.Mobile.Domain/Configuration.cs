/*
 * Builds the app settings from JSON. The JsonConstructor receives every environment, picks the one
 * whose name equals env, and gives it the platform so that per-platform values can be resolved.
 * Support contacts, working hours, reminder timing and links are kept as read-only values.
 * PlatformValue holds one value per lowercase OS key, and EnvironmentInfo reads its key through it
 * using the platform set earlier, so SetPlatform must run before AppCenterKey is read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Domain
{
  public class Configuration
  {
    [JsonConstructor]
    public Configuration(PlatformInfo platformInfo, EnvironmentInfo[] environments, ReminderConfiguration reminders, SupportConfiguration support, string env,
                         int timeChangeThresholdMinutes, string appName, string forgotPasswordLink, string signupLink, string understandingGpsLink, string appSiteName, string appSiteUrl,
                         TimeSpan searchBoxControlBuffer = default)
    {
      // The name match is ordinal and case-sensitive, and the first match wins; no match raises
      // ConfigurationException and stops construction.
      var environment = environments.FirstOrDefault(_ => _.Name == env);
      if(environment == null)
      {
        throw new ConfigurationException("Environment set does not have a matching group.");
      }

      // Only the selected environment gets a platform; the other environments are not kept.
      environment.SetPlatform(platformInfo);

      Environment = environment;
      Reminders = reminders;
      AppName = appName;
      TimeChangeThresholdMinutes = timeChangeThresholdMinutes;
      ForgotPasswordLink = forgotPasswordLink;
      SignupLink = signupLink;
      UnderstandingGpsLink = understandingGpsLink;
      AppSiteName = appSiteName;
      AppSiteUrl = appSiteUrl;
      Support = support;
      // Zero when the argument is omitted.
      SearchBoxControlBuffer = searchBoxControlBuffer;
    }

    public string AppName { get; }
    public int TimeChangeThresholdMinutes { get; }
    public string ForgotPasswordLink { get; }
    public string SignupLink { get; }
    public string UnderstandingGpsLink { get; }
    public string AppSiteName { get; }
    public string AppSiteUrl { get; }
    public SupportConfiguration Support { get; }
    public TimeSpan SearchBoxControlBuffer { get; }
    public ReminderConfiguration Reminders { get; }
    public EnvironmentInfo Environment { get; }

    public class SupportConfiguration
    {
      public SupportConfiguration(string phoneNumber, string email, string chatLink, IEnumerable<WorkingHours> workingHours, IntercomConfiguration intercom = null)
      {
        PhoneNumber = phoneNumber;
        Email = email;
        ChatLink = chatLink;
        // ToList copies the hours, so later changes to the passed sequence are not seen.
        HoursOfOperation = workingHours.ToList();
        // Stays null when no Intercom settings are supplied.
        Intercom = intercom;
      }

      public string PhoneNumber { get; }
      public string Email { get; }
      public string ChatLink { get; }
      public IReadOnlyCollection<WorkingHours> HoursOfOperation { get; }
      public IntercomConfiguration Intercom { get; }

      public class IntercomConfiguration
      {
        public IntercomConfiguration(string apiKey, string appId)
        {
          ApiKey = apiKey;
          AppId = appId;
        }

        public string ApiKey { get; }
        public string AppId { get; }
      }

      public class WorkingHours
      {
        [JsonConstructor]
        public WorkingHours(string[] daysOfWeek, TimeSpan openUtc, TimeSpan duration)
        {
          this.DaysOfWeek = GetDaysOfWeek(daysOfWeek);
          this.OpenUtc = openUtc;
          this.Duration = duration;
        }

        public DayOfWeek[] DaysOfWeek { get; }
        public TimeSpan OpenUtc { get; }
        public TimeSpan Duration { get; }

        private DayOfWeek[] GetDaysOfWeek(string[] daysOfWeek)
        {
          // Parsing ignores case, so "monday" and "Monday" both give DayOfWeek.Monday; an unknown
          // name throws ArgumentException.
          return daysOfWeek.Select(d => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), d, true)).ToArray();
        }
      }
    }

    public class ReminderConfiguration
    {
      public ReminderConfiguration(int timeBufferSeconds)
      {
        TimeBufferSeconds = timeBufferSeconds;
      }

      public int TimeBufferSeconds { get; }
    }

    public class EnvironmentInfo
    {
      private readonly PlatformValue<string> _appCenterKey;
      private PlatformInfo _platform;

      public EnvironmentInfo(string name, string apiBaseRoute, PlatformValue<string> appCenterKey)
      {
        Name = name;
        ApiBaseRoute = apiBaseRoute;
        _appCenterKey = appCenterKey;
      }

      public string Name { get; }
      public string ApiBaseRoute { get; }
      /// <summary>
      /// Resolved on every read from the stored platform; a read before SetPlatform fails on the
      /// null platform.
      /// </summary>
      public string AppCenterKey { get { return _appCenterKey.GetValue(_platform); } }

      /// <summary>
      /// Internal, so only code in this assembly, such as the Configuration constructor, can bind
      /// the platform.
      /// </summary>
      internal void SetPlatform(PlatformInfo platform)
      {
        _platform = platform;
      }
    }

    public class PlatformValue<T>
    {
      [JsonConstructor]
      public PlatformValue(Dictionary<string, T> jsonProperties)
      {
        _platformLookup = jsonProperties;
      }

      public T GetValue(PlatformInfo currentPlatform)
      {
        // Keys must be lowercase: an OS of "iOS" looks up "ios", and a missing key throws
        // KeyNotFoundException.
        return _platformLookup[currentPlatform.OS.ToLower()];
      }

      private readonly Dictionary<string, T> _platformLookup;
    }
  }
}
