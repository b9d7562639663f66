using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;

using ContactsContract = Android.Provider.ContactsContract;

namespace VelraNia.Mobile.Droid.ContentProviders
{
    /*
     * This is a stub content provider so that Android doesn't throw an exception
     * when you refer to the content provider in the manifest.
     * 
     * It is needed for a sync adapter.
     */

    [ContentProvider(new[] { "com.phonegap.velrania.provider.sync" },
        Exported = false,
        Syncable = true)]
    public class SyncContentProvider : ContentProvider
    {
        // Returning true reports a successful start. The provider holds no data, so there is
        // nothing to set up.
        public override bool OnCreate()
        {
            return true;
        }

        // Every operation is a no-op. Deletes and updates report zero rows, and inserts, queries
        // and type lookups return null.
        public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            return 0;
        }

        public override string GetType(Android.Net.Uri uri)
        {
            return null;
        }

        public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            return null;
        }

        public override ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }

        public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs)
        {
            return 0;
        }
    }
}
