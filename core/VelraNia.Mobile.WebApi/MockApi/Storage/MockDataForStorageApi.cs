/*
 * Holds one attachment, one storage-info record with a fixed container name, and a three-byte item
 * for the mock storage API.
 */
using VelraNia.Mobile.Models;
using System;

namespace VelraNia.Mobile.WebApi.MockApi.Storage
{
    class MockDataForStorageApi
    {
        static AttachmentModel _attachmentModel = new AttachmentModel
        {
            AttachmentId = Guid.Empty,
        };

        static CloudStorageInfoModel _cloudStorageInfoModel = new CloudStorageInfoModel
        {
            ContainerName = "VelraNia"
        };

        internal static AttachmentModel GetAttachmentModel()
        {
            return _attachmentModel;
        }

        internal static CloudStorageInfoModel GetCloudStorageInfoModel()
        {
            return _cloudStorageInfoModel;
        }

        /// <summary>
        /// Unlike the other getters, this allocates a new array on each call, so a caller may
        /// change it without affecting later results.
        /// </summary>
        internal static byte[] GetStorageItem()
        {
            return new byte[] { 0, 1, 2 };
        }
    }
}
