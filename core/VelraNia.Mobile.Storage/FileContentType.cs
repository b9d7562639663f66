/*
 * Describes one file type: its MIME string, category, extensions and alternative byte signatures,
 * built by chained Signature calls. VerifySignature checks a stream against those signatures. For
 * a type without any, it only rejects files whose start matches a banned signature. SignaturePart
 * compares bytes read at an offset as uppercase, space-separated hex. Equality is by content type
 * alone.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelraNia.Mobile.Storage
{
    public class FileContentType : IEqualityComparer<FileContentType>
    {
        /// <summary>
        /// Consulted only for types that declare no signatures; such a file fails verification when
        /// its first bytes match any of these strings.
        /// </summary>
        private static readonly string[] BannedFileSignatures = new[]
        {
            "4D 5A",
            "50 4B 53 70 58",
            "64 65 78 0A 30 33 35 00",
            "7F 45 4C 46",
            "78 01 73 0D 62 62 60",
            "4D 53 43 46",
            "00 61 73 6D",
            "43 57 53",
            "46 57 53"
        };

        /// <summary>
        /// IsResizable is true when any of a type's lowercased extensions appears here, so JPEG and
        /// PNG qualify but GIF does not.
        /// </summary>
        private static readonly string[] ResizableFormats = new[]
        {
            "png",
            "jpeg",
            "jpg",
            "heif",
            "heic",
        };

        /// <summary>
        /// Each access builds a new instance with no extensions or signatures, so verifying against
        /// it falls back to the banned-signature check.
        /// </summary>
        internal static FileContentType Null => new("application/octet-stream", FileType.Other);

        public IEnumerable<string> Extensions { get; }

        public string ContentType { get; }

        internal List<Signature> HexSignatures { get; }

        public FileType Type { get; }

        public bool IsResizable => ResizableFormats.Any(_normalizedExtensions.Contains);

        public bool IsThumbnailable => Type == FileType.Image;

        private HashSet<string> _normalizedExtensions;

        /// <summary>
        /// A null extension array becomes empty; extensions are kept as given and also lowercased
        /// into the set used by IsResizable.
        /// </summary>
        internal FileContentType(string contentType, FileType type, params string[] extensions)
        {
            Extensions = extensions ?? Enumerable.Empty<string>();
            _normalizedExtensions = new(Extensions.Select(s => s.ToLower()));
            ContentType = contentType;
            HexSignatures = new List<Signature>();
            Type = type;
        }

        internal FileContentType Signature(string hexString)
        {
            return Signature((0, hexString));
        }

        /// <summary>
        /// Each call appends one signature whose parts must all match; signatures from separate
        /// calls are alternatives, and any one of them suffices. It returns this so calls can be
        /// chained.
        /// </summary>
        internal FileContentType Signature(params (int offset, string hexString)[] parts)
        {
            HexSignatures.Add(new Signature { Parts = parts.Select(tuple => new SignaturePart { Offset = tuple.offset, HexString = tuple.hexString }).ToList() });
            return this;
        }

        internal FileContentType ZipSignatures()
        {
            return Signature("50 4B 03 04")
                   .Signature("50 4B 05 06")
                   .Signature("50 4B 07 08");
        }

        public bool VerifySignature(Stream file)
        {
            return HexSignatures != null && HexSignatures.Count > 0
                       ? HexSignatures.Any(sig => sig.AppliesTo(file))
                       : !BannedFileSignatures.Any(hex => new SignaturePart { Offset = 0, HexString = hex }.AppliesTo(file));
        }

        /// <summary>
        /// Joins all parts of all signatures with single spaces, with nothing marking where one
        /// signature ends: the signatures "FF D8" and "42 4D" give "FF D8 42 4D". It returns an
        /// empty string when there are none.
        /// </summary>
        public string GetHexSignatures()
        {
            string result = string.Empty;
            if (HexSignatures != null && HexSignatures.Any())
            {
                IEnumerable<string> signaturesHexStrings = HexSignatures.Select(x => string.Join(" ", x.Parts.Select(y => y.HexString)));
                result = string.Join(" ", signaturesHexStrings);
            }

            return result;
        }

        public bool VerifySignature(byte[] file) => VerifySignature(new MemoryStream(file));

        /// <summary>
        /// Two instances are equal when their ContentType strings match, regardless of extensions
        /// or signatures.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is FileContentType && ((FileContentType)obj).ContentType == ContentType;
        }

        public override int GetHashCode()
        {
            return ContentType.GetHashCode();
        }

        #region IEqualityComparer

        public bool Equals(FileContentType x, FileContentType y)
        {
            return x.ContentType == y.ContentType;
        }

        public int GetHashCode(FileContentType obj)
        {
            return obj.GetHashCode();
        }

        #endregion

        internal static class Constants
        {
            public const string DefaultContentType = "application/octet-stream";
        }

        /// <summary>
        /// The later names are aliases sharing the values of earlier members, so Document equals
        /// Text; Other is fixed at 100.
        /// </summary>
        public enum FileType
        {
            Text,
            Image,
            Pdf,
            Zip,
            Sheet,
            Video,
            Audio,
            Calendar,
            Contact,
            Slides,
            Folder,
            Other = 100,
            Document = Text,
            PDF = Pdf,
            Spreadsheet = Sheet,
            VCard = Contact,
            Presentation = Slides
        }
    }

    internal struct Signature
    {
        internal List<SignaturePart> Parts;

        internal bool AppliesTo(Stream stream)
        {
            return Parts.All(part => part.AppliesTo(stream));
        }
    }

    internal struct SignaturePart
    {
        internal int Offset;
        internal string HexString;

        private int ByteLength
        {
            get
            {
                //Hex strings are like "89 50 4E 47"
                //We split them by " " (space) so it's ByteArrayLength = (HexCharsLength / 3).
                //Note: '+1' because the last byte in the HexString does not have a space at the end after it.
                return (this.HexString.Length + 1) / 3;
            }
        }

        /// <summary>
        /// The stream must be seekable: Position is set to Offset before reading and reset to 0
        /// afterwards, not to where it was. Reads repeat until the buffer is full or Read returns
        /// 0, so a file too short to fill the buffer fails. HexString must use uppercase digits and
        /// single spaces, because bytes 25 and 50 read back as "25 50".
        /// </summary>
        internal bool AppliesTo(Stream stream)
        {
            stream.Position = Offset;
            //Init the buffer with max value size
            var byteArray = new byte[ByteLength];
            var bytesRead = 0;
            int hadRead;
            do
            {
                hadRead = stream.Read(byteArray, bytesRead, byteArray.Length - bytesRead);
                bytesRead += hadRead;
            }
            while (bytesRead < byteArray.Length && hadRead > 0);

            stream.Position = 0;
            return hadRead != 0 && HexString == SanitizeBuffer(byteArray);
        }

        private static string SanitizeBuffer(byte[] buffer)
        {
            return System.BitConverter.ToString(buffer).Replace("-", " ").ToUpper();
        }
    }
}
