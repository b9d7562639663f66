/*
 * Declares a paired Wait and Release, keyed by the type argument T.
 */
namespace VelraNia.Mobile.Services.Synchronization
{
    public interface ISyncScope<T>
    {
        void Wait();
        void Release();
    }
}
