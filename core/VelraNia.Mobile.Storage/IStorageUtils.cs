/*
 * Adds file-info and file-byte reads by path to the image resizer contract.
 */
namespace VelraNia.Mobile.Storage
{
    public interface IStorageUtils : IImageResizer
    {
        FileDescription GetFileInfo(string filePath);
        byte[] GetFile(string fullFilePath);
    }
}
