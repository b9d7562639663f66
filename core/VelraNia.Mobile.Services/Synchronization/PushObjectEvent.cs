/*
 * Describes one changed object: its sync type, an optional int or Guid id, and optionally a parent
 * type with its own int or Guid id. Subscribers test an event with the IsType overloads, which
 * match by type alone, by a list of types, by type and own id, or by type and parent id.
 * ToLoggingString renders the type and id as text for logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Models.Common;

namespace VelraNia.Mobile.Services.Synchronization
{
    public class PushObjectEvent
    {
        MobileAppObjectSyncType _entityType;
        int? _intId;
        Guid? _guidId;
        MobileAppObjectSyncType? _parentEntityType;
        int? _parentIntId;
        Guid? _parentGuidId;

        public PushObjectEvent(MobileAppObjectSyncType entityType, int? intId, Guid? guidId, MobileAppObjectSyncType? parentEntityType = null, int? parentIntId = null, Guid? parentGuidId = null)
        {
            _entityType = entityType;
            _intId = intId;
            _guidId = guidId;
            _parentEntityType = parentEntityType;
            _parentIntId = parentIntId;
            _parentGuidId = parentGuidId;
        }

        public bool IsType(MobileAppObjectSyncType entityType)
        {
            return _entityType == entityType;
        }

        public bool IsType(IEnumerable<MobileAppObjectSyncType> entityTypeList)
        {
            return entityTypeList.Contains(_entityType);
        }

        public bool IsType(MobileAppObjectSyncType entityType, int value)
        {
            // _intId is nullable, so an event built with only a Guid never matches here; null
            // compared with any int is false.
            return (_entityType == entityType && _intId == value);
        }

        public bool IsType(MobileAppObjectSyncType entityType, Guid value)
        {
            return (_entityType == entityType && _guidId == value);
        }

        public bool IsType(MobileAppObjectSyncType entityType, MobileAppObjectSyncType parentEntityType, int value)
        {
            // Matches on the parent id, not the event's own id. An event with no parent type or no
            // parent int id never matches. For example, an event of type Task with parent Job and
            // parent id 7 matches IsType(Task, Job, 7).
            return _entityType == entityType && _parentEntityType != null && _parentEntityType.Value == parentEntityType && _parentIntId != null && _parentIntId.Value == value;
        }

        public bool IsType(MobileAppObjectSyncType entityType, MobileAppObjectSyncType parentEntityType, Guid value)
        {
            return _entityType == entityType && _parentEntityType != null && _parentEntityType.Value == parentEntityType && _parentGuidId != null && _parentGuidId.Value == value;
        }

        public string ToLoggingString()
        {
            // The int id wins when both ids are set. An event with int id 42 and type Job gives
            // "Job: 42". With neither id set, the result is "Job: " with nothing after the colon.
            var id = string.Empty;
            if (_intId != null)
            {
                id = _intId.Value.ToString();
            }
            else if (_guidId != null)
            {
                id = _guidId.Value.ToString();
            }

            return $"{_entityType}: {id}";
        }
    }
}
