/*
 * Shapes for an audit log entry and its per-property changes. Each change names a property with
 * untyped old and new values and links to its entry through AuditLogId.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Models
{
    public class AuditLogModel
    {
        public int AuditLogId { get; set; }
        public string Description { get; set; }
        public DateTime DateCreated { get; set; }
        public List<AuditLogChangeModel> Changes { get; set; }
    }

    public class AuditLogChangeModel
    {
        public int AuditLogId { get; set; }
        public string PropertyName { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }
}
