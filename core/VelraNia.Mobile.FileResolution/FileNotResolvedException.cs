/*
 * Exception raised when a selected file cannot be located; it carries a fixed user-facing retry
 * message.
 */
using System;

namespace VelraNia.Mobile.FileResolution
{
    public class FileNotResolvedException : Exception
    {
        public FileNotResolvedException() 
            : base("Could not find the file you selected. Please try again, or " +
                "try picking from a different source.")
        { }
    }
}
