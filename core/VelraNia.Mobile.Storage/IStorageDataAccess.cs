/*
 * Declares asynchronous creation of an attachment record from an attachment source.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.Storage
{
    public interface IStorageDataAccess
    {
        Task<AttachmentCreationResult> CreateAttachmentRecordAsync(AttachmentSource source);
    }
}
