/*
 * Returns the assembly containing this class, via Assembly.GetExecutingAssembly.
 */
using System.Reflection;

namespace VelraNia.Mobile.UI
{
    public static class PlatformAssemblies
    {
        public static Assembly GetExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }
    }
}
