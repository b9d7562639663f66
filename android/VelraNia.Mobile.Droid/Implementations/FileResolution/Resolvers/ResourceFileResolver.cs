/*
 * Resolves a resource URI whose authority names the package and whose path holds a numeric
 * resource id. It returns the entry name as FileName, the fully qualified resource name as Path
 * and a size of 0.
 */
using Android.Content;
using VelraNia.Mobile.FileResolution;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    internal sealed class ResourceFileResolver : AndroidFileResolver
    {
        public ResourceFileResolver(Context ctx, Uri uri) : base(ctx, uri)
        {
        }

        public override FileSelectionResult GetFile()
        {
            var resources = Context.PackageManager.GetResourcesForApplication(Uri.Authority);
            // Removing every slash turns a path of "/123" into 123, and a non-numeric path makes
            // int.Parse throw.
            var resourceId = int.Parse(Uri.Path.Replace("/", string.Empty));

            var resourceName = resources.GetResourceName(resourceId);
            var entryName = resources.GetResourceEntryName(resourceId);

            return new FileSelectionResult
            {
                FileName = entryName,
                SizeInBytes = 0,
                Path = resourceName,
                Source = GetStream()
            };
        }
    }
}
