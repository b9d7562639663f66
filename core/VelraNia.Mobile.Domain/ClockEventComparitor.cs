/*
 * Lets collections and LINQ compare clock events by their contents, using the DeepEqual library.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Models;
using DeepEqual.Syntax;

namespace VelraNia.Mobile.Domain
{
    public class ClockEventComparitor : IEqualityComparer<ClockEvent>
    {
        public bool Equals(ClockEvent x, ClockEvent y)
        {
            // Compares member values recursively rather than object references.
            return x.IsDeepEqual(y);
        }

        public int GetHashCode(ClockEvent ce)
        {
            return ce.GetHashCode();
        }
    }
}
