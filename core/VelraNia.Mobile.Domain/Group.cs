/*
 * Holds a named group with a type code and created, updated and deleted dates. Member employee ids
 * sit in EmployeeIds, which starts empty.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class Group : IDataAccessCompare<Group>
    {
        /// <summary>
        /// Named values for GroupType, declared as int although GroupType is a byte.
        /// </summary>
        public const int Department = 0;
        public const int Location = 1;

        [PrimaryKey]
        public int GroupId { get; set; }

        public string Name { get; set; }

        public byte GroupType { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? UpdatedDate { get; set; }

        public DateTime? DeletedDate { get; set; }

        /// <summary>
        /// Compares the name, the type and the three dates, each date through WithoutMilliSeconds.
        /// GroupId and EmployeeIds are left out, so a membership change alone does not count.
        /// </summary>
        public bool AreDifferent(Group data)
        {
            if (
                this.Name != data.Name ||
                this.GroupType != data.GroupType ||
                this.CreationDate.WithoutMilliSeconds() != data.CreationDate.WithoutMilliSeconds() ||
                this.UpdatedDate.WithoutMilliSeconds() != data.UpdatedDate.WithoutMilliSeconds() ||
                this.DeletedDate.WithoutMilliSeconds() != data.DeletedDate.WithoutMilliSeconds())
            {
                return true;
            }
            return false;
        }

        [Ignore]
        public List<int> EmployeeIds { get; set; } = new List<int>();
    }
}
