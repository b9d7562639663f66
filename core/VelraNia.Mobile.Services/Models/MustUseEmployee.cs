/*
 * Four distinct states, each also reachable by a longer alias.
 */
namespace VelraNia.Mobile.Services.Models
{
    public enum MustUseEmployee
    {
        NA,
        ONLY_USER,
        NOT_USER,
        ALL,
        /// <summary>
        /// Aliases share the values 0 to 3, so Enum.ToString may print either name.
        /// </summary>
        UseCurrentUserOnly = ONLY_USER,
        DoNotUseCurrentUser = NOT_USER,
        IncludeCurrentUserIfAvailable = ALL,
        No = NA
    }
}
