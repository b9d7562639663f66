/*
 * Defines a stored file attachment and the attribute types that domain classes use to mark how
 * SQLite maps their properties. Attachment keeps file, blob and size details and its type as a raw
 * byte, and exposes that byte as an enum through a property that is not stored. AreDifferent
 * compares one record with another so callers can tell whether a stored copy has changed.
 */
using VelraNia.Mobile.Storage;
using System;

namespace VelraNia.Mobile.Domain
{
    public class Attachment: IDataAccessCompare<Attachment>
    {
        [PrimaryKey]
        public Guid AttachmentId { get; set; }

        public string FileName { get; set; }

        public string BlobName { get; set; }

        public string BlobUrl { get; set; }

        public string ThumbnailUrl { get; set; }

        public int SizeBytes { get; set; }

        public string LocalPath { get; set; }

        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Raw column behind Type; only this byte is stored, and Type casts it to and from
        /// FileContentType.FileType.
        /// </summary>
        public byte TypeCode { get; set; }

        [Ignore]
        public FileContentType.FileType Type
        {
            get { return (FileContentType.FileType)TypeCode; }
            set { TypeCode = (byte)value; }
        }

        public DateTime DateBlobUrlExpire { get; set; }

        /// <summary>
        /// Returns true if any listed field differs; AttachmentId and LocalPath are not compared,
        /// so records differing only there count as equal, and a null argument throws when its
        /// first field is read.
        /// </summary>
        public bool AreDifferent(Attachment data)
        {
            if (FileName != data.FileName
                || BlobName != data.BlobName
                || BlobUrl != data.BlobUrl
                || ThumbnailUrl != data.ThumbnailUrl
                || SizeBytes != data.SizeBytes
                || DateCreated != data.DateCreated
                || TypeCode != data.TypeCode
                || DateBlobUrlExpire != data.DateBlobUrlExpire)
            {
                return true;
            }

            return false;
        }
    }

    #region SQLite Attributes
    /// <summary>
    /// Subclasses the SQLite library's attributes so domain types can mark columns using types from
    /// this namespace.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class IgnoreAttribute : SQLite.IgnoreAttribute
    {
    }

    public class IndexedAttribute : SQLite.IndexedAttribute
    {
    }

    public class TableAttribute : SQLite.TableAttribute
    {
        public TableAttribute(string name) : base(name)
        {
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class UniqueAttribute : IndexedAttribute
    {
        /// <summary>
        /// Unique is fixed at true; assigning it throws InvalidOperationException, so any use of
        /// this attribute marks a unique index.
        /// </summary>
        public override bool Unique
        {
            get { return true; }
            set { throw new InvalidOperationException(); }
        }
    }

    /// <summary>
    /// Carries AllMembers and Conditional flags; with no AttributeUsage it may be placed on any
    /// target.
    /// </summary>
    public sealed class PreserveAttribute : System.Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Marker with no members, limited to enum declarations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class StoreAsTextAttribute : Attribute
    {
    }
    #endregion
}
