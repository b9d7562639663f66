/*
 * Describes a file that can be opened from a local path or a remote URL, and validates at
 * construction that it has a name and at least one source.
 */
using System;

namespace VelraNia.Mobile.FileResolution
{
    public class FileSource
    {
        public string RemoteSourceUrl { get; }
        public string LocalSourcePath { get; }
        public string FileName { get; }

        public FileSource(string fileName, string remoteSourceUrl, string localSourcePath)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (string.IsNullOrEmpty(remoteSourceUrl) && string.IsNullOrEmpty(localSourcePath))
            {
                throw new ArgumentException("FileSource must be provided with either a remote source url or a local source path.");
            }

            FileName = fileName;
            LocalSourcePath = localSourcePath;
            RemoteSourceUrl = remoteSourceUrl;
        }

        public string GetSourcePath()
        {
            // The local path wins when both are set: with local "a.pdf" and a remote URL, this
            // returns "a.pdf".
            return string.IsNullOrEmpty(LocalSourcePath) ? RemoteSourceUrl : LocalSourcePath; 
        }
    }
}
