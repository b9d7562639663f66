/*
 * Records a face photo captured for a clock event, tracked by both the local and the server event
 * id. The processing outcome is held in State as one of the State constants, and whether the photo
 * was taken at clock-in or clock-out is held in CaptureAction as one of the CaptureAction
 * constants. AreDifferent decides whether two copies differ.
 */
namespace VelraNia.Mobile.Domain
{
  public class ClockEventFaceAttachment: IDataAccessCompare<ClockEventFaceAttachment>
  {
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public int LocalClockEventId { get; set; }
    public int ServerClockEventId { get; set; }
    public string? FileName { get; set; }
    public System.Guid? AttachmentId { get; set; }
    public string? LocalCapturePath { get; set; }
    public byte State { get; set; }
    public byte CaptureAction { get; set; }
    public const byte StateNotProcessed = 0;
    public const byte StateFailedProcessing = 1;
    public const byte StateValidMatch = 2;
    public const byte StateInvalidMatch = 3;
    public const byte StateNoFaceDetected = 4;
    public const byte StateMultipleFacesDetected = 5;
    public const byte StateInitialAttachment = 6;
    public const byte CaptureActionClockIn = 0;
    public const byte CaptureActionClockOut = 1;

    [Ignore]
    public Attachment? Attachment { get; set; }

    /// <summary>
    /// LocalCapturePath and the unstored Attachment are not compared, so a change limited to those
    /// reports no difference.
    /// </summary>
    public bool AreDifferent(ClockEventFaceAttachment data)
    {
      return
        this.FileName != data.FileName ||
        this.LocalClockEventId != data.LocalClockEventId ||
        this.ServerClockEventId != data.ServerClockEventId ||
        this.AttachmentId != data.AttachmentId ||
        this.State != data.State ||
        this.CaptureAction != data.CaptureAction;
    }
  }
}
