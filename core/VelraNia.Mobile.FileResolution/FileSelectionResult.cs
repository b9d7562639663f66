/*
 * Holds a selected file's path, name, size and open stream; disposing the result disposes that
 * stream, so the holder owns it.
 */
using System;
using System.IO;

namespace VelraNia.Mobile.FileResolution
{
    public sealed class FileSelectionResult : IDisposable
    {
        public string Path { get; set; }
        public Stream Source { get; set; }
        public string FileName { get; set; }
        public long SizeInBytes { get; set; }

        public void Dispose()
        {
            Source?.Dispose();
        }
    }
}
