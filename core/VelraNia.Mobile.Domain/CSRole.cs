/*
 * Byte codes for roles: administrator 0, employee 1 and custom 2.
 */
namespace VelraNia.Mobile.Domain
{
    public static class CSRole
    {
        public const byte Administrator = 0;

        public const byte Employee = 1;

        public const byte Custom = 2;
    }
}
