/*
 * Contract for producing a file selection result synchronously.
 */
namespace VelraNia.Mobile.FileResolution
{
    public interface IFileResolver
    {
        FileSelectionResult GetFile();
    }
}
