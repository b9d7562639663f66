/*
 * String names of the deployment environments the app can target.
 */
namespace VelraNia.Mobile.Core
{
    public static class Environments
    {
        public const string Local = "local";
        public const string Testing = "testing";
        public const string Staging = "staging";
        public const string Production = "production";
    }
}
