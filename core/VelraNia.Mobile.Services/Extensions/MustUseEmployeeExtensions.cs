/*
 * Combines two edit-permission flags into one MustUseEmployee value through a pure static mapping.
 */
using VelraNia.Mobile.Services.Models;

namespace VelraNia.Mobile.Services.Extensions
{
    public static class MustUseEmployeeExtensions
    {
        public static MustUseEmployee ResolveStatus(bool canEdit, bool canEditSelf)
        {
            var mustUseEmployee = MustUseEmployee.NA;

            // Without canEdit the result is ONLY_USER if canEditSelf is set, otherwise it stays
            // NA; for example, (false, false) gives NA.
            if (!canEdit)
            {
                if (canEditSelf)
                    mustUseEmployee = MustUseEmployee.ONLY_USER;
            }
            else
            {
                // With canEdit, canEditSelf chooses ALL; (true, false) gives NOT_USER.
                mustUseEmployee = canEditSelf
                    ? MustUseEmployee.ALL
                    : MustUseEmployee.NOT_USER;
            }

            return mustUseEmployee;
        }
    }
}
