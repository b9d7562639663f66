/*
 * Outcome of an upload, built only through its two factories: FromResult fills the blob name, URL,
 * container, size and optional thumbnail URL, while FromError sets just the message.
 */
namespace VelraNia.Mobile.Storage
{
    public class UploadResult
    {
        public string Error { get; private set; }

        /// <summary>
        /// IsError depends only on Error being non-null; FromResult leaves Error null, so its
        /// results count as successes.
        /// </summary>
        public bool IsError => Error != null;

        public string BlobName { get; private set; }

        public string Container { get; private set; }

        public string BlobUrl { get; private set; }

        public int SizeBytes { get; private set; }

        public string ThumbnailUrl { get; private set; }

        private UploadResult()
        {

        }

        internal static UploadResult FromResult(string url, string blobName, string container, int size, string thumbnail = null)
        {
            return new()
            {
                BlobName = blobName,
                BlobUrl = url,
                Container = container,
                SizeBytes = size,
                ThumbnailUrl = thumbnail
            };
        }

        internal static UploadResult FromError(string message)
        {
            return new()
            {
                Error = message
            };
        }
    }
}
