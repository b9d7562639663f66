/*
 * Stores clock event breaks through the shared SQLite base, overriding only Delete and DeleteAll
 * so that both go through one routine keyed on LocalClockEventId.
 */
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Core.ClockEvents
{
    public class ClockEventBreakDataAccess : SharedSQLiteDataAccess<ClockEventBreak>
    {
        /// <summary>
        /// Id sets smaller than this use a Contains predicate in the query; larger ones load every
        /// break and filter in memory.
        /// </summary>
        public int InClauseLimit = 900;

        public ClockEventBreakDataAccess(IVelraNiaDatabase db) : base(db)
        {
        }

        public override int Delete(ClockEventBreak clockEventBreak)
        {
            if (clockEventBreak == null)
            {
                return 0;
            }

            var clockEventBreakList = new List<ClockEventBreak>() { clockEventBreak };
            return DeleteAllChildData(clockEventBreakList);
        }

        public override int DeleteAll(IEnumerable<ClockEventBreak> clockEventBreakList)
        {
            if (clockEventBreakList.IsNullOrEmpty())
            {
                return 0;
            }

            return DeleteAllChildData(clockEventBreakList);
        }

        private int DeleteAllChildData(IEnumerable<ClockEventBreak> clockEventBreakList)
        {
            var resultCount = 0;

            if (!clockEventBreakList.IsNullOrEmpty())
            {
                // Collects the clock events the given breaks belong to, to look up stored breaks
                // for the same clock events.
                var localClockEventIdHashSet = clockEventBreakList.Select(a => a.LocalClockEventId).ToHashSet();
                if (!localClockEventIdHashSet.IsNullOrEmpty())
                {
                    var useInClause = localClockEventIdHashSet.Count < InClauseLimit;
                    var clockEventBreakListToDelete = useInClause ? GetBase(_ => localClockEventIdHashSet.Contains(_.LocalClockEventId)).ToNullSafeList() : GetBase().EmptyIfNull().Where(a => localClockEventIdHashSet.Contains(a.LocalClockEventId)).ToList();
                    if (!clockEventBreakListToDelete.IsNullOrEmpty())
                    {
                        // The lookup acts only as a gate. When no stored break shares a
                        // LocalClockEventId, nothing is deleted and 0 is returned. Otherwise the
                        // breaks passed in, not the ones found, go to base.DeleteAll, and its
                        // count is returned.
                        resultCount += base.DeleteAll(clockEventBreakList);
                    }
                }
            }

            return resultCount;
        }
    }
}
