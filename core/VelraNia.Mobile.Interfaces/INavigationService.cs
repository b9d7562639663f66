namespace VelraNia.Mobile.Interfaces
{
    public interface INavigationService
    {
        /// <summary>
        /// Starts navigation with the given parameters; nothing is returned.
        /// </summary>
        void OpenNavigation(NavigationParameters paramz);
    }
}
