namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// The in modifier lets a handler for a base sender type be used where a derived sender is
    /// expected.
    /// </summary>
    public delegate void CSEventHandler<in T>(T sender);
}
