namespace VelraNia.Mobile.Services.Synchronization
{
    public enum SyncMode
    {
        /// <summary>
        /// This is the only member, so default(SyncMode) is Full.
        /// </summary>
        Full
    }
}
