/*
 * Holds an employee's account, notification, format, kiosk and role settings, and derives a full
 * name and avatar initials from the name fields. Those two values are computed on first read and
 * then kept in private fields. Groups and Permissions are attached by the caller and are left out
 * of AreDifferent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class Employee : IDataAccessCompare<Employee>
    {
        /// <summary>
        /// Caches for FullName and AvatarText; null means not yet computed.
        /// </summary>
        private string _fullName;
        private string _avatarText;

        [PrimaryKey]
        public int EmployeeId { get; set; }

        public int CompanyId { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool IsActive { get; set; }

        public DateTime? DateDeleted { get; set; }

        /// <summary>
        /// Backing byte for EmailNotificationFollowed, whose typed view sits with the display
        /// properties below.
        /// </summary>
        public byte EmailNotificationFollowedCode { get; set; }

        /// <summary>
        /// Casts between EmailNotificationTaggedCode and the enum, so the byte holds the value.
        /// </summary>
        [Ignore]
        public EmailNotificationType EmailNotificationTagged
        {
            get => (EmailNotificationType) EmailNotificationTaggedCode;
            set => EmailNotificationTaggedCode = (byte) value;
        }

        public byte EmailNotificationTaggedCode { get; set; }

        public string Color { get; set; }

        public int DateTimeFormatInt { get; set; }

        public string KioskPin { get; set; }

        public byte RoleCode { get; set; }

        public string CompanyName { get; set; }

        public bool RecordUpdated { get; set; }

        #region Display Properties

        [Ignore]
        public EmailNotificationType EmailNotificationFollowed
        {
            get => (EmailNotificationType) EmailNotificationFollowedCode;
            set => EmailNotificationFollowedCode = (byte) value;
        }
        
        [Ignore]
        public string FullName
        {
            get
            {
                // Trims each non-blank name and joins them with a space, then caches the result.
                // FirstName " Ana " with a blank LastName gives "Ana".
                if (_fullName == null)
                {
                    var names = new List<string>();

                    if (!string.IsNullOrWhiteSpace(this.FirstName))
                    {
                        names.Add(this.FirstName.Trim());
                    }

                    if (!string.IsNullOrWhiteSpace(this.LastName))
                    {
                        names.Add(this.LastName.Trim());
                    }

                    _fullName = string.Join(" ", names);
                }

                return _fullName;
            }
        }

        [Ignore]
        public string AvatarText
        {
            get
            {
                // Takes the first text element of each trimmed, non-blank name, so a letter with a
                // combining mark or a surrogate pair stays whole. Case is kept as written:
                // FirstName "ana" and LastName "Lopez" give "aL".
                if (_avatarText == null)
                {
                    var text = string.Empty;

                    if (!string.IsNullOrWhiteSpace(this.FirstName))
                    {
                        var firstName = new StringInfo(this.FirstName.Trim());
                        if (firstName.LengthInTextElements > 0)
                        {
                            text += firstName.SubstringByTextElements(0, 1);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(this.LastName))
                    {
                        var lastName = new StringInfo(this.LastName.Trim());
                        if (lastName.LengthInTextElements > 0)
                        {
                            text += lastName.SubstringByTextElements(0, 1);
                        }
                    }
                    _avatarText = text;
                }

                return _avatarText;
            }
        }

        /// <summary>
        /// Role passes straight through to RoleCode with no cast.
        /// </summary>
        [Ignore]
        public byte Role
        {
            get => RoleCode;
            set => RoleCode = value;
        }

        #endregion

        /// <summary>
        /// Read-only cast of DateTimeFormatInt; set the int to change it.
        /// </summary>
        [Ignore]
        public CSDateTimeFormat DateTimeFormat
        {
            get => (CSDateTimeFormat) DateTimeFormatInt;
        }

        [Ignore]
        public List<Group> Groups { get; set; }

        [Ignore]
        public EmployeePermission Permissions { get; set; }

        /// <summary>
        /// Returns true on any difference in the listed fields, RecordUpdated included. EmployeeId,
        /// Groups and Permissions are left out, and DateDeleted goes through WithoutMilliSeconds on
        /// both sides.
        /// </summary>
        public bool AreDifferent(Employee data)
        {
            if (this.CompanyId != data.CompanyId ||
                this.Email != data.Email ||
                this.Password != data.Password ||
                this.FirstName != data.FirstName ||
                this.LastName != data.LastName ||
                this.IsActive != data.IsActive ||
                this.DateDeleted.WithoutMilliSeconds() != data.DateDeleted.WithoutMilliSeconds() ||
                this.EmailNotificationFollowedCode != data.EmailNotificationFollowedCode ||
                this.EmailNotificationTaggedCode != data.EmailNotificationTaggedCode ||
                this.Color != data.Color ||
                this.DateTimeFormatInt != data.DateTimeFormatInt ||
                this.KioskPin != data.KioskPin ||
                this.RoleCode != data.RoleCode ||
                this.CompanyName != data.CompanyName ||
                this.RecordUpdated != data.RecordUpdated)
            {
                return true;
            }
            return false;
        }
    }
}
