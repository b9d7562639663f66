namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// An abstraction of whether the app is in the foreground or in the background.
    /// </summary>
    public enum VisibilityState
    {
        /// <summary>
        /// Foreground is zero, so a default or unset value reads as Foreground.
        /// </summary>
        Foreground,
        Background
    }
}
