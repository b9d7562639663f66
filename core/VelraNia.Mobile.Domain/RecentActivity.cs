/*
 * Stored record of a recent activity. It records what kind of item it concerns, identified by an
 * int or a Guid, whether the item was viewed or used, and when.
 */
using SQLite.Net.Attributes;
using VelraNia.Mobile.Domains;
using System;

namespace VelraNia.Mobile.Domain
{
    public class RecentActivity
    {
        [PrimaryKey]
        [AutoIncrement]
        public int RecentActivityId { get; set; }

        /// <summary>
        /// Both enums are byte-backed and stored through their code columns. The Ignore attribute
        /// keeps the enum properties out of the table.
        /// </summary>
        [Ignore]
        public RecentActivityAssociationType AssociationType 
        { 
            get { return (RecentActivityAssociationType)this.AssociationTypeCode; }
            set { this.AssociationTypeCode = (byte)value; }
        }

        public byte AssociationTypeCode { get; set; }

        /// <summary>
        /// Both ids are nullable, so a row can carry an int id, a Guid id or neither.
        /// </summary>
        public int? AssociationId { get; set; }

        public Guid? AssociationGuid { get; set; }

        [Ignore]
        public RecentActivityDateTimeType DateTimeType 
        { 
            get { return (RecentActivityDateTimeType)this.DateTimeTypeCode; }
            set { this.DateTimeTypeCode = (byte)value; }
        }

        public byte DateTimeTypeCode { get; set; }

        public DateTime DateTimeRecorded { get; set; }
    }

}
