/*
 * Carries the chosen task to handlers of a picker's selection event.
 */
using System;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Droid.Common
{
    public class TaskPickedEventArgs : EventArgs
    {
        public TaskCode Task { get; }
        public TaskPickedEventArgs(TaskCode task)
        {
            Task = task;
        }
    }
}
