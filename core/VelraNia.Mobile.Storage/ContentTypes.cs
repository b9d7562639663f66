/*
 * Registers the known file types as static FileContentType fields, each with a MIME type, a
 * category, one or more extensions and optional byte signatures. The static constructor gathers
 * every such field by reflection into a lookup keyed by extension. The query methods use that
 * lookup after reducing a file name to its lowercased last extension. Unknown extensions fall back
 * to FileContentType.Null or to the octet-stream default. Signatures are checked later, through
 * FileContentType.VerifySignature, by whoever holds the returned type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace VelraNia.Mobile.Storage
{
    public static class ContentTypes
    {
        /// <summary>
        /// Maps each extension to its type; it is filled once in the static constructor and is
        /// read-only afterwards, so types cannot be registered at run time.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, FileContentType> _lookup;

        /// <summary>
        /// Besides its own signature, this entry lists the same two strings as
        /// GraphicsExchangeFormat, so a file matching either of them passes verification as PNG or
        /// as GIF.
        /// </summary>
        public static readonly FileContentType PortableNetworkGraphics = new FileContentType("image/png", FileContentType.FileType.Image, "png")
                                                                               .Signature("89 50 4E 47 0D 0A 1A 0A")
                                                                               .Signature("47 49 46 38 37 61")
                                                                               .Signature("47 49 46 38 39 61");

        /// <summary>
        /// Both "jpeg" and "jpg" map to this entry; StorageManager uploads thumbnail and lightbox
        /// copies with its content type.
        /// </summary>
        public static readonly FileContentType JPEG = new FileContentType("image/jpg", FileContentType.FileType.Image, "jpeg", "jpg").Signature("FF D8");
        public static readonly FileContentType JPEG_Progressive = new("image/pjpeg", FileContentType.FileType.Image, "pjpeg");
        public static readonly FileContentType HEIF = new("image/heif", FileContentType.FileType.Image, "heif", "heic");
        public static readonly FileContentType Bitmap = new FileContentType("image/bmp", FileContentType.FileType.Image, "bmp").Signature("42 4D");
        public static readonly FileContentType Drawing = new FileContentType("image/vnd.dwg", FileContentType.FileType.Image, "dwg").Signature("41 43");
        public static readonly FileContentType GraphicsExchangeFormat = new FileContentType("image/gif", FileContentType.FileType.Image, "gif")
                                                                               .Signature("47 49 46 38 37 61")
                                                                               .Signature("47 49 46 38 39 61");
        public static readonly FileContentType PortablePixmapFormat = new("image/x-portable-pixmap", FileContentType.FileType.Image, "ppm");
        public static readonly FileContentType TIFF = new FileContentType("image/tiff", FileContentType.FileType.Image, "tif", "tiff")
                                                             .Signature("49 20 49")
                                                             .Signature("49 49 2A 00")
                                                             .Signature("4D 4D 00 2A")
                                                             .Signature("4D 4D 00 2B");

        public static readonly FileContentType PDF = new FileContentType("application/pdf", FileContentType.FileType.Pdf, "pdf").Signature("25 50 44 46");

        /// <summary>
        /// ZipSignatures adds three alternative headers, and docx, xlsx, ods and pptx use the same
        /// set, so verification only confirms the archive container, not which of these formats it
        /// holds.
        /// </summary>
        public static readonly FileContentType Zip = new FileContentType("application/zip", FileContentType.FileType.Zip, "zip").ZipSignatures();

        /// <summary>
        /// Word, Excel and PowerPoint share one signature string, so a file of any of the three
        /// passes verification for each of them.
        /// </summary>
        public static readonly FileContentType Word = new FileContentType("application/msword", FileContentType.FileType.Text, "doc")
                .Signature("D0 CF 11 E0 A1 B1 1A E1");
        public static readonly FileContentType WordXML = new FileContentType("application/vnd.openxmlformats-officedocument.wordprocessingml.document", FileContentType.FileType.Text, "docx")
            .ZipSignatures();
        /// <summary>
        /// Text has no signature, so VerifySignature accepts any content except a file that starts
        /// with one of the banned signatures.
        /// </summary>
        public static readonly FileContentType Text = new("text/plain", FileContentType.FileType.Text, "txt");
        public static readonly FileContentType RichTextFormat = new FileContentType("application/rtf", FileContentType.FileType.Text, "rtf").Signature("7B 5C 72 74 66 31");
        public static readonly FileContentType RichTextFormatRTF = new("text/richtext", FileContentType.FileType.Text, "rtx");
        public static readonly FileContentType EmailMessage = new FileContentType("message/rfc822", FileContentType.FileType.Text, "eml")
                                                                    .Signature("46 72 6F 6D 20 20 20")
                                                                    .Signature("46 72 6F 6D 20 3F 3F 3F")
                                                                    .Signature("46 72 6F 6D 3A 20");
        public static readonly FileContentType OneNote = new("application/onenote", FileContentType.FileType.Text, "onetoc");

        public static readonly FileContentType Excel = new FileContentType("application/vnd.ms-excel", FileContentType.FileType.Sheet, "xls")
                                                             .Signature("D0 CF 11 E0 A1 B1 1A E1");
        public static readonly FileContentType ExcelXML = new FileContentType("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", FileContentType.FileType.Sheet, "xlsx")
            .ZipSignatures();
        public static readonly FileContentType OpenDocumentSheets = new FileContentType("application/vnd.oasis.opendocument.spreadsheet", FileContentType.FileType.Sheet, "ods")
            .ZipSignatures();

        public static readonly FileContentType CSV = new("text/csv", FileContentType.FileType.Sheet, "csv");

        public static readonly FileContentType DECE_HighDefVideo = new("video/vnd.dece.mobile", FileContentType.FileType.Video, "uvh");
        public static readonly FileContentType DECE_MobileVideo = new("video/vnd.dece.mobile", FileContentType.FileType.Video, "uvm");
        public static readonly FileContentType DECE_Mp4 = new("video/vnd.uvvu.mp4", FileContentType.FileType.Video, "uvu");
        public static readonly FileContentType DECE_PD_Video = new("video/vnd.dece.pd", FileContentType.FileType.Video, "uvp");
        public static readonly FileContentType DECE_SD_Video = new("video/vnd.dece.sd", FileContentType.FileType.Video, "uvs");
        public static readonly FileContentType DECE_Video = new("video/vnd.dece.video", FileContentType.FileType.Video, "uvv");
        /// <summary>
        /// An offset of 4 makes the comparison start at the fifth byte of the file; the first four
        /// bytes are not checked.
        /// </summary>
        public static readonly FileContentType M4v = new FileContentType("video/x-m4v", FileContentType.FileType.Video, "m4v")
            .Signature((4, "66 74 79 70 4D 34 56 20"));
        public static readonly FileContentType MotionJPEG2000 = new("video/mj2", FileContentType.FileType.Video, "mj2");
        public static readonly FileContentType MPEG_Video = new FileContentType("video/mpeg", FileContentType.FileType.Video, "mpeg")
                                                                  .Signature("00 00 01 BX");
        public static readonly FileContentType MPEG_4_Video = new FileContentType("video/mp4", FileContentType.FileType.Video, "mp4")
                                                                    .Signature((4, "66 74 79 70 4D 53 4E 56"))
                                                                    .Signature((4, "66 74 79 70 69 73 6F 6D"))
                                                                    .Signature((4, "66 74 79 70 6D 70 34 32"));
        public static readonly FileContentType QuickTimeMOV = new FileContentType("video/quicktime", FileContentType.FileType.Video, "mov")
                                                                    .Signature((4, "66 74 79 70 71 74 20 20"));

        /// <summary>
        /// Passing two tuples in one call creates a single signature whose parts must all match, at
        /// offsets 0 and 8, whereas chained calls are alternatives.
        /// </summary>
        public static readonly FileContentType WAV_Audio = new FileContentType("audio/wav", FileContentType.FileType.Audio, "wav")
                                                                    .Signature((0, "52 49 46 46"),
                                                                               (8, "57 41 56 45"));

        public static readonly FileContentType iCalendar = new("text/calendar", FileContentType.FileType.Calendar, "ics");
        public static readonly FileContentType vCalendar = new("text/x-vcalendar", FileContentType.FileType.Calendar, "vcs");

        public static readonly FileContentType vCard = new FileContentType("text/x-vcard", FileContentType.FileType.Contact, "vcf")
                                                                .Signature("42 45 47 49 4E 3A 56 43")
                                                                .Signature("41 52 44 0D 0A");

        public static readonly FileContentType PowerPoint = new FileContentType("application/vnd.ms-powerpoint", FileContentType.FileType.Slides, "ppt")
            .Signature("D0 CF 11 E0 A1 B1 1A E1");
        public static readonly FileContentType PowerPointXML = new FileContentType("application/vnd.openxmlformats-officedocument.presentationml.slideshow", FileContentType.FileType.Slides, "pptx")
            .ZipSignatures();

        public static readonly FileContentType FastBidSheet = new("image/vnd.fastbidsheet", FileContentType.FileType.Other, "fbs");

        /// <summary>
        /// Static field initializers run before this body, so every field read here already holds
        /// its instance; the _lookup field itself is excluded by the type filter.
        /// </summary>
        static ContentTypes()
        {
            // Only fields typed exactly FileContentType are picked, so a new type must be declared
            // as such a static field to be found by extension.
            var contentTypes = typeof(ContentTypes).GetTypeInfo().DeclaredFields
                                                  .Where(x => x.FieldType == typeof(FileContentType))
                                                  .Select(y => y.GetValue(null))
                                                  .Cast<FileContentType>();

            var tempDict = new Dictionary<string, FileContentType>();
            foreach (var contentType in contentTypes)
            {
                foreach (var extension in contentType.Extensions)
                {
                    // Add throws on a duplicate key, so two types sharing an extension would make
                    // the class fail to initialize on first use. Keys are stored as written while
                    // lookups are lowercased, so new extensions must be lowercase.
                    tempDict.Add(extension, contentType);
                }
            }

            _lookup = new ReadOnlyDictionary<string, FileContentType>(tempDict);
        }

        /// <summary>
        /// Example: "Report.Final.PDF" reduces to "pdf" and returns PDF; "photo.xyz" returns
        /// FileContentType.Null, a new octet-stream instance of type Other with no signatures.
        /// </summary>
        public static FileContentType Get(string fileNameOrExtension)
        {
            var extension = ExtractExtension(fileNameOrExtension);

            return !_lookup.ContainsKey(extension) ? FileContentType.Null : _lookup[extension];
        }

        /// <summary>
        /// Returns the MIME string, for example "image/png" for "a.png", and the octet-stream
        /// default for null or unknown names.
        /// </summary>
        public static string GetContentType(string fileNameOrExtension)
        {
            var extension = ExtractExtension(fileNameOrExtension);

            return extension == null
                ? FileContentType.Constants.DefaultContentType
                : _lookup.ContainsKey(extension) ? _lookup[extension].ContentType : FileContentType.Constants.DefaultContentType;
        }

        /// <summary>
        /// IsSupported re-extracts the already reduced extension, which leaves it unchanged; null
        /// or unknown input yields Other.
        /// </summary>
        public static FileContentType.FileType GetFileType(string fileNameOrExtension)
        {
            var extension = ExtractExtension(fileNameOrExtension);

            return IsSupported(extension) ? _lookup[extension].Type: FileContentType.FileType.Other;
        }

        /// <summary>
        /// Accepts a bare extension or a full file name; null returns false and never reaches the
        /// dictionary.
        /// </summary>
        public static bool IsSupported(string fileExtension)
        {
            if (fileExtension == null)
            {
                return false;
            }

            var extension = ExtractExtension(fileExtension);
            return _lookup.ContainsKey(extension);
        }

        /// <summary>
        /// Takes the text after the last dot, or the whole string when there is no dot, lowercased:
        /// "a.b.PNG" and "png" both give "png", while "file." gives an empty string, which matches
        /// nothing.
        /// </summary>
        private static string ExtractExtension(string fileDescriptor)
        {
            if (fileDescriptor == null)
            {
                return null;
            }

            return fileDescriptor.Contains(".")
                ? fileDescriptor.Split('.').Last().ToLower()
                : fileDescriptor.ToLower();
        }
    }
}
