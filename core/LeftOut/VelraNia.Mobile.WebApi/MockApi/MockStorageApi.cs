/*
 * Supplies fixed storage data for IStorageApi: one attachment record, one cloud storage info
 * record and two blob URL refresh entries. These are built once as static fields when the data
 * class is first used. MockStorageApi ignores its arguments and returns them as completed tasks.
 * The same instances come back on each call, except for the refresh list, which is a new List per
 * call holding the same two entries.
 */
namespace VelraNia.Mobile.WebApi.MockApi
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  using VelraNia.Mobile.Models;

  public static class MockDataForStorageApi
  {
    /// <summary>
    /// SizeBytes is fixed at 100. CreateAttachmentRecordAsync returns this object for any fileName
    /// and sizeBytes, so every "created" record in a run has the same AttachmentId.
    /// </summary>
    private static readonly AttachmentModel AttachmentModel = new AttachmentModel()
                                                              {
                                                                AttachmentId = Guid.NewGuid(), 
                                                                FileName = "Test.jpg", 
                                                                SizeBytes = 100, 
                                                                BlobName = "Test.jpg", 
                                                                BlobUrl = "abc", 
                                                                ThumbnailUrl = "def", 
                                                                DateCreated = DateTime.UtcNow
                                                              };

    /// <summary>
    /// RetrivalDate is set once at initialisation and does not advance between GetStorageInfo
    /// calls, even when force is true.
    /// </summary>
    private static readonly CloudStorageInfoModel CloudStorageInfoModel = new CloudStorageInfoModel()
                                                      {
                                                        Endpoint = "abc", 
                                                        SASToken = "def", 
                                                        ContainerName = "VelraNia", 
                                                        RetrivalDate = DateTime.UtcNow
                                                      };

    /// <summary>
    /// DateExpire is six days after initialisation. AttachmentId is random, so it matches neither
    /// the ids passed to RefreshBlobUrl nor AttachmentModel's id.
    /// </summary>
    private static readonly AttachmentRefreshModel AttachmentRefreshModel1 = new AttachmentRefreshModel()
                                                                             {
                                                                               AttachmentId = Guid.NewGuid(), 
                                                                               BlobUrl = "abc", 
                                                                               DateExpire = DateTime.UtcNow.AddDays(6), 
                                                                               ThumbnailBlobUrl = "def"
                                                                             };

    /// <summary>
    /// Differs from the first entry only in its own random id and the letter case of its URL
    /// strings.
    /// </summary>
    private static readonly AttachmentRefreshModel AttachmentRefreshModel2 = new AttachmentRefreshModel()
    {
      AttachmentId = Guid.NewGuid(),
      BlobUrl = "ABC",
      DateExpire = DateTime.UtcNow.AddDays(6),
      ThumbnailBlobUrl = "DEF"
    };

    internal static AttachmentModel GetAttachmentModel()
    {
      return AttachmentModel;
    }

    internal static CloudStorageInfoModel GetCloudStorageInfoModel()
    {
      return CloudStorageInfoModel;
    }

    /// <summary>
    /// Builds a new list on each call, so a caller can add to or remove from it without changing
    /// what the next call returns.
    /// </summary>
    internal static IEnumerable<AttachmentRefreshModel> GetAttachmentRefreshModels()
    {
      return new List<AttachmentRefreshModel>()
             {
               AttachmentRefreshModel1, AttachmentRefreshModel2
             };
    }
  }

  public class MockStorageApi : IStorageApi
  {
    #region Implementation of IStorageApi

    /// <summary>
    /// fileName and sizeBytes are not used; the shared AttachmentModel is returned as is.
    /// </summary>
    public Task<AttachmentModel> CreateAttachmentRecordAsync(string fileName, int sizeBytes)
    {
      return Task.FromResult(MockDataForStorageApi.GetAttachmentModel());
    }

    /// <summary>
    /// The id list is ignored; the result is always the two fixed refresh entries, whatever ids
    /// were asked for.
    /// </summary>
    public Task<IEnumerable<AttachmentRefreshModel>> RefreshBlobUrl(IEnumerable<Guid> attachmentIdList)
    {
      return Task.FromResult(MockDataForStorageApi.GetAttachmentRefreshModels());
    }

    /// <summary>
    /// lastSASRetrieval and force have no effect; every call gets the same storage info instance.
    /// </summary>
    public Task<CloudStorageInfoModel> GetStorageInfo(DateTime lastSASRetrieval, bool force = false)
    {
      return Task.FromResult(MockDataForStorageApi.GetCloudStorageInfoModel());
    }

    #endregion
  }
}
