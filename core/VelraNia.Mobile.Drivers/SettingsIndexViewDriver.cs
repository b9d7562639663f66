/*
 * Builds the grouped rows shown on the settings screen. LoadSettings first gathers the inputs that
 * need awaiting or counting: company settings for a signed-in user and the number of unsynced
 * clock events. A local iterator then yields rows for app info, user preferences, company settings
 * and sign-out, reading stored values, the culture helper and the settings service as it goes. The
 * rows are grouped by header and handed to the view, and most rows carry a view callback that runs
 * when tapped. Static helpers turn flags, rounding codes and break minutes into localized display
 * text.
 */
namespace VelraNia.Mobile.Drivers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Linq;
	using System.Threading.Tasks;
	using Domain;
	using Domain.Authentication;
	using Extensions;
	using Helpers;
	using Models;
	using Services;
	using Services.Authentication;
	using Services.ClockEvents;
	using Services.DataPersistence;
	using Services.Employees;
	using Services.AppSettings;
	using UI.Extensions;
	using UI.Settings.Language.Models;
	using VelraNia.Locale.DateTimeLocale;
	using Views;
	using UI;

	public class SettingsIndexViewDriver : ViewDriver<ISettingsIndexView>
	{
		public ListSortingSetting SortingSetting
		{
			get { return _settingsService.SortingSetting; }
		}

		[Inject] private ISettingsService _settingsService { get; set; }
		[Inject] private IKeyValueStore _keyValueStore { get; set; }
		[Inject] private Func<User> _funcUser { get; set; }
		[Inject] private PlatformInfo _platformInfo { get; set; }
		[Inject] private UI.Helpers.ICultureHelper _cultureHelper { get; set; }
		[Inject] private IEmployeeService _employeeService { get; set; }
		[Inject] private IClockEventService _clockEventService { get; set; }

		/// <summary>
		/// Properties are injected before SetView subscribes to the view's streams, so any hook
		/// those subscriptions run already has its services.
		/// </summary>
		public SettingsIndexViewDriver(ISettingsIndexView view)
		{
			ServiceInjector.InjectProperties(this);

			SetView(view);
		}

		/// <summary>
		/// Company settings are fetched only for an authenticated user; otherwise companySettings
		/// stays null and the company group shows "need sync" rows that open sync. A null result
		/// from the service becomes an empty CompanySettings, so a signed-in user still gets the
		/// detailed rows.
		/// </summary>
		public async Task LoadSettings()
		{
			var currentUser = _funcUser() as AuthenticatedUser;
			CompanySettings companySettings = null;

			if (currentUser != null && currentUser.IsAuthenticated)
			{
				companySettings = await _employeeService.GetCompanySettings() ?? new CompanySettings();
			}

			// Counted here, before the iterator is defined, so the count is fixed before any row
			// is built.
			var unsyncedClockEventsCount = _clockEventService.GetClockEventsUnsynced().Count();

			// Lazy local iterator: none of it runs until the grouping at the end enumerates it. An
			// exception raised inside, such as an unknown time-rounding code, therefore surfaces
			// from LoadSettings at that point. It also reads the current user again rather than
			// reusing currentUser.
			IEnumerable<SettingsItem> getData()
			{
				var authUser = _funcUser() as AuthenticatedUser;

				yield return new AppInfoSetting(LocalizedStrings.AppVersion, _platformInfo.AppVersion, LocalizedStrings.AppInfo);
				yield return new AppInfoSetting(LocalizedStrings.SettingsIndexViewDriverSendFeedback, null, LocalizedStrings.AppInfo)
				{
					Callback = View.OnFeedbackTapped
				};


				// The first active language supplies the row's value; with none active the value
				// is empty.
				var language = _cultureHelper.GetLanguages().FirstOrDefault(a => a.IsActive);
				var languageValue = language != null ? language.Option : string.Empty;

				yield return new UserSetting(LocalizedStrings.Language, languageValue, LocalizedStrings.UserSettings)
				{
					Callback = View.OnLanguageTapped
				};

				yield return new UserSetting(LocalizedStrings.Account, authUser?.Employee.Email, LocalizedStrings.UserSettings);

				// default(DateTime) marks "never synced", which the check below turns into the N/A
				// text instead of a date; a real stamp is converted to local time before
				// formatting.
				var lastSyncTime = _keyValueStore.GetDateTime("clockevents:lastSyncTime", default(DateTime));

				var lastSyncTimeDt = lastSyncTime.ToLocalTime();

				var dtFormat = CSDateTimeLocale.CreateFormat("M/d h:mm:ss tt", "d/M h:mm:ss tt", "M/d h:mm:ss tt");

				// The employee's own date format decides how the stamp is rendered, falling back
				// to MDY when there is no signed-in user.
				var formattedString = lastSyncTime == default(DateTime)
					? LocalizedStrings.NA
					: new CSDateTimeLocale(lastSyncTimeDt,
						authUser?.Employee.DateTimeFormat ?? CSDateTimeFormat.MDY).FormattedAs(dtFormat);

				// With pending events the title carries the count, e.g. 3 unsynced events formats
				// 3 into SyncIntUnsyncedTimes; otherwise the plain Sync title is used. Both
				// variants show the last sync time and open sync when tapped.
				if (unsyncedClockEventsCount > 0)
				{
					yield return new UserSetting(string.Format(LocalizedStrings.SyncIntUnsyncedTimes, unsyncedClockEventsCount),
						string.Format(LocalizedStrings.LastSyncedDateTime, formattedString), LocalizedStrings.UserSettings)
					{
						Callback = View.OnSyncTapped
					};
				}
				else
				{
					yield return new UserSetting(LocalizedStrings.Sync, string.Format(LocalizedStrings.LastSyncedDateTime, formattedString), LocalizedStrings.UserSettings)
					{
						Callback = View.OnSyncTapped
					};
				}

				// Indexed by the numeric SortingType value, so SortingTypeStrings must stay in the
				// enum's order.
				yield return new UserSetting(LocalizedStrings.ListSortingAndRecentItems, SortingTypeStrings[(int)SortingSetting.SortingType], LocalizedStrings.UserSettings)
				{
					Callback = View.OnSortingTapped
				};

				var nearbyJobSelectionSetting = _settingsService.GetSetting(NearbyJobsSetting.Default);

				yield return new UserSetting(LocalizedStrings.NearbyJobSelection, ValueToString(nearbyJobSelectionSetting.IsEnabled), LocalizedStrings.UserSettings)
				{
					Callback = View.OnNearbyJobsSelectionTapped
				};

				yield return new UserSetting(LocalizedStrings.EmployeeReminders,
					LocalizedStrings.SettingsIndexViewEmployeeRemindersSubtitle, LocalizedStrings.UserSettings)
				{
					Callback = View.OnEmployeeReminderTapped
				};

				yield return new UserSetting(LocalizedStrings.EmailSettings,
					LocalizedStrings.SettingsIndexViewEmailSettingsSubtitle, LocalizedStrings.UserSettings)
				{
					Callback = View.OnEmailSettingsTapped
				};

				// Null only when no authenticated user was found at load time.
				if (companySettings == null)
				{
					yield return new CompanySetting(LocalizedStrings.TimeRounding, LocalizedStrings.NeedSync, null, null, LocalizedStrings.CompanySettings)
					{
						Callback = View.OnSyncTapped
					};
					yield return new CompanySetting(LocalizedStrings.AutomaticLunches, LocalizedStrings.NeedSync, null, null, LocalizedStrings.CompanySettings)
					{
						Callback = View.OnSyncTapped
					};
					yield return new CompanySetting(LocalizedStrings.SettingsIndexViewRequireLocationServicesForClockInTitle, LocalizedStrings.NeedSync, null, null, LocalizedStrings.CompanySettings)
					{
						Callback = View.OnSyncTapped
					};
					yield return new CompanySetting(LocalizedStrings.GPSTrack, LocalizedStrings.NeedSync, null, null, LocalizedStrings.CompanySettings)
					{
						Callback = View.OnSyncTapped
					};
				}
				else
				{
					// The company name row has no subtitle, detail or callback, so tapping it does
					// nothing.
					yield return new CompanySetting(companySettings.Name, null, null, null, LocalizedStrings.CompanySettings);

					yield return new CompanySetting(LocalizedStrings.TimeRounding, ValueToString(companySettings.TimeRounding),
						LocalizedStrings.ForReportingAndTimeSheetsTheStartAndEndTimesForEachTimeActivityWillBeRounded, TimeRoundingToString(companySettings.TimeRounding), LocalizedStrings.CompanySettings)
					{
						Callback = View.OnCompanySettingsTapped
					};

					yield return new CompanySetting(LocalizedStrings.AutomaticLunches, ValueToString(companySettings.AutoBreakMinutes),
						LocalizedStrings.AutomaticallyInsertsABreakWithASetDurationIntoEachDayWorked, AutoBreakMinAndThresholdToString(companySettings.AutoBreakMinutes, companySettings.AutoBreakThreshold), LocalizedStrings.CompanySettings)
					{
						Callback = View.OnCompanySettingsTapped
					};

					yield return new CompanySetting(LocalizedStrings.SettingsIndexViewRequireLocationServicesForClockInTitle, ValueToString(authUser.Permissions?.LocationServicesRequired ?? false),
						LocalizedStrings.SettingsIndexViewDriverRequireLocationInfo,  string.Format(LocalizedStrings.LocationServiceRequirementIsBoolean, ValueToString(authUser?.Permissions?.LocationServicesRequired ?? false)), LocalizedStrings.CompanySettings)
					{
						Callback = View.OnCompanySettingsTapped
					};

					yield return new CompanySetting(LocalizedStrings.GPSTrack, ValueToString(authUser?.Permissions?.GpsTrakEnabled ?? false),
						LocalizedStrings.SettingsIndexViewDriverGPSTrackInfo, string.Format(LocalizedStrings.GpsTrackIsBoolean, ValueToString(authUser?.Permissions?.GpsTrakEnabled ?? false)), LocalizedStrings.CompanySettings)
					{
						Callback = View.OnCompanySettingsTapped
					};
				}


				// The empty header puts sign-out in its own group.
				yield return new LogoutSetting(LocalizedStrings.SettingsIndexViewLocationSignOut, null, "")
				{
					Callback = View.OnLogoutTapped
				};
			}

			// GroupBy keeps groups in the order their headers first appear: app info, user
			// settings, company settings, then sign-out. Keys are unique because they come from
			// GroupBy.
			View.Settings = getData().GroupBy(x => x.GroupHeader).ToDictionary(k => k.Key, v => v.AsEnumerable());
		}

		/// <summary>
		/// Positions 0 to 3 map to SortingType values; a value outside that range throws
		/// IndexOutOfRangeException when indexed.
		/// </summary>
		public static string[] SortingTypeStrings { get; } = {
			LocalizedStrings.NameAscending,
			LocalizedStrings.NameDescending,
			LocalizedStrings.NumberCodeAscending,
			LocalizedStrings.NumberCodeDescending
		};

		private static string ValueToString(bool value)
		{
			return value ? LocalizedStrings.Enabled : LocalizedStrings.Disabled;
		}

		/// <summary>
		/// Any non-zero rounding code counts as enabled, including codes that TimeRoundingToString
		/// does not recognize.
		/// </summary>
		private static string ValueToString(byte timeRounding)
		{
			return timeRounding != 0 ? LocalizedStrings.Enabled : LocalizedStrings.Disabled;
		}

		/// <summary>
		/// A code other than none, five or fifteen throws NotImplementedException instead of
		/// showing fallback text.
		/// </summary>
		private static string TimeRoundingToString(byte timeRounding)
		{
			switch (timeRounding)
			{
				case CompanySettings.TimeRoundingNone:
					return LocalizedStrings.TimeRoundingIsDisabled;
				case CompanySettings.TimeRoundingNearestFive:
					return LocalizedStrings.SettingsIndexViewTimeRoundingNearestFive;
				case CompanySettings.TimeRoundingNearestFifteen:
					return LocalizedStrings.SettingsIndexViewTimeRoundingNearestFifteen;
				default:
					throw new NotImplementedException(LocalizedStrings.DontKnowTimeRoundingValue);
			}
		}

		/// <summary>
		/// Used for the threshold; zero shows the Disabled text instead of a duration.
		/// </summary>
		private static string AutoBreakMinToString(short time)
		{
			return time != 0 ? time.GetHoursMinutesString() : LocalizedStrings.Disabled;
		}

		private static string ValueToString(short breakTime)
		{
			return breakTime != 0 ? LocalizedStrings.Enabled : LocalizedStrings.Disabled;
		}

		/// <summary>
		/// A zero break gives the auto-lunch-disabled sentence. Otherwise the break length
		/// (singular form) and the threshold fill the template, and a threshold of 0 puts the
		/// Disabled text in the threshold slot.
		/// </summary>
		private static string AutoBreakMinAndThresholdToString(short breakTime, short thresholdTime)
		{
			if (breakTime == 0)
				return LocalizedStrings.AutoLunchIsDisabled;
			return string.Format(LocalizedStrings.SetToInsertAStringBreakWhenWorkDayExceedsString,
				breakTime.GetHoursMinutesStringSingular(), AutoBreakMinToString(thresholdTime));
		}
	}
}
