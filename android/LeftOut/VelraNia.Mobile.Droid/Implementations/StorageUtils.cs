/*
 * File access and image downscaling helpers. GetFileInfo and GetFile read from the file system and
 * return null for a missing path. Both ResizeAndThumbnail overloads cap the full image at 1280
 * pixels by the ImageDimension rules and add a 255×255 thumbnail; output is PNG when the type's
 * extensions contain "png" and JPEG otherwise. The path overload decodes through GetRotatedImage,
 * which applies the EXIF orientation of JPEG files and writes tags back to the source file before
 * decoding.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Webkit;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Storage;
using Java.IO;
using System.IO;
using System.Linq;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class StorageUtils : IStorageUtils, IImageResizer
    {
        /// <summary>
        /// Size limit passed to ImageDimension. Images it reports as too large are scaled to the
        /// dimensions it returns.
        /// </summary>
        private const int maxDimension = 1280;
        /// <summary>
        /// Thumbnails are scaled to this width and height whatever the aspect ratio, so a 1920×1080
        /// photo becomes a 255×255 image.
        /// </summary>
        private const int thumbnailMaximumDimension = 255;
        /// <summary>
        /// Quality on the 0–100 scale of Bitmap.Compress. The PNG format ignores it, so it only
        /// affects JPEG output.
        /// </summary>
        private static int compressionQuality = 70;

        public FileDescription GetFileInfo(string filePath)
        {
            var file = new FileInfo(filePath);

            // Length is clamped to the int range, so a 3 GB file is reported as 2147483647 bytes.
            // The third argument is the containing folder, not the file path.
            return file.Exists
                ? new FileDescription(file.Name, ContentTypes.GetContentType(file.Extension), file.Directory.FullName, file.Extension, file.Length >= int.MaxValue ? int.MaxValue : (int)file.Length)
                : null;
        }

        public byte[] GetFile(string fullFilePath)
        {
            return System.IO.File.Exists(fullFilePath) ? System.IO.File.ReadAllBytes(fullFilePath) : null;
        }

        /// <summary>
        /// Return downscaled versions of the original image
        /// </summary>
        /// <returns>ResizeAndThumbnailResult with a full size and a thumbnail of the image</returns>
        public ResizeAndThumbnailResult ResizeAndThumbnail(byte[] imageData, FileContentType fileType)
        {
            var result = new ResizeAndThumbnailResult();

            // Types that can be neither resized nor thumbnailed get back a fresh result with
            // neither field set by this method.
            if (!fileType.IsResizable && !fileType.IsThumbnailable)
            {
                return result;
            }

            // When Extensions contains "png" the output is PNG. Every other type is re-encoded as
            // JPEG.
            var compressFormat = fileType.Extensions.Contains("png") 
                ? Bitmap.CompressFormat.Png 
                : Bitmap.CompressFormat.Jpeg;


            // InJustDecodeBounds reads only the header, filling OutWidth and OutHeight without
            // allocating pixels. Non-positive values mean the bytes are not a decodable image, so
            // the method throws before the full decode.
            var opt = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, opt);

            if (opt.OutWidth <= 0 || opt.OutHeight <= 0)
            {
                throw new MemberAccessException("Could not read BitmapFactory.Options");
            }

            using (var image = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
            {
                if (fileType.IsResizable)
                {
                    if (ImageDimension.ShouldResize(maxDimension, opt.OutWidth, opt.OutHeight))
                    {
                        var newDimensions = ImageDimension.GetDownsizedDimensions(maxDimension, opt.OutWidth, opt.OutHeight);

                        using (var resizedBitmap = Bitmap.CreateScaledBitmap(image, newDimensions.Width, newDimensions.Height, false))
                        {
                            using var ms = new MemoryStream();

                            resizedBitmap.Compress(compressFormat, compressionQuality, ms);
                            // Recycle frees the pixel memory right after encoding instead of
                            // waiting for garbage collection.
                            resizedBitmap.Recycle();

                            result.FullSize = ms.ToArray();
                        }
                    }
                    else
                    {
                        // When no resize is needed, the original bytes are returned unchanged
                        // rather than re-encoded, unlike in the path overload.
                        result.FullSize = imageData;
                    }
                }
                else
                {
                    result.FullSize = imageData;
                }
                

                // image is null when the full decode fails, and then no thumbnail is made.
                if (fileType.IsThumbnailable && image != null)
                {
                    using (var resizedBitmap = Bitmap.CreateScaledBitmap(image, thumbnailMaximumDimension, thumbnailMaximumDimension, false))
                    {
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

        public ResizeAndThumbnailResult ResizeAndThumbnail(string filePath, FileContentType fileType)
        {
            var result = new ResizeAndThumbnailResult();

            if (!fileType.IsResizable && !fileType.IsThumbnailable)
            {
                return result;
            }

            var compressFormat = fileType.Extensions.Contains("png") 
                ? Bitmap.CompressFormat.Png 
                : Bitmap.CompressFormat.Jpeg;

            // The bitmap is already corrected for EXIF orientation, so Width and Height are the
            // displayed sizes. A 4000×3000 JPEG tagged Rotate90 is measured as 3000×4000.
            using (var sourceBitmap = GetRotatedImage(filePath, compressFormat))
            {
                if (fileType.IsResizable)
                {
                    if (ImageDimension.ShouldResize(maxDimension, sourceBitmap.Width, sourceBitmap.Height))
                    {
                        var newDimensions =
                            ImageDimension.GetDownsizedDimensions(maxDimension, sourceBitmap.Width, sourceBitmap.Height);

                        using (var resizedBitmap = Bitmap.CreateScaledBitmap(sourceBitmap, newDimensions.Width,
                            newDimensions.Height, false))
                        {
                            using (var ms = new MemoryStream())
                            {
                                resizedBitmap.Compress(compressFormat, compressionQuality, ms);
                                resizedBitmap.Recycle();

                                result.FullSize = ms.ToArray();
                            }
                        }
                    }
                    else
                    {
                        // This overload always re-encodes, so even an image under the limit comes
                        // back compressed at quality 70.
                        using (var ms = new MemoryStream())
                        {
                            sourceBitmap.Compress(compressFormat, compressionQuality, ms);

                            result.FullSize = ms.ToArray();
                        }
                    }
                }
                else
                {
                    using (var ms = new MemoryStream())
                    {
                        sourceBitmap.Compress(compressFormat, compressionQuality, ms);
                        result.FullSize = ms.ToArray();
                    }
                }
                

                if (fileType.IsThumbnailable && sourceBitmap != null)
                {
                    using (var resizedBitmap = Bitmap.CreateScaledBitmap(sourceBitmap, thumbnailMaximumDimension, thumbnailMaximumDimension, false))
                    {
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
        /// Loads a file as a bitmap, with the EXIF orientation of JPEG input applied. For JPEG it
        /// maps the orientation tag to a matrix, writes an unrecognised orientation back as Normal
        /// and adds a user comment, then saves the EXIF data into the source file before reading
        /// it. Other formats use an identity matrix.
        /// </summary>
        private Bitmap GetRotatedImage(string path, Bitmap.CompressFormat compressionFormat)
        {
            var file = new Java.IO.File(path);
            var matrix = new Matrix();

            if (Equals(compressionFormat, Bitmap.CompressFormat.Jpeg))
            {
                var exif = new ExifInterface(file.AbsolutePath);

                // A missing tag defaults to Normal, which keeps the identity matrix.
                var orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Normal);

                switch (orientation)
                {
                    case (int) Android.Media.Orientation.Normal:
                        matrix.SetRotate(0);
                        break;
                    case (int) Android.Media.Orientation.FlipHorizontal:
                        matrix.SetScale(-1, 1);
                        break;
                    case (int) Android.Media.Orientation.FlipVertical:
                        matrix.SetRotate(180);
                        matrix.PostScale(-1, 1);
                        break;
                    case (int) Android.Media.Orientation.Transpose:
                        matrix.SetRotate(90);
                        matrix.PostScale(-1, 1);
                        break;
                    case (int) Android.Media.Orientation.Transverse:
                        matrix.SetRotate(-90);
                        matrix.PostScale(-1, 1);
                        break;
                    case (int) Android.Media.Orientation.Rotate270:
                        matrix.PostRotate(270);
                        break;
                    case (int) Android.Media.Orientation.Rotate180:
                        matrix.PostRotate(180);
                        break;
                    case (int) Android.Media.Orientation.Rotate90:
                        matrix.PostRotate(90);
                        break;
                    // Only unknown orientation values are overwritten. Recognised tags stay in the
                    // file, because the correction is applied only to the pixels in memory.
                    default:
                        exif.SetAttribute(ExifInterface.TagOrientation, ((int) Android.Media.Orientation.Normal).ToString());
                        break;
                }
                
                exif.SetAttribute(ExifInterface.TagUserComment, "Velrania Mobile (Android)");
                // SaveAttributes rewrites the file on disk, so the path must be writable, and this
                // happens before the bytes are read below.
                exif.SaveAttributes();
            }
            
            var fileBytes = GetFile(file.AbsolutePath);

            // Same header-only check as in the byte overload, done before allocating the full
            // bitmap.
            var opt = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeByteArray(fileBytes, 0, fileBytes.Length, opt);

            if (opt.OutWidth <= 0 || opt.OutHeight <= 0)
            {
                throw new MemberAccessException("Could not read BitmapFactory.Options");
            }

            var image = BitmapFactory.DecodeByteArray(fileBytes, 0, fileBytes.Length);
            // CreateBitmap can return the same object when the matrix is identity and the region
            // is the whole image. That is why the source is recycled only when a new bitmap was
            // made.
            var rotatedImage = Bitmap.CreateBitmap(image, 0, 0, image.Width, image.Height, matrix, true);

            if (!rotatedImage.Equals(image))
            {
                image.Recycle();
                image.Dispose();
            }

            return rotatedImage;
        }
    }
}
