/*
 * Base class for resolvers that turn a content URI into a FileSelectionResult. It queries the
 * content resolver for metadata and reads the whole content into memory. Subclasses call
 * OpenCursor first, then read Name, Size or other columns from the first row, and finally copy the
 * content with GetStream. The cursor stays open until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Database;
using Android.Net;
using VelraNia.Mobile.FileResolution;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    public abstract class AndroidFileResolver : IFileResolver, IDisposable
    {
        protected Context Context;
        protected Uri Uri;

        /// <summary>
        /// Column names of the current cursor, filled by OpenCursor. Lookups use it to return a
        /// default when a provider omits a column, instead of failing.
        /// </summary>
        private HashSet<string> _columnNames;

        protected ICursor Cursor;
        protected bool CursorIsOpen;

        public AndroidFileResolver(Context ctx, Uri uri)
        {
            Context = ctx;
            Uri = uri;
        }

        /// <summary>
        /// Both properties read the first row, so they give null or 0 until OpenCursor has returned
        /// true.
        /// </summary>
        protected string Name => GetString("_display_name");

        protected long Size => GetLong("_size");

        public abstract FileSelectionResult GetFile();

        protected bool OpenCursor(string selection = null, string[] selectionArgs = null)
        {
            // A null projection asks for every column the provider exposes.
            Cursor = Context.ContentResolver.Query(Uri, null, selection, selectionArgs, null);

            if (Cursor == null) return false;

            _columnNames = new HashSet<string>(Cursor.GetColumnNames());

            // CursorIsOpen is true only when the query returned at least one row. An empty result
            // leaves it false while Cursor is still assigned, so Dispose still releases that
            // cursor.
            return CursorIsOpen = Cursor.MoveToFirst();
        }

        protected string GetString(string colName)
        {
            return CursorIsOpen && _columnNames.Contains(colName) ? Cursor.GetString(Cursor.GetColumnIndex(colName)) : null;
        }

        protected long GetLong(string colName)
        {
            return CursorIsOpen && _columnNames.Contains(colName) ? Cursor.GetLong(Cursor.GetColumnIndex(colName)) : 0;
        }

        /// <summary>
        /// Copies the whole content into a MemoryStream. Its Position is left at the end of the
        /// data, so a reader must seek to 0 first.
        /// </summary>
        protected MemoryStream GetStream()
        {
            using (var stream = Context.ContentResolver.OpenInputStream(Uri))
            {
                var ms = new MemoryStream();
                stream.CopyTo(ms);
                return ms;
            }
        }

        protected MemoryStream GetStream(string id)
        {
            var path = Uri.Path + "/" + id;
            var newUri = new Uri.Builder()
                .Scheme(Uri.Scheme)
                .Path(path)
                .Authority(Uri.Authority)
                .Build();

            using (var stream = Context.ContentResolver.OpenInputStream(newUri))
            {
                var ms = new MemoryStream();
                stream.CopyTo(ms);
                return ms;
            }
        }

        protected Exception NotFound()
        {
            return new FileNotResolvedException();
        }

        public void Dispose()
        {
            Cursor?.Dispose();
        }
    }
}
