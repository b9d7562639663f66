/*
 * Event hub that FileSelector subscribes to for the outcome of a pick. Raising either event
 * notifies the current subscribers and does nothing when none are attached.
 */
using System;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class FileSelectorCallbacks
    {
        public event EventHandler<FileSelectedEventArgs> FileSelected;

        public event EventHandler FileSelectCanceled;

        public void InvokeFileSelected(object sender, FileSelectedEventArgs args)
        {
            FileSelected?.Invoke(sender, args);
        }

        public void InvokeFileSelectCanceled(object sender)
        {
            FileSelectCanceled?.Invoke(sender, EventArgs.Empty);
        }
    }
}
