/*
 * Carries the resolved file of a pick to FileSelector through the FileSelected event.
 */
using System;
using VelraNia.Mobile.FileResolution;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class FileSelectedEventArgs : EventArgs
    {
        public FileSelectionResult Result { get; }

        public FileSelectedEventArgs(FileSelectionResult result)
        {
            Result = result;
        }
    }
}
