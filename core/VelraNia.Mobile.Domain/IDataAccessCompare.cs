/*
 * Contract for comparing a record with another of the same type; true means some compared field
 * differs.
 */
namespace VelraNia.Mobile.Domain
{
    public interface IDataAccessCompare<T>
    {
        bool AreDifferent(T data);
    }
}
