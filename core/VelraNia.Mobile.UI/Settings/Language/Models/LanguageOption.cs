/*
 * Holds one selectable language: display text, culture name, active flag and identifier.
 */
namespace VelraNia.Mobile.UI.Settings.Language.Models
{
    public class LanguageOption
    {
        public string Option;
        public string Name;
        public bool IsActive;
        public int Id;
    }
}
