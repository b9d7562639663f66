/*
 * Supplies an IDialogs instance through its single factory method, GetDialogs.
 */
namespace VelraNia.Mobile.Interfaces
{
    public interface IDialogsFactory
    {
        IDialogs GetDialogs();
    }
}
