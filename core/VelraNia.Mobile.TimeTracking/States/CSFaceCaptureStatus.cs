namespace VelraNia.Mobile.TimeTracking.States
{
    /// <summary>
    /// How a face capture went: a face was found, the photo was taken without a working face detector, or it failed.
    /// </summary>
    public enum CSFaceCaptureStatus
    {
        Normal,
        /// <summary>
        /// The photo still exists; only the face check could not run.
        /// </summary>
        FailedToVerifyFace,
        Failed
    }
}
