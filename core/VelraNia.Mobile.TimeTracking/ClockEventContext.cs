/*
 * Holds one EmployeeState per employee id, built once from a sequence, and answers lookups by a
 * single id or a set of ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.TimeTracking.States;

namespace VelraNia.Mobile.TimeTracking
{
    public class ClockEventContext
    {
        private readonly IDictionary<int, EmployeeState> _currentState;

        public IEnumerable<EmployeeState> CurrentState => _currentState.Values;
        public EmployeeState this[int employeeId]
        {
            get
            {
                if (_currentState.TryGetValue(employeeId, out var current))
                {
                    return current;
                }
                // Unknown ids get a stub that is not added to the dictionary.
                return EmployeeState.CreateStub(employeeId);
            }
        }

        public ClockEventContext(IEnumerable<EmployeeState> states)
        {
            // Duplicate employee ids make ToDictionary throw.
            _currentState = states.ToDictionary(x => x.Employee.EmployeeId);
        }

        /// <summary>
        /// Ids with no stored state are skipped, unlike the indexer.
        /// </summary>
        public IEnumerable<EmployeeState> ForOnly(IEnumerable<int> employeeIds)
            => ForOnly(employeeIds.ToHashSet());

        public IEnumerable<EmployeeState> ForOnly(HashSet<int> employeeIds)
            => CurrentState.Where(b => employeeIds.Contains(b.Employee.EmployeeId));
    }
}
