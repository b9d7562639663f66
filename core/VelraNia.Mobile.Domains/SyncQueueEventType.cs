namespace VelraNia.Mobile.Domains
{
    /// <summary>
    /// The only member is implicitly 0, so a default value reads as QueueCompleted.
    /// </summary>
    public enum SyncQueueEventType
    {
        QueueCompleted
    }
}
