/*
 * Tracks whether a camera frame has held a face long enough to be accepted, using three states:
 * NoFace, CountDown and Accept. A detected face starts CountDown, losing the face drops back to
 * NoFace, and a TimerComplete during CountDown moves to Accept. Once in Accept, no trigger leaves
 * it until ResetState is called or State is set directly. The constructor calls ResetState, so a
 * new machine starts in NoFace.
 */
namespace VelraNia.Mobile.Droid.Common
{
    public class FaceCameraStateMachine : IState<CSCameraFaceState, CSCameraFaceTriggers>
    {
        public CSCameraFaceState State { get; set; }

        public FaceCameraStateMachine()
        {
            ResetState();
        }

        /// <summary>
        /// The next state depends on both the current State and the trigger. For example, NoFace
        /// with FaceDetected gives CountDown, and CountDown with TimerComplete then gives Accept. A
        /// state or trigger with no matching case leaves State unchanged.
        /// </summary>
        public void TransitionToState(CSCameraFaceTriggers trigger)
        {
            switch (State)
            {
                case CSCameraFaceState.NoFace:
                    switch (trigger)
                    {
                        case CSCameraFaceTriggers.FaceDetected:
                            State = CSCameraFaceState.CountDown;
                            break;
                        case CSCameraFaceTriggers.NoFaceDetected:
                            State = CSCameraFaceState.NoFace;
                            break;
                        // A timer that finishes with no face present is ignored, so only a timer
                        // ending during CountDown can accept.
                        case CSCameraFaceTriggers.TimerComplete:
                            State = CSCameraFaceState.NoFace;
                            break;
                    }
                    break;
                case CSCameraFaceState.CountDown:
                    switch (trigger)
                    {
                        case CSCameraFaceTriggers.FaceDetected:
                            State = CSCameraFaceState.CountDown;
                            break;
                        // Losing the face mid-countdown returns to NoFace, and a later
                        // FaceDetected starts a new countdown.
                        case CSCameraFaceTriggers.NoFaceDetected:
                            State = CSCameraFaceState.NoFace;
                            break;
                        case CSCameraFaceTriggers.TimerComplete:
                            State = CSCameraFaceState.Accept;
                            break;
                    }
                    break;
                // Every listed trigger keeps Accept, so it acts as an end state.
                case CSCameraFaceState.Accept:
                    switch (trigger)
                    {
                        case CSCameraFaceTriggers.FaceDetected:
                            State = CSCameraFaceState.Accept;
                            break;
                        case CSCameraFaceTriggers.NoFaceDetected:
                            State = CSCameraFaceState.Accept;
                            break;
                        case CSCameraFaceTriggers.TimerComplete:
                            State = CSCameraFaceState.Accept;
                            break;
                    }
                    break;
            }
        }

        public void ResetState()
        {
            State = CSCameraFaceState.NoFace;
        }
    }
}
