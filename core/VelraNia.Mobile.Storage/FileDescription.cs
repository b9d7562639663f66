/*
 * Immutable description of a stored file; FullPathAndName joins Directory and Name with the
 * platform's path separator.
 */
using System.IO;
using System.Linq;

namespace VelraNia.Mobile.Storage
{
    public class FileDescription
    {
        public string Name { get; }

        public string ContentType { get; }

        public string Directory { get; }

        public string Extension { get; }

        public int SizeInBytes { get; }

        public string FullPathAndName => Path.Combine(Directory, Name);

        public FileDescription(string name, string contentType, string directory, string extension, int size)
        {
            Name = name;
            ContentType = contentType;
            Directory = directory;
            SizeInBytes = size;

            // Keeps only the text after the last dot, so ".jpg" and "photo.JPG" give "jpg" and
            // "JPG"; case is kept, and extension must not be null.
            Extension = extension.Contains(".")
                ? extension.Split('.').Last()
                : extension;
        }
    }
}
