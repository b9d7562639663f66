/*
 * Holds one employee's permission flags, kiosk role and employee or group restrictions, keyed by
 * EmployeeId. The restriction type is kept as an int behind a typed property. The restricted ids
 * live in two lists that start empty. AreDifferent compares every flag and treats each id list as
 * an unordered collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class EmployeePermission : IDataAccessCompare<EmployeePermission>
    {
        /// <summary>
        /// KioskRole is a plain byte, and these constants give its three named values.
        /// </summary>
        public const byte KioskRoleNone = 0;

        public const byte KioskRoleAdmin = 1;

        public const byte KioskRoleUser = 2;

        [PrimaryKey]
        public int EmployeeId { get; set; }

        public bool MobileJobAdd { get; set; }

        public bool MobileTaskAdd { get; set; }

        public bool MobileCrewManage { get; set; }

        public bool LocationServicesRequired { get; set; }

        public bool LocationInBackground { get; set; }

        public bool EditOwnTime { get; set; }

        public bool EditOwnTimeNotes { get; set; }

        public bool ViewWhosWorking { get; set; }

        public bool ViewTimeSheets { get; set; }

        public bool EditTimeSheets { get; set; }

        public bool ViewSchedules { get; set; }

        public bool EditSchedules { get; set; }

        public bool KioskEnabled { get; set; }

        public byte KioskRole { get; set; }

        public bool RequirePhotoCapture { get; set; }

        public bool UsesTimeOff { get; set; }

        public bool EditJobs { get; set; }

        public bool EditCustomers { get; set; }

        public bool ViewQuotes { get; set; }

        public bool EditQuotes { get; set; }

        public bool ViewInvoices { get; set; }
        
        public bool EditInvoices { get; set; }

        public int RestrictionTypeEmployeeCode { get; set; }

        /// <summary>
        /// Casts between RestrictionTypeEmployeeCode and CSRestrictionType, so the int is the only
        /// field behind it.
        /// </summary>
        [Ignore]
        public CSRestrictionType RestrictionTypeEmployee 
        {
            get
            {
                return (CSRestrictionType)RestrictionTypeEmployeeCode;
            }
            set
            {
                RestrictionTypeEmployeeCode = (int)value;
            }
        }

        /// <summary>
        /// Returns true when any flag, KioskRole or the restriction code differs, or when the id
        /// lists differ. Lists match when their counts are equal and every id of this list is found
        /// in the other, so [3, 5] and [5, 3] match. Count is read directly, so both lists must be
        /// non-null on both objects. EmployeeId is not compared.
        /// </summary>
        public bool AreDifferent(EmployeePermission data)
        {
            if (this.MobileJobAdd != data.MobileJobAdd ||
                this.MobileTaskAdd != data.MobileTaskAdd ||
                this.MobileCrewManage != data.MobileCrewManage ||
                this.LocationServicesRequired != data.LocationServicesRequired ||
                this.LocationInBackground != data.LocationInBackground ||
                this.EditOwnTime != data.EditOwnTime ||
                this.EditOwnTimeNotes != data.EditOwnTimeNotes ||
                this.ViewWhosWorking != data.ViewWhosWorking ||
                this.ViewTimeSheets != data.ViewTimeSheets ||
                this.EditTimeSheets != data.EditTimeSheets ||
                this.ViewSchedules != data.ViewSchedules ||
                this.EditSchedules != data.EditSchedules ||
                this.KioskEnabled != data.KioskEnabled ||
                this.KioskRole != data.KioskRole ||
                this.RequirePhotoCapture != data.RequirePhotoCapture ||
                this.UsesTimeOff != data.UsesTimeOff ||
                this.EditJobs != data.EditJobs ||
                this.EditCustomers != data.EditCustomers ||
                this.ViewQuotes != data.ViewQuotes ||
                this.EditQuotes != data.EditQuotes ||
                this.ViewInvoices != data.ViewInvoices ||
                this.EditInvoices != data.EditInvoices ||
                this.RestrictEmployeeIds.Count != data.RestrictEmployeeIds.Count || 
                !this.RestrictEmployeeIds.All(data.RestrictEmployeeIds.Contains) ||
                this.RestrictGroupIds.Count != data.RestrictGroupIds.Count || 
                !this.RestrictGroupIds.All(data.RestrictGroupIds.Contains) ||
                this.RestrictionTypeEmployeeCode != data.RestrictionTypeEmployeeCode)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts as an empty list, so AreDifferent can read Count without a null check.
        /// </summary>
        [Ignore]
        public List<int> RestrictEmployeeIds { get; set; } = new List<int>();

        [Ignore]
        public List<int> RestrictGroupIds { get; set; } = new List<int>();
    }
}
