namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Face-detection states; CSCameraFaceTriggers values drive the moves between them.
    /// </summary>
    public enum CSCameraFaceState
    {
        NoFace,
        CountDown,
        Accept
    }
}
