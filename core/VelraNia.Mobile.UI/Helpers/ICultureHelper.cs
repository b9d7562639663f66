/*
 * Supplies the list of selectable LanguageOption values.
 */
using System.Collections.Generic;
using VelraNia.Mobile.UI.Settings.Language.Models;

namespace VelraNia.Mobile.UI.Helpers
{
    public interface ICultureHelper
    {
        IEnumerable<LanguageOption> GetLanguages();
    }
}
