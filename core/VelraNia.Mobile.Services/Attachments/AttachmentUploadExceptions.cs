using System;
using System.Collections.Generic;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Services.Attachments
{
    public class NoNetworkException : Exception
    {
        public NoNetworkException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Context holds string diagnostics: file name, size and the signatures found.
    /// </summary>
    public class FileCorruptedException : Exception
    {
        public FileCorruptedException(string message, AttachmentSource attachmentSource, string fileSignatures) : base(message)
        {
            // SizeBytes is null when the source has no File. attachmentSource itself must not be
            // null, because it is dereferenced here.
            Context = new Dictionary<string, string>
            {
                { "FileName", attachmentSource.FileName },
                { "SizeBytes", attachmentSource.File?.Length.ToString() },
                { "Signatures", fileSignatures }
            };
        }

        public Dictionary<string, string> Context { get; }
    }

    public class FileUploadInterruptedException : Exception
    {
        public FileUploadInterruptedException(string message, AttachmentSource attachmentSource) : base(message)
        {
            // Same context as FileCorruptedException, without the signatures.
            Context = new Dictionary<string, string>
            {
                { "FileName", attachmentSource.FileName },
                { "SizeBytes", attachmentSource.File?.Length.ToString() }
            };
        }

        public Dictionary<string, string> Context { get; }
    }
}
