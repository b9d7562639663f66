/*
 * Reads local files and prepares images as a full-size copy plus a thumbnail. The byte-array
 * overload works only in memory. The path overload first corrects JPEG orientation from EXIF data
 * through GetRotatedImage, then overwrites the file at that path with the re-encoded image and
 * reads it back. Both output PNG only when the content type lists a png extension and JPEG
 * otherwise, both encode at quality 70, and both return an empty result when the type is neither
 * resizable nor thumbnailable.
 */
using Android.Graphics;
using VelraNia.Mobile.Storage;
using Java.IO;
using System;
using System.IO;
using System.Linq;
using Android.Media;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class StorageUtils : IStorageUtils, IImageResizer
    {
        /// <summary>
        /// Bounds passed to ImageDimension: MaxFullSize for the full-size copy and MaxThumbSize for
        /// the thumbnail. The scaling rule itself lives in ImageDimension.
        /// </summary>
        private const int MaxFullSize = 2560;
        private const int MaxThumbSize = 255;

        public FileDescription GetFileInfo(string filePath)
        {
            var file = new System.IO.FileInfo(filePath);

            if (file.Exists)
            {
                // Length is clamped, so files of 2 GiB or more report int.MaxValue; a
                // 3,000,000,000-byte file reports 2,147,483,647. Returns null when the path does
                // not exist.
                return new FileDescription(file.Name,
                                           ContentTypes.GetContentType(file.Extension),
                                           file.Directory.FullName,
                                           file.Extension,
                                           file.Length >= int.MaxValue ? int.MaxValue : (int)file.Length);
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of throwing when the file does not exist; otherwise the whole file
        /// is loaded into memory.
        /// </summary>
        public byte[] GetFile(string fullFilePath)
        {
            if (System.IO.File.Exists(fullFilePath))
            {
                return System.IO.File.ReadAllBytes(fullFilePath);
            }

            return null;
        }

        public ResizeAndThumbnailResult ResizeAndThumbnail(byte[] imageData, FileContentType fileType)
        {
            var result = new ResizeAndThumbnailResult();

            // A null array, or a type that is neither resizable nor thumbnailable, yields a result
            // with both FullSize and ThumbnailSize unset.
            if (imageData != null)
            {
                if (fileType.IsResizable || fileType.IsThumbnailable)
                {
                    // Any type whose extensions do not include "png" is re-encoded as JPEG, so
                    // transparency is kept only for PNG.
                    var compressFormat = fileType.Extensions.Contains("png") ? Bitmap.CompressFormat.Png : Bitmap.CompressFormat.Jpeg;

                    // A bounds-only decode reads width and height without allocating pixels.
                    // Non-positive dimensions mean the data is not a decodable image, so the
                    // method throws before the full decode.
                    var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                    BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);

                    if (options.OutWidth <= 0 || options.OutHeight <= 0)
                    {
                        throw new MemberAccessException("Could not read BitmapFactory.Options");
                    }

                    using (var bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
                    {
                        if (fileType.IsResizable)
                        {
                            // Images within the limit keep their original bytes untouched; only
                            // larger ones are scaled and re-encoded.
                            if (ImageDimension.ShouldResize(MaxFullSize, options.OutWidth, options.OutHeight))
                            {
                                var newDimensions = ImageDimension.GetDownsizedDimensions(MaxFullSize, options.OutWidth, options.OutHeight);

                                using (var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, newDimensions.Width, newDimensions.Height, false))
                                using (var ms = new MemoryStream())
                                {
                                    resizedBitmap.Compress(compressFormat, compressionQuality, ms);
                                    resizedBitmap.Recycle();

                                    result.FullSize = ms.ToArray();
                                }
                            }
                            else
                            {
                                result.FullSize = imageData;
                            }
                        }
                        else
                        {
                            result.FullSize = imageData;
                        }

                        // The thumbnail is taken from the original decoded bitmap, not the resized
                        // one. It is always scaled to the thumbnail bound, with no ShouldResize
                        // check.
                        if (fileType.IsThumbnailable && bitmap != null)
                        {
                            var newDimensions = ImageDimension.GetDownsizedDimensions(MaxThumbSize, bitmap.Width, bitmap.Height);

                            using (var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, newDimensions.Width, newDimensions.Height, false))
                            using (var ms = new MemoryStream())
                            {
                                resizedBitmap.Compress(compressFormat, compressionQuality, ms);
                                resizedBitmap.Recycle();

                                result.ThumbnailSize = ms.ToArray();
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the byte overload, this one rewrites the source file. Every branch opens filePath
        /// with FileMode.Create, which truncates it, compresses the bitmap into it, then rewinds
        /// and reads the written bytes back as FullSize.
        /// </summary>
        public ResizeAndThumbnailResult ResizeAndThumbnail(string filePath, FileContentType fileType)
        {
            var result = new ResizeAndThumbnailResult();

            if (fileType.IsResizable || fileType.IsThumbnailable)
            {
                var compressFormat = fileType.Extensions.Contains("png") ? Bitmap.CompressFormat.Png : Bitmap.CompressFormat.Jpeg;

                // This bitmap already has EXIF orientation applied, so its Width and Height, not
                // the raw file's, drive the resize decision.
                using (var bitmap = GetRotatedImage(filePath, compressFormat))
                {
                    if (fileType.IsResizable)
                    {
                        if (ImageDimension.ShouldResize(MaxFullSize, bitmap.Width, bitmap.Height))
                        {
                            var newDimensions = ImageDimension.GetDownsizedDimensions(MaxFullSize, bitmap.Width, bitmap.Height);

                            using (var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, newDimensions.Width, newDimensions.Height, false))
                            using (var fileStream = new FileStream(filePath, FileMode.Create))
                            {
                                resizedBitmap.Compress(compressFormat, compressionQuality, fileStream);
                                resizedBitmap.Recycle();

                                fileStream.Position = 0;

                                result.FullSize = new byte[fileStream.Length];
                                fileStream.Read(result.FullSize, 0, (int)fileStream.Length);
                            }
                        }
                        else
                        {
                            // Even when no resize is needed, the image is re-encoded at quality
                            // 70, so the file on disk changes size and loses its original
                            // encoding.
                            using (var fileStream = new FileStream(filePath, FileMode.Create))
                            {
                                bitmap.Compress(compressFormat, compressionQuality, fileStream);

                                fileStream.Position = 0;

                                result.FullSize = new byte[fileStream.Length];
                                fileStream.Read(result.FullSize, 0, (int)fileStream.Length);
                            }
                        }
                    }
                    else
                    {
                        using (var fileStream = new FileStream(filePath, FileMode.Create))
                        {
                            bitmap.Compress(compressFormat, compressionQuality, fileStream);

                            fileStream.Position = 0;

                            result.FullSize = new byte[fileStream.Length];
                            fileStream.Read(result.FullSize, 0, (int)fileStream.Length);
                        }
                    }

                    // The thumbnail comes from the rotated, unresized bitmap, so it has the same
                    // corrected orientation as the full-size copy.
                    if (fileType.IsThumbnailable && bitmap != null)
                    {
                        var newDimensions = ImageDimension.GetDownsizedDimensions(MaxThumbSize, bitmap.Width, bitmap.Height);

                        using (var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, newDimensions.Width, newDimensions.Height, false))
                        using (var ms = new MemoryStream())
                        {
                            resizedBitmap.Compress(compressFormat, compressionQuality, ms);
                            resizedBitmap.Recycle();

                            result.ThumbnailSize = ms.ToArray();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Shared quality for every Compress call; PNG output is lossless and ignores it.
        /// </summary>
        private static int compressionQuality = 70;

        /// <summary>
        ///     This is necessary because some images can be rotated 90 degrees in the shown area due to how some phone cameras save
        ///     the image within the metadata
        ///     This solution adjusts for that by retrieving the image via the Exif interface and rotating it so images are always
        ///     in their proper position
        ///     The final result is the bitmap returned from the function
        /// </summary>
        private Bitmap GetRotatedImage(string path, Bitmap.CompressFormat compressionFormat)
        {
            //Android will not work unless a File object is passed.
            var imageFile = new Java.IO.File(path);
            // Starts as identity, and only JPEGs get a transform, so PNG and other formats are
            // decoded as stored.
            var matrix = new Matrix();

            if (compressionFormat == Bitmap.CompressFormat.Jpeg)
            {
                var imageExifInterface = new ExifInterface(imageFile.AbsolutePath);
                // A missing orientation tag is read as Normal, which leaves the matrix as
                // identity.
                var exifOrientation = imageExifInterface.GetAttributeInt(ExifInterface.TagOrientation,
                                                                         (int)Orientation.Normal);

                switch (exifOrientation)
                {
                    case (int)Orientation.Normal:
                        matrix.SetRotate(0);
                        break;
                    // The mirror cases combine a rotation with a horizontal mirror: FlipVertical
                    // is 180 degrees plus a mirror, Transpose is 90 plus a mirror, and Transverse
                    // is -90 plus a mirror.
                    case (int)Orientation.FlipHorizontal:
                        matrix.SetScale(-1, 1);
                        break;
                    case (int)Orientation.FlipVertical:
                        matrix.SetRotate(180);
                        matrix.PostScale(-1, 1);
                        break;
                    case (int)Orientation.Transpose:
                        matrix.SetRotate(90);
                        matrix.PostScale(-1, 1);
                        break;
                    case (int)Orientation.Transverse:
                        matrix.SetRotate(-90);
                        matrix.PostScale(-1, 1);
                        break;
                    case (int)Orientation.Rotate90:
                        matrix.PostRotate(90);
                        break;
                    case (int)Orientation.Rotate270:
                        matrix.PostRotate(270);
                        break;
                    case (int)Orientation.Rotate180:
                        matrix.PostRotate(180);
                        break;
                    default:
                        // Values outside the known set are rewritten as Normal, and the image is
                        // left unrotated.
                        imageExifInterface.SetAttribute(ExifInterface.TagOrientation, ((int)Orientation.Normal).ToString());
                        break;
                }

                // SaveAttributes writes the tag changes back into the JPEG on disk, so the source
                // file is modified before its bytes are read below.
                imageExifInterface.SetAttribute(ExifInterface.TagUserComment, "Velrania Mobile (Android)");
                imageExifInterface.SaveAttributes();
            }

            var fileBytes = GetFile(imageFile.AbsolutePath);
            var options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(fileBytes, 0, fileBytes.Length, options);

            if (options.OutWidth <= 0 || options.OutHeight <= 0)
            {
                throw new MemberAccessException("Could not read BitmapFactory.Options");
            }

            var bitmap = BitmapFactory.DecodeByteArray(fileBytes, 0, fileBytes.Length);
            // CreateBitmap may return the source bitmap itself when the matrix is identity. The
            // original is recycled only when a new bitmap was produced, so the returned bitmap is
            // never freed here.
            var rotatedBitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);

            if (!rotatedBitmap.Equals(bitmap))
            {
                bitmap.Recycle();
                bitmap.Dispose();
            }

            return rotatedBitmap;
        }
    }
}
