using System;

namespace VelraNia.Mobile.TimeTracking.States
{
    /// <summary>
    /// A photo of the employee's face taken at clock in or clock out.
    /// </summary>
    public class FaceCapture
    {
        public string FileName { get; set; }

        /// <summary>
        /// Path on the device. TimeClock copies it into the face attachment as LocalCapturePath.
        /// </summary>
        public string LocalPath { get; set; }

        public DateTime DateCaptured { get; set; }

        public CSFaceCaptureStatus FaceCaptureStatus { get; set; }
    }
}
