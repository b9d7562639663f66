// Stand-in for the DeepEqual package (namespace DeepEqual.Syntax), which no registry here serves.
// IsDeepEqual compares two object graphs member by member with CompareNETObjects.
using KellermanSoftware.CompareNetObjects;

namespace DeepEqual.Syntax
{
    public static class ObjectExtensions
    {
        public static bool IsDeepEqual(this object actual, object expected)
        {
            return new CompareLogic().Compare(actual, expected).AreEqual;
        }
    }
}
