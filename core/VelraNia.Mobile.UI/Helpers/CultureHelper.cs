/*
 * Builds the list of app languages offered in the language settings. It scans the runtime's
 * neutral cultures and keeps those whose own localized resource set exists and declares itself for
 * that culture. It makes sure English is present, sorts the entries by native name and puts a
 * device-settings entry first. The saved culture name from the settings service marks the active
 * entry, and an empty saved value selects the device-settings entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.UI.Settings.Language.Models;

namespace VelraNia.Mobile.UI.Helpers
{
    public class CultureHelper : ICultureHelper
    {
        private readonly ISettingsService _settingsService;

        public CultureHelper(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public IEnumerable<LanguageOption> GetLanguages()
        {
            var resourceManager = LocalizedStrings.ResourceManager;

            var languages = new List<LanguageOption>();

            var id = 1;
            const string dictionaryLanguageKey = "DictionaryLanguage";

            var savedCultureInfo = this._settingsService.SavedCultureInfo;
            
            // Only neutral cultures such as "fr" are considered, not specific ones such as
            // "fr-CA", and the invariant culture is excluded.
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures)
                                      .Where(a => !a.Equals(CultureInfo.InvariantCulture) && a.IsNeutralCulture)
                                      .ToList();

            foreach (var culture in cultures)
            {
                // Any exception while loading or reading a culture's resources skips that culture
                // instead of failing the whole list.
                try
                {
                    // tryParents is false, so a culture without its own resources does not fall
                    // back to parent resources and returns no set; createIfNotExists is true, so
                    // the set is loaded if it is not cached yet.
                    var resourceSet = resourceManager.GetResourceSet(culture, true, false);
                    if (resourceSet != null)
                    {
                        // A set counts only if its DictionaryLanguage entry equals the culture's
                        // own name; e.g. the "de" set must hold DictionaryLanguage = "de".
                        var dictionaryLanguage = resourceSet.Cast<DictionaryEntry>()
                                                            .Where(a => a.Key.ToString() == dictionaryLanguageKey && a.Value.ToString() == culture.Name);

                        if (!dictionaryLanguage.IsNullOrEmpty())
                        {
                            languages.Add(new LanguageOption
                            {
                                Option = culture.NativeName.ToUpperFirst(),
                                Name = culture.Name,
                                IsActive = culture.Name == savedCultureInfo,
                                Id = id++
                            });
                        }
                    }
                }
                catch
                {
                    // No resource set for this culture - skip it
                }
            }

            //Check if the English default exists in the list and add it if not
            var englishDefault = new CultureInfo("en");
            // English is added when no resource set qualified it, so it is always in the list.
            if (languages.FirstOrDefault(a => a.Name == englishDefault.Name) == null)
            {
                languages.Add(new LanguageOption
                {
                    Option = englishDefault.NativeName.ToUpperFirst(),
                    Name = englishDefault.Name,
                    IsActive = englishDefault.Name == savedCultureInfo,
                    Id = id++,
                });
            }
            
            // Sorting by Option orders entries by native display name. The device-settings entry
            // is prepended after the sort so it stays first; its empty Name stands for following
            // the device. Ids follow discovery order rather than display order, so the device
            // entry gets the last id.
            return languages.OrderBy(a => a.Option).Prepend(new LanguageOption
            {
                Option = LocalizedStrings.DeviceSettings,
                Name = string.Empty,
                IsActive = string.IsNullOrEmpty(savedCultureInfo),
                Id = id++
            });
        }
    }
}
