/*
 * Contract for picking a file asynchronously and opening a described file source.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.FileResolution
{
    public interface IFileSelector
    {
        Task<FileSelectionResult> SelectFileAsync();
        void OpenFile(FileSource fileSource);
    }
}
