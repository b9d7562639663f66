/*
 * Exceptions for an upload source that is not supported; the optional identifier is inserted into
 * the message text.
 */
using System;

namespace VelraNia.Mobile.FileResolution
{
    public class SourceNotSupportedException : Exception
    {
        public SourceNotSupportedException() 
            : base("The selected source is not supported for uploading files.")
        { }

        /// <summary>
        /// A null identifier interpolates as empty, leaving a gap in the message.
        /// </summary>
        public SourceNotSupportedException(string sourceIdentifier)
            : base($"The {sourceIdentifier} is not a supported source for uploading files.")
        { }
    }
}
