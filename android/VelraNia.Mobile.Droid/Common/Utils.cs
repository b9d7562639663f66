/*
 * Static helpers for Android screens: building camera capture intents and handling their output
 * across the API 29 storage change, resolving files from URIs in an Intent, choosing icons and
 * colours for non-image file types, unit conversion, and building truncated "More" and "Less" text
 * for expandable text views. The camera helpers work as a set: GetIntentWithFileForOpenCamera
 * chooses a target file, GetOpenCameraIntent points the camera at a MediaStore row or a
 * FileProvider URI for it, and DeleteUri and ScanMediaFromFileIfOldVersion handle the row or file
 * afterwards using the same SDK check.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Text.Style;
using Android.Graphics;
using Android.Media;
using Android.Views;
using Android.Widget;
using Java.IO;
using AndroidX.Core.Content;
using VelraNia.Mobile.Droid.Implementations.FileResolution;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Storage;
using VelraNia.Support.Droid;
using System;
using System.Collections.Generic;
using Application = Android.App.Application;
using Environment = Android.OS.Environment;
using Math = System.Math;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Common
{
    public class Utils
    {
        /// <summary>
        /// Extra key under which GetIntentWithFileForOpenCamera stores the target Java.IO.File.
        /// </summary>
        public const string OutputFileKey = "output_file";

        public static Intent GetOpenCameraIntent(Context context, Java.IO.File photoFile)
        {
            // On API 29 and later the photo goes into a new MediaStore row under Pictures/VelraNia
            // named after photoFile, so the file is used only for its name. Earlier versions give
            // the camera a FileProvider URI for photoFile, with the package name plus ".provider"
            // as authority.
            var intent = new Intent(MediaStore.ActionImageCapture);
            var outputUri = MediaStore.Images.Media.GetContentUri("external_primary");
            
            if ((int) Build.VERSION.SdkInt >= 29)
            {
                var values = new ContentValues();
                values.Put(MediaStore.MediaColumns.DisplayName, photoFile.Name); // define the file's name
                values.Put(MediaStore.MediaColumns.MimeType, "image/jpeg"); // Add content type
                values.Put(MediaStore.MediaColumns.OwnerPackageName, Application.Context.PackageName ?? "");
                values.Put(MediaStore.MediaColumns.RelativePath, "Pictures/VelraNia");
                
                // Inserting the row yields the content URI the camera app writes into.
                var uriToTake = context.ApplicationContext.ContentResolver.Insert(outputUri, values);
                
                intent.PutExtra(MediaStore.ExtraOutput, uriToTake);
            }
            else
            {
                outputUri = FileProvider.GetUriForFile(context, Application.Context.PackageName + ".provider", photoFile);
                intent.PutExtra(MediaStore.ExtraOutput, outputUri);
            }
            
            // Lets the receiving camera app write to and read from the output URI.
            intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            
            return intent;
        }

        public static Intent GetIntentWithFileForOpenCamera(Context context)
        {
            // Below API 29 the shared Pictures directory is used; from 29 the app-specific
            // external Pictures directory.
            var path = (int)Build.VERSION.SdkInt < 29 ? 
                Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures)
            : context.GetExternalFilesDir(Environment.DirectoryPictures);

            var storageDir = new Java.IO.File(path, "VelraNia");

            // Mkdirs also creates missing parent folders.
            if (!storageDir.Exists())
                storageDir.Mkdirs();

            // The name carries the UTC time to the second: CSIMG_ followed by 14 digits and .jpg.
            var photoFile = new Java.IO.File(storageDir, $"CSIMG_{DateTime.UtcNow.ToString("yyyyMMddHHmmss")}.jpg");
            var intent = GetOpenCameraIntent(context, photoFile);
            
            intent.PutExtra(Utils.OutputFileKey, photoFile);

            return intent;
        }

        /// <summary>
        /// Removes MediaStore rows only on API 29 and later, matching where GetOpenCameraIntent
        /// inserts them; on older versions or for a null URI it does nothing.
        /// </summary>
        public static void DeleteUri(Context context, Uri uri)
        {
            if ((int) Build.VERSION.SdkInt >= 29 && uri != null)
            {
                context.ApplicationContext.ContentResolver
                    .Delete(uri, null, null); // deletes
            }
        }
        
        /// <summary>
        /// Below API 29 the file is scanned so it appears in the gallery, and a file URI for it is
        /// returned; from 29 the URI passed in is returned unchanged.
        /// </summary>
        public static Android.Net.Uri ScanMediaFromFileIfOldVersion(Context context, Java.IO.File file, Android.Net.Uri uri)
        {
            // Use MediaStore if SDK_INT >= 29. Else use old-school media scanner notifier.
            if ((int) Build.VERSION.SdkInt < 29)
            {
                // Have media scanner discover the new photo
                // Make the picture visible in the gallery
                var contentUri = Uri.FromFile(file);
                MediaScannerConnection.ScanFile(context, new string[] {file.AbsolutePath}, new string[] {file.Name}, null);
                return contentUri;
            }
            else
            {
                return uri;
            }
        }

        /// <summary>
        /// The factory picks a resolver for the URI, and the resolver is disposed once GetFile
        /// returns.
        /// </summary>
        public static FileSelectionResult GetFileFromUri(Uri uri, IStorageUtils storageUtils)
        {
            var fileResolverFactory = new FileResolverFactory();
            
            using (var resolver = fileResolverFactory.GetFileResolver(uri, storageUtils))
            {
                return resolver.GetFile();
            }
        }

        public static IEnumerable<FileSelectionResult> GetFilesFromIntent(Intent intent, IStorageUtils storageUtils)
        {
            var fileResolverFactory = new FileResolverFactory();
            // When ClipData is null, a one-item ClipData is built from the intent's Data and Type,
            // so the same loop handles single and multiple selections.
            var clipData = intent.ClipData ?? new ClipData("", new[] { intent.Type }, new ClipData.Item(intent.Data));
            
            // This is a lazy iterator: nothing resolves until enumerated, and each resolver stays
            // open until the caller asks for the next item or disposes the enumeration.
            for (int i = 0; i < clipData.ItemCount; i++)
            {
                ClipData.Item item = clipData.GetItemAt(i);
                
                using (var resolver = fileResolverFactory.GetFileResolver(item.Uri, storageUtils))
                {
                    FileSelectionResult file = resolver.GetFile();
                    yield return file;
                }
            }
        }

        /// <summary>
        /// Image types throw, so callers must handle images separately; every other listed type
        /// maps to a drawable and anything unlisted gets the generic attachment icon.
        /// </summary>
        public static int GetThumbnailImageResource(FileContentType.FileType fileType)
        {
            if (fileType == FileContentType.FileType.Image)
                throw new NotSupportedException("Image file types are not supported here.");

            switch (fileType)
            {
                case FileContentType.FileType.Audio:
                    return Resource.Drawable.ic_volume_up_custom_48dp;
                case FileContentType.FileType.Spreadsheet:
                    return Resource.Drawable.thumbnail_spreadsheet;
                case FileContentType.FileType.PDF:
                    return Resource.Drawable.ic_picture_as_pdf_custom_48dp;
                case FileContentType.FileType.Video:
                    return Resource.Drawable.thumbnail_video;
                case FileContentType.FileType.Document:
                    return Resource.Drawable.ic_insert_drive_file_custom_48dp;
                case FileContentType.FileType.Folder:
                    return Resource.Drawable.ic_folder_custom_48dp;
                case FileContentType.FileType.Calendar:
                    return Resource.Drawable.thumbnail_calendar;
                case FileContentType.FileType.VCard:
                    return Resource.Drawable.ic_person_custom_48dp;
                case FileContentType.FileType.Presentation:
                    return Resource.Drawable.thumbnail_slides;
                default:
                    return Resource.Drawable.ic_attach_file_black_24dp;
            }
        }

        /// <summary>
        /// Same contract as GetThumbnailImageResource, but returns a colour and a one-character
        /// icon string; unlisted types get black with a default character.
        /// </summary>
        public static (Color color, string iconText) GetMaterialIconImageResource(Context context, FileContentType.FileType fileType)
        {
            if (fileType == FileContentType.FileType.Image)
                throw new NotSupportedException("Error: GetMaterialIconImageResource - Image file types are not supported here.");

            switch (fileType)
            {
                case FileContentType.FileType.Audio:
                    return (GetResourceColor(context, Resource.Color.primary), "\uE050");
                case FileContentType.FileType.Spreadsheet:
                    return (GetResourceColor(context, Resource.Color.add), "\uE228");
                case FileContentType.FileType.PDF:
                    return (GetResourceColor(context, Resource.Color.gsd_orange), "\uE415");
                case FileContentType.FileType.Video:
                    return (GetResourceColor(context, Resource.Color.primary), "\uE404");
                case FileContentType.FileType.Document:
                    return (GetResourceColor(context, Resource.Color.primary_action), "\uE24D");
                case FileContentType.FileType.Folder:
                    return (GetResourceColor(context, Resource.Color.standard_medium_text), "\uE2C7");
                case FileContentType.FileType.Calendar:
                    return (GetResourceColor(context, Resource.Color.gsd_orange), "\uE24F");
                case FileContentType.FileType.VCard:
                    return (GetResourceColor(context, Resource.Color.primary), "\uE7FD");
                case FileContentType.FileType.Presentation:
                    return (GetResourceColor(context, Resource.Color.bright_orange), "\uE3E0");
                default:
                    return (GetResourceColor(context, Resource.Color.black), "\uE226");
            }
        }

        public static int GetResourceDimensionPixelSize(Context ctx, int id)
        {
            return ctx.Resources.GetDimensionPixelSize(id);
        }

        public static Color GetResourceColor(Context ctx, int id)
        {
            return new Color(ContextCompat.GetColor(ctx, id));
        }

        /// <summary>
        /// Scales by DensityDpi / 160, the baseline density; e.g. 16 dp at 480 dpi gives 16 * 3 =
        /// 48 px, and at 420 dpi 16 * 2.625 = 42 px.
        /// </summary>
        public static int DpToPx(Context ctx, int dp)
        {
            return (int)Math.Round(dp * ((int) ctx.Resources.DisplayMetrics.DensityDpi / 160f), 0);
        }

        /// <summary>
        /// Needs textview to be laid out already, because the cut point comes from its Layout: end
        /// is the index just past the last visible character of zero-based line maxLineLength - 1.
        /// </summary>
        public static SpannableString GetReadMoreString(Context context, TextView textview, string str, int maxLineLength)
        {
            var readMore = "More";
            var suffix = "...  " + readMore;
            var end = textview.Layout.GetLineVisibleEnd(maxLineLength - 1);
            
            // set line max before changing string
            textview.SetMaxLines(maxLineLength);

            // Text that already fits is returned without a suffix.
            if (str.Length <= end)
            {
                return new SpannableString(str);
            }

            var lines = str.Substring(0, end).Split('\n');
            var lastLine = lines.Length - 1;

            if (lastLine >= 0 && lastLine < lines.Length)
            {
                var currentLine = lines[lastLine];
                // The suffix "...  More" is 9 characters. A last line of 17 characters keeps its
                // first 8 and gets the suffix, staying 17 long; a line of 9 or fewer just has the
                // suffix appended.
                var lengthBeforeSuffix = currentLine.Length - suffix.Length;

                if (lengthBeforeSuffix > 0) // Just remove couple letters from the end to make room for 'More'
                    lines[lastLine] = currentLine.Substring(0, lengthBeforeSuffix) + suffix;
                else
                    lines[lastLine] = currentLine + suffix;
            }

            var newStr = string.Join("\n", lines);
            var spannable = new SpannableString(newStr);

            // LastIndexOf finds the appended More rather than an earlier occurrence, and only that
            // word is coloured gray.
            if (newStr.LastIndexOf(readMore) >= 0)
            {
                var startIndex = newStr.LastIndexOf(readMore);

                spannable.SetSpan(new ForegroundColorSpan(Utils.GetResourceColor(context, Resource.Color.gray_60)), startIndex, startIndex + readMore.Length, SpanTypes.ExclusiveExclusive);
            }

            return spannable;
        }

        public static SpannableString GetReadLessString(Context context, string str)
        {
            var readLess = "Less";
            // Two spaces separate the text from the gray "Less" marker; LastIndexOf finds the
            // appended word even if the text itself contains Less.
            var newStr = str + "  " + readLess;
            var spannable = new SpannableString(newStr);
            var startIndex = newStr.LastIndexOf(readLess);

            spannable.SetSpan(new ForegroundColorSpan(GetResourceColor(context, Resource.Color.gray_60)), startIndex, startIndex + readLess.Length, SpanTypes.ExclusiveExclusive);

            return spannable;
        }

        public static ViewStates ViewState(bool visible)
        {
            return visible ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Any exception from ParseColor returns false with the primary colour in parsedColor, so
        /// callers always get a usable colour.
        /// </summary>
        public static bool TryParseColor(Context context, string color, out Color parsedColor)
        {
            try
            {
                parsedColor = Color.ParseColor(color);
                return true;
            }
            catch (Exception)
            {
                parsedColor = GetResourceColor(context, Resource.Color.primary);
                return false;
            }
        }
    }
}
