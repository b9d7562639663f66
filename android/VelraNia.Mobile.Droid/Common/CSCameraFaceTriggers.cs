namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Triggers that move a CSCameraFaceState: detection results and a timer.
    /// </summary>
    public enum CSCameraFaceTriggers
    {
        FaceDetected,
        NoFaceDetected,
        TimerComplete
    }
}
