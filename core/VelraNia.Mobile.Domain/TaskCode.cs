/*
 * Stored task code row with name, code, restriction type and status fields. Trimmed and combined
 * display strings are computed when read and are not stored, and neither are the lists of
 * restricted employee and group ids.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Domain
{
    public class TaskCode : IDataAccessCompare<TaskCode>
    {
        /// <summary>
        /// Filled on the first read of NameAndCode and not reset by the Name or Code setters, so
        /// that first computed value is returned on every later read.
        /// </summary>
        string _nameAndCode;

        [PrimaryKey]
        public int TaskId { get; set; }

        public string Name { get; set; }

        [Ignore]
        public string NameTrim
        {
            // IsNullOrEmpty lets a whitespace-only name through to Trim, which still yields an
            // empty string.
            get { return string.IsNullOrEmpty(Name) ? string.Empty : Name.Trim(); }
        }

        public string Code { get; set; }

        [Ignore]
        public string CodeTrim
        {
            get { return string.IsNullOrEmpty(Code) ? string.Empty : Code.Trim(); }
        }

        public int RestrictionTypeEmployeeInt { get; set; }

        public System.DateTime? LastUsed { get; set; }

        public bool IsActive { get; set; }

        public bool RecordUpdated { get; set; }

        public System.DateTime? DateDeleted { get; set; }

        /// <summary>
        /// Int column exposed as CSRestrictionType; a stored 1 reads as Restricted, which is also
        /// named ListedGroups and OnlyRestrictedTasks.
        /// </summary>
        [Ignore]
        public CSRestrictionType RestrictionTypeEmployee
        {
            get { return (CSRestrictionType)this.RestrictionTypeEmployeeInt; }
            set { this.RestrictionTypeEmployeeInt = (int) value; }
        }

        [Ignore]
        public List<int> RestrictedEmployeeIds { get; set; } = new List<int>();

        [Ignore]
        public List<int> RestrictedGroupIds { get; set; } = new List<int>();

        [Ignore]
        public string NameAndCode
        {
            get
            {
                // Blank parts are skipped: Name " Paint " with Code "P1" gives "Paint - P1", an
                // empty Code gives just "Paint", and both blank gives an empty string, which is
                // also cached.
                if (this._nameAndCode == null)
                {
                    var values = new List<string>();
                    if (!string.IsNullOrWhiteSpace(Name))
                        values.Add(Name.Trim());

                    if (!string.IsNullOrWhiteSpace(Code))
                        values.Add(Code.Trim());

                    this._nameAndCode = string.Join(" - ", values);
                }
                return this._nameAndCode;
            }
        }

        /// <summary>
        /// Compares every stored field except TaskId. DateDeleted goes through WithoutMilliSeconds,
        /// LastUsed is compared exactly, and the restriction lists are not checked.
        /// </summary>
        public bool AreDifferent(TaskCode data)
        {
            if (Name != data.Name || Code != data.Code || RestrictionTypeEmployeeInt != data.RestrictionTypeEmployeeInt
                || LastUsed != data.LastUsed || IsActive != data.IsActive || RecordUpdated != data.RecordUpdated || DateDeleted.WithoutMilliSeconds() != data.DateDeleted.WithoutMilliSeconds())
                return true;

            return false;
        }
        
    }
}
