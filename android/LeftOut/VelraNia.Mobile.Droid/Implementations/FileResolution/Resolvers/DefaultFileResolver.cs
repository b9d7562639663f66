/*
 * Resolves URIs that have no dedicated resolver. It first reads metadata from the content
 * resolver, taking the path from the "_data" column. Otherwise it treats the URI path as a
 * file-system path through App.StorageUtils, and if neither works it throws
 * SourceNotSupportedException.
 */
using System;
using System.IO;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.FileResolution;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    public sealed class DefaultFileResolver : AndroidFileResolver
    {
        public DefaultFileResolver(Context context, Uri uri) : base(context, uri)
        {
        }

        public override FileSelectionResult GetFile()
        {
            if (OpenCursor())
            {
                return new FileSelectionResult
                {
                    FileName = Name,
                    Path = GetString("_data"),
                    SizeInBytes = Size,
                    Source = GetStream()
                };
            }

            // try and handle file manager with documents ui
            var fileInfo = App.StorageUtils.GetFileInfo(Uri.Path);
            // A null description sends control to the exception below. When one is found, the
            // content is still read through the content resolver, not from the path.
            if (fileInfo != null)
            {
                return new FileSelectionResult
                {
                    FileName = fileInfo.Name,
                    Path = fileInfo.FullPathAndName,
                    SizeInBytes = fileInfo.SizeInBytes,
                    Source = GetStream()
                };
            }

            throw new SourceNotSupportedException();
        }

    }
}
