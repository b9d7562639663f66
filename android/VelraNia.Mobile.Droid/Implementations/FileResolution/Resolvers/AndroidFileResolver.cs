using Android.Content;
using Android.Database;
using Android.Net;
using VelraNia.Mobile.FileResolution;
using System;
using System.Collections.Generic;
using System.IO;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    //This class will be used to determine the proper behavior we should
    //use to get a file for a given Uri.
    public abstract class AndroidFileResolver : IFileResolver, IDisposable
    {
        /// <summary>
        /// Column names of the open cursor, checked first so GetString and GetLong return a default
        /// instead of reading an absent column.
        /// </summary>
        private HashSet<string> _columnNames;

        protected const string DATA = "_data";

        protected Context Context;
        protected Uri Uri;
        protected ICursor Cursor;
        /// <summary>
        /// True only when the query returned a cursor with at least one row; the getters read
        /// nothing while it is false.
        /// </summary>
        protected bool CursorIsOpen;

        protected string Name
        {
            get { return GetString(global::Android.Provider.OpenableColumns.DisplayName); }
        }

        protected long Size
        {
            get { return GetLong(global::Android.Provider.OpenableColumns.Size); }
        }

        public AndroidFileResolver(Context ctx, Uri uri)
        {
            Context = ctx;
            Uri = uri;
        }

        /// <summary>
        /// Queries every column of Uri and moves to the first row. Returns false when the provider
        /// returns no cursor or an empty one.
        /// </summary>
        protected bool OpenCursor(string selection = null, string[] selectionArgs = null)
        {
            //We always want to open the Cursor, so we'll force a query.
            Cursor = Context.ContentResolver.Query(Uri, null, selection, selectionArgs, null);

            if (Cursor != null)
            {
                _columnNames = new HashSet<string>(Cursor.GetColumnNames());
                // An empty result leaves CursorIsOpen false, so Name is null and Size is 0.
                return CursorIsOpen = Cursor.MoveToFirst();
            }

            return false;
        }

        protected string GetString(string colName)
        {
            if (CursorIsOpen && _columnNames.Contains(colName))
            {
                return Cursor.GetString(Cursor.GetColumnIndex(colName));
            }

            return null;
        }

        /// <summary>
        /// Returns 0 both for a missing column and for a real size of zero; callers cannot tell
        /// them apart.
        /// </summary>
        protected long GetLong(string colName)
        {
            if (CursorIsOpen && _columnNames.Contains(colName))
            {
                return Cursor.GetLong(Cursor.GetColumnIndex(colName));
            }

            return 0;
        }

        /// <summary>
        /// Buffers the whole content in memory. The caller owns the returned stream, whose Position
        /// is left at the end of the copied data.
        /// </summary>
        protected MemoryStream GetStream()
        {
            using (var inputStream = Context.ContentResolver.OpenInputStream(Uri))
            {
                // Read the bytes in as a MemoryStream.
                var outputStream = new MemoryStream();
                inputStream.CopyTo(outputStream);

                return outputStream;
            }
        }

        /// <summary>
        /// Builds a child URI from the same scheme and authority, e.g. path "/docs" and id "7" give
        /// "/docs/7". The query and fragment of Uri are not carried over.
        /// </summary>
        protected MemoryStream GetStream(string id)
        {
            //Create a new path based on the id
            var path = Uri.Path + "/" + id;

            //Create a new Uri
            var uri = new Uri.Builder().Scheme(Uri.Scheme).Path(path).Authority(Uri.Authority).Build();

            //Create an input stream based on the new Uri
            using (var inputStream = Context.ContentResolver.OpenInputStream(uri))
            {
                //Copy the bytes to a MemoryStream
                var outputStream = new MemoryStream();
                inputStream.CopyTo(outputStream);

                return outputStream;
            }
        }

        /// <summary>
        /// Returned rather than thrown, so callers write "throw NotFound();".
        /// </summary>
        protected Exception NotFound()
        {
            return new FileNotResolvedException();
        }

        public abstract FileSelectionResult GetFile();

        /// <summary>
        /// Releases only the cursor from OpenCursor.
        /// </summary>
        public void Dispose()
        {
            Cursor?.Dispose();
        }
    }
}
