// Stand-in for the SQLite.Net.Attributes namespace of the SQLite.Net-PCL package, which no registry here serves.
// The attribute hands on to sqlite-net-pcl's own (namespace SQLite), so sqlite-net honours it.
namespace SQLite.Net.Attributes
{
    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }
}
