/*
 * Models a job with display text built from its name and number. NameTrim and JobNumberTrim return
 * trimmed text, and NameAndNumber joins both parts. CompareTo orders jobs by that joined text.
 * Restriction id lists, attachments, and the related address, geofence, stage and customer objects
 * sit in Ignore-marked members. AreDifferent compares the stored fields.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Extensions;
namespace VelraNia.Mobile.Domain
{
    public class Job : IComparable, IDataAccessCompare<Job>
    {
        [PrimaryKey]
        public int JobId { get; set; }
        public int JobStageId { get; set; }
        public string? Name { get; set; }
        [Ignore]
        public string? NameTrim
        {
            get
            {
                // IsNullOrEmpty lets a whitespace-only Name through, and Trim then turns it into
                // an empty string, so the result is never null. JobNumberTrim works the same way.
                if(!string.IsNullOrEmpty(Name))
                    return Name!.Trim();
                return string.Empty;
            }
        }
        public string? JobNumber { get; set; }
        [Ignore]
        public string? JobNumberTrim 
        { 
            get
            {
                if (!string.IsNullOrEmpty(JobNumber))
                    return JobNumber!.Trim();
                return string.Empty;
            }
        }
        public string? Description { get; set; }
        public CSRestrictionType RestrictionTypeEmployee { get; set; }
        public CSRestrictionType RestrictionTypeTask { get; set; }
        public DateTime? LastUsed { get; set; }
        public string? Color { get; set; }

        private string? _nameAndNumber = null;
        [Ignore]
        public string? NameAndNumber 
        {
            get
            {
                // Built on the first read and cached in _nameAndNumber, so later changes to Name
                // or JobNumber are not reflected. Blank parts are skipped: Name " Roof " with
                // JobNumber "J12" gives "Roof - J12", Name alone gives "Roof", and neither gives
                // an empty string.
                if (_nameAndNumber is null)
                {
                    var list = new List<string>();
                    if (!string.IsNullOrWhiteSpace(Name))
                        list.Add(Name!.Trim());
                    
                    if (!string.IsNullOrWhiteSpace(JobNumber))
                        list.Add(JobNumber!.Trim());
                    
                    _nameAndNumber  = string.Join(" - ", list);
                }
                return _nameAndNumber;
            }
        }
        public int? CustomerId { get; set; }
        public int? LocalCustomerId { get; set; }
        public bool IsActive { get; set; }
        public bool RecordUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }
        
        [Ignore]
        public JobStage? JobStage { get; set; }
        
        /// <summary>
        /// obj must be a Job; otherwise the cast yields null and reading job.NameAndNumber throws.
        /// Ordering uses the culture-sensitive string.CompareTo on NameAndNumber.
        /// </summary>
        public int CompareTo(Object? obj) {
            var job = (obj as Job)!;
            return NameAndNumber!.CompareTo(job.NameAndNumber);
        }
        [Ignore]
        public List<int> RestrictedEmployeeIds { get; set; } = new List<int>();
        [Ignore]
        public List<int> RestrictedTaskIds { get; set; } = new List<int>();
        [Ignore]
        public List<int> RestrictedGroupIds { get; set; } = new List<int>();
        [Ignore]
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        [Ignore]
        public JobAddress? JobAddress { get; set; }
        [Ignore]
        public Geofence? Geofence { get; set; }
        [Ignore]
        public Customer? Customer { get; set; }

        /// <summary>
        /// Compares the stored fields except the JobId key. LastUsed is compared exactly, while
        /// DateDeleted goes through WithoutMilliSeconds.
        /// </summary>
        public bool AreDifferent(Job data)
        {
            return JobStageId != data.JobStageId ||
                   Name != data.Name ||
                   JobNumber != data.JobNumber ||
                   Description != data.Description ||
                   RestrictionTypeEmployee != data.RestrictionTypeEmployee ||
                   RestrictionTypeTask != data.RestrictionTypeTask ||
                   LastUsed != data.LastUsed ||
                   Color != data.Color ||
                   CustomerId != data.CustomerId ||
                   LocalCustomerId != data.LocalCustomerId ||
                   IsActive != data.IsActive ||
                   RecordUpdated != data.RecordUpdated ||
                   DateDeleted?.WithoutMilliSeconds() != data.DateDeleted?.WithoutMilliSeconds();
        }
    }
}
