/*
 * Converts between the three forms a record takes in the mobile app: web API models sent to or
 * received from the server, sqlite-net rows kept on the device, and UI models bound to screens.
 * The methods are stateless extension methods. Most build a new object and copy fields across,
 * filling in defaults where the source value is null. Nothing is shared between calls, so no call
 * order is needed. Larger mappings reuse smaller ones: clock events use the break and attachment
 * mappings, and time sheets use the clock event and time off mappings. Dates are handled
 * differently per target: some keep the offset's clock time, one converts to UTC, and GPS
 * timestamps are only relabelled as UTC.
 */
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Models;
using Storage = VelraNia.Mobile.Storage;
using VelraNia.Mobile.UI.Models;
using VelraNia.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Data
{
    /// <summary>
    /// Maps between sqlite-net objects, web models and UI models.
    /// </summary>
    public static class ModelMappings
    {
        /// <summary>
        /// Converts a WebApi model to a local sqlite-net model.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ClockEvent ToClockEvent(this Models.ClockEventModel source)
        {
            // Builds the device row from the server model and keeps each timestamp's clock time as
            // written in its offset. Start and End use DateTimeOffset.DateTime, so 09:00 +02:00 is
            // stored as 09:00 with Kind Unspecified, unlike in ToUtcClockEvent. A null End stays
            // null. A missing start or end position gives latitude, longitude and accuracy of 0
            // with status Error. A null job or task id becomes 0. EventType is stored as the byte
            // value of the source enum.
            var clockEvent = new ClockEvent()
            {
                ClockEventId = source.ClockEventId,
                EmployeeId = source.EmployeeId,
                End = source.End?.DateTime,
                EndLatitude = source.EndPosition?.Latitude ?? 0,
                EndLongitude = source.EndPosition?.Longitude ?? 0,
                EndPositionAccuracy = source.EndPosition?.Accuracy ?? 0,
                EndPositionStatus = source.EndPosition?.PositionStatus ?? PositionStatus.Error,
                EndPositionPending = false,    // When loaded from web model, it cannot be pending.
                IsSynced = false,   // When loaded from web model, it is not synced.
                JobId = source.JobId ?? 0,
                JobName = source.JobName,
                JobNumber = source.JobNumber,
                Notes = source.Notes,
                PreviousClockEventId = source.PreviousClockEventId,
                Start = source.Start.DateTime,
                StartLatitude = source.StartPosition?.Latitude ?? 0,
                StartLongitude = source.StartPosition?.Longitude ?? 0,
                StartPositionAccuracy = source.StartPosition?.Accuracy ?? 0,
                StartPositionPending = false,    // When loaded from web model, it cannot be pending.
                StartPositionStatus = source.StartPosition?.PositionStatus ?? PositionStatus.Error,
                TaskId = source.TaskId ?? 0,
                TaskName = source.TaskName,
                ActingEmployeeId = source.ActingEmployeeId,
                EventType = (byte)source.EventType
            };

            // Breaks are mapped only when the list has at least one entry. Each break goes through
            // ToClockEventBreak, which copies its positions only when they are present.
            if (source.Breaks != null && source.Breaks.Any())
            {
                clockEvent.Breaks = source.Breaks.Select(x => x.ToClockEventBreak()).ToList();
            }
            else
            {
                source.Breaks = new List<BreakModel>();
            }

            if (source.Attachments != null && source.Attachments.Any())
            {
                // Each attachment is wrapped in a ClockEventAttachment link row. The row takes the
                // event id from the parent source, not from the attachment. The attachment itself
                // is built by ToAttachment, and the compiler picks the overload from the element's
                // static type.
                clockEvent.Attachments = source.Attachments.Select(x =>
                  new ClockEventAttachment()
                  {
                      Attachment = x.ToAttachment(),
                      AttachmentId = x.AttachmentId,
                      ClockEventId = source.ClockEventId,
                  }).ToList();
            }
            else
            {
                // A null or empty attachment list gives an empty list, not null, so code that
                // walks Attachments on the row needs no null check.
                clockEvent.Attachments = new List<ClockEventAttachment>();
            }

            // Locations are checked only for null, so an empty source list becomes an empty list
            // through the same Select. Each point keeps its own ClockEventId and EmployeeId, and
            // its TimeStamp is copied unchanged with no change to its Kind.
            if (source.Locations != null)
            {
                clockEvent.Locations = source.Locations.Select(x => new ClockEventLocation()
                {
                    Accuracy = (double)x.Accuracy,
                    ClockEventId = x.ClockEventId,
                    EmployeeId = x.EmployeeId,
                    Latitude = (double)x.Latitude,
                    Longitude = (double)x.Longitude,
                    TimeStamp = x.TimeStamp
                }).ToList();
            }
            else
            {
                clockEvent.Locations = new List<ClockEventLocation>();
            }

            return clockEvent;
        }

        /// <summary>
        /// Converts a WebApi model to a local sqlite-net model with DateTime values set to UTC, instead of local.
        /// This method should be used when loading from local values set to UTC, so that we could then set it as
        /// Kind=Local.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ClockEvent ToUtcClockEvent(this Models.ClockEventModel source)
        {
            // A null source returns null here. ToClockEvent has no such check.
            if (source == null)
            {
                return null;
            }

            // The field mapping matches ToClockEvent except for time handling. UtcDateTime
            // converts by the offset, so Start 09:00 +02:00 becomes 07:00 with Kind Utc, and a
            // null End stays null. The two methods keep separate field lists, so a column added to
            // one mapping is not picked up by the other.
            var clockEvent = new ClockEvent()
            {
                ClockEventId = source.ClockEventId,
                EmployeeId = source.EmployeeId,
                End = source.End?.UtcDateTime,              // Local to UTC
                EndLatitude = source.EndPosition?.Latitude ?? 0,
                EndLongitude = source.EndPosition?.Longitude ?? 0,
                EndPositionAccuracy = source.EndPosition?.Accuracy ?? 0,
                EndPositionStatus = source.EndPosition?.PositionStatus ?? PositionStatus.Error,
                EndPositionPending = false,    // When loaded from web model, it cannot be pending.
                IsSynced = false,   // When loaded from web model, it is not synced.
                JobId = source.JobId ?? 0,
                JobName = source.JobName,
                JobNumber = source.JobNumber,
                Notes = source.Notes,
                PreviousClockEventId = source.PreviousClockEventId,
                Start = source.Start.UtcDateTime,           // Local to UTC
                StartLatitude = source.StartPosition?.Latitude ?? 0,
                StartLongitude = source.StartPosition?.Longitude ?? 0,
                StartPositionAccuracy = source.StartPosition?.Accuracy ?? 0,
                StartPositionPending = false,    // When loaded from web model, it cannot be pending.
                StartPositionStatus = source.StartPosition?.PositionStatus ?? PositionStatus.Error,
                TaskId = source.TaskId ?? 0,
                TaskName = source.TaskName,
                ActingEmployeeId = source.ActingEmployeeId,
                EventType = (byte)source.EventType
            };

            if (source.Breaks != null && source.Breaks.Any())
            {
                clockEvent.Breaks = source.Breaks.Select(x => x.ToClockEventBreak()).ToList();
            }
            else
            {
                source.Breaks = new List<BreakModel>();
            }

            if (source.Attachments != null && source.Attachments.Any())
            {
                clockEvent.Attachments = source.Attachments.Select(x =>
                    new ClockEventAttachment()
                    {
                        Attachment = x.ToAttachment(),
                        AttachmentId = x.AttachmentId,
                        ClockEventId = source.ClockEventId,
                    }).ToList();
            }
            else
            {
                clockEvent.Attachments = new List<ClockEventAttachment>();
            }

            if (source.Locations != null)
            {
                // Location timestamps are relabelled, not converted. The same tick count is given
                // Kind Utc, so a stamp of 14:30 stays 14:30 whatever Kind it had before. The start
                // and end times above, by contrast, are shifted by their offset.
                clockEvent.Locations = source.Locations.Select(x => new ClockEventLocation()
                {
                    Accuracy = (double)x.Accuracy,
                    ClockEventId = x.ClockEventId,
                    EmployeeId = x.EmployeeId,
                    Latitude = (double)x.Latitude,
                    Longitude = (double)x.Longitude,
                    TimeStamp = new DateTime(x.TimeStamp.Ticks, DateTimeKind.Utc)
                }).ToList();
            }
            else
            {
                clockEvent.Locations = new List<ClockEventLocation>();
            }

            return clockEvent;
        }

        /// <summary>
        /// Converts a WebApi model to a local UI clock event view model.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static UI.Models.ClockEventModel ToClockEventModel(this Models.ClockEventModel source, CSDateTimeFormat format)
        {
            // Builds the screen model straight from the web model and keeps Start and End as
            // DateTimeOffset values, offset included. An open event with no End gets new
            // DateTimeOffset(), which is 0001-01-01 00:00 +00:00. Code reading End therefore sees
            // that value rather than null. Null job or task ids become 0. CurrentStatus and the
            // billable minutes are copied unchanged.
            var clockEventModel = new UI.Models.ClockEventModel
            {
                ClockEventId = source.ClockEventId,
                EmployeeColor = source.EmployeeColor,
                EmployeeId = source.EmployeeId,
                EmployeeName = source.EmployeeName,
                EventType = (byte)source.EventType,
                JobId = source.JobId ?? 0,
                JobName = source.JobName,
                Minutes = source.Minutes,
                MinutesBillable = source.MinutesBillable,
                Notes = source.Notes,
                PreviousClockEventId = source.PreviousClockEventId,
                Start = source.Start,
                TaskId = source.TaskId ?? 0,
                TaskName = source.TaskName,
                End = source.End ?? new DateTimeOffset(),
                ActingEmployeeId = source.ActingEmployeeId,
                CurrentStatus = source.CurrentStatus
            };

            // The start position is copied into a new PositionModel only when present. Otherwise
            // the property keeps whatever the UI model's initialiser gives it, not the 0/Error
            // fallback used for sqlite rows.
            if (source.StartPosition != null)
            {
                clockEventModel.StartPosition = new PositionModel()
                {
                    Accuracy = source.StartPosition.Accuracy,
                    Latitude = source.StartPosition.Latitude,
                    Longitude = source.StartPosition.Longitude,
                    PositionStatus = source.StartPosition.PositionStatus,
                };
            }

            if (source.EndPosition != null)
            {
                clockEventModel.EndPosition = new PositionModel()
                {
                    Accuracy = source.EndPosition.Accuracy,
                    Latitude = source.EndPosition.Latitude,
                    Longitude = source.EndPosition.Longitude,
                    PositionStatus = source.EndPosition.PositionStatus,
                };
            }

            if (source.Breaks != null)
            {
                // Each break gets its own view model, and its positions are copied the same way as
                // the event's. A break still running (End null) gets default(DateTimeOffset) as
                // its End, matching the event's open-end rule. Here only null is checked, so an
                // empty break list gives an empty list.
                clockEventModel.Breaks = source.Breaks.Select(x =>
                {
                    var vm = new ClockEventBreakModel()
                    {
                        BreakType = (byte)x.BreakType,
                        ClockEventBreakId = x.ClockEventBreakId,
                        ClockEventId = x.ClockEventId,
                        End = x.End == null ? default(DateTimeOffset) : (DateTimeOffset)x.End,
                        Start = x.Start,
                        IsPaid = x.IsPaid,
                        Minutes = x.Minutes,
                    };

                    if (x.StartPosition != null)
                    {
                        vm.StartPosition = new PositionModel()
                        {
                            Accuracy = x.StartPosition.Accuracy,
                            Latitude = x.StartPosition.Latitude,
                            Longitude = x.StartPosition.Longitude,
                            PositionStatus = x.StartPosition.PositionStatus,
                        };
                    }

                    if (x.EndPosition != null)
                    {
                        vm.EndPosition = new PositionModel()
                        {
                            Accuracy = x.EndPosition.Accuracy,
                            Latitude = x.EndPosition.Latitude,
                            Longitude = x.EndPosition.Longitude,
                            PositionStatus = x.EndPosition.PositionStatus,
                        };
                    }

                    return vm;
                }).ToList();
            }

            if (source.Attachments != null)
            {
                // The attachment sequence is a deferred Select with no ToList.
                // AttachmentModel.FromWebModel therefore runs again, and builds new objects, each
                // time the sequence is enumerated.
                clockEventModel.Attachments = source.Attachments.Select(a => AttachmentModel.FromWebModel(a, format));
            }

            if (source.Exceptions != null)
            {
                // Exceptions are copied with the same eight fields that ToClockExceptionViewModel
                // uses, including the unresolved case where DateResolved is passed through as
                // sent.
                clockEventModel.Exceptions = source.Exceptions.Select(x => new ClockExceptionModel()
                {
                    ClockEventId = x.ClockEventId,
                    ClockExceptionId = x.ClockExceptionId,
                    DateCreated = x.DateCreated,
                    DateResolved = x.DateResolved,
                    EmployeeId = x.EmployeeId,
                    ExceptionType = x.ExceptionType,
                    Notes = x.Notes,
                    ScheduleEventId = x.ScheduleEventId
                }).ToList();
            }

            if (source.Locations != null)
            {
                // Each point gets the event's employee colour as its marker colour, so all points
                // of one event draw in one colour. DateTime.SpecifyKind relabels the stamp as Utc
                // without shifting it: 14:30 stays 14:30, the same as in ToUtcClockEvent. The
                // display format goes to each point's constructor.
                clockEventModel.Locations = source.Locations.Select(x => new GpsTrakLocationModel(format)
                {
                    Accuracy = (double)x.Accuracy,
                    Latitude = (double)x.Latitude,
                    Longitude = (double)x.Longitude,
                    UtcTimeStamp = DateTime.SpecifyKind(x.TimeStamp, DateTimeKind.Utc),
                    MarkerColor = source.EmployeeColor
                }).ToList();
            }

            if (source.Edits != null)
            {
                // Edit entries copy only who made the edit and when. No changed values are carried
                // into the UI list.
                clockEventModel.Edits = source.Edits.Select(x => new Mobile.Models.Mobile.ClockEventEdit()
                {
                    ClockEventEditId = x.ClockEventEditId,
                    ClockEventId = x.ClockEventId,
                    EmployeeId = x.EmployeeId,
                    FirstName = x.FirstName,
                    LastName = x.LastName,
                    DateCreated = x.DateCreated,
                }).ToList();
            }

            return clockEventModel;
        }

        /// <summary>
        /// Converts a WebApi attachment model to a local sqlite-net model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Attachment ToAttachment(this AttachmentModel model)
        {
            // This overload takes the type from the model's FileType property. The overload below
            // derives the type from the file name instead. Which one runs depends on the static
            // type of the argument.
            return new Attachment()
            {
                AttachmentId = model.AttachmentId,
                BlobName = model.BlobName,
                BlobUrl = model.BlobUrl,
                DateCreated = model.DateCreated,
                FileName = model.FileName,
                SizeBytes = model.SizeBytes,
                Type = model.FileType
            };
        }

        /// <summary>
        /// Converts a WebApi attachment model to a local sqlite-net model.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Attachment ToAttachment(this Models.AttachmentModel source)
        {
            // Type is worked out from FileName through Storage.ContentTypes.GetFileType. The
            // stored type therefore depends only on the file name passed in, not on any type field
            // in the web model.
            return new Attachment()
            {
                AttachmentId = source.AttachmentId,
                BlobName = source.BlobName,
                BlobUrl = source.BlobUrl,
                DateCreated = source.DateCreated,
                FileName = source.FileName,
                SizeBytes = source.SizeBytes,
                Type = Storage.ContentTypes.GetFileType(source.FileName)
            };
        }

        /// <summary>
        /// Converts a WebApi model to a local sqlite-net model.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ClockEventBreak ToClockEventBreak(this BreakModel source)
        {
            // Start and End are copied as they are, including a null End for a break that is still
            // open. No time-zone conversion is applied here, even when the parent event is built
            // by ToUtcClockEvent.
            var clockEventBreak = new ClockEventBreak
            {
                ClockEventBreakId = source.ClockEventBreakId,
                ClockEventId = source.ClockEventId,
                Start = source.Start,
                End = source.End,
                IsSynced = true // Came straight from server, so obviously this would be true.
            };

            // Each position is copied field by field only when present. A missing position leaves
            // its four fields at whatever ClockEventBreak initialises them to, not at the 0/Error
            // fallback used for clock events.
            if (source.EndPosition != null)
            {
                clockEventBreak.EndAccuracy = source.EndPosition.Accuracy;
                clockEventBreak.EndLat = source.EndPosition.Latitude;
                clockEventBreak.EndLong = source.EndPosition.Longitude;
                clockEventBreak.EndPositionStatus = source.EndPosition.PositionStatus;
            }

            if (source.StartPosition != null)
            {
                clockEventBreak.StartAccuracy = source.StartPosition.Accuracy;
                clockEventBreak.StartLat = source.StartPosition.Latitude;
                clockEventBreak.StartLong = source.StartPosition.Longitude;
                clockEventBreak.StartPositionStatus = source.StartPosition.PositionStatus;
            }

            return clockEventBreak;
        }

        /// <summary>
        /// Converts a WebApi model to a local view model.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static ClockExceptionModel ToClockExceptionViewModel(this Models.ClockExceptionModel source)
        {
            // Null in gives null out, so callers can map an optional exception without checking it
            // first.
            if (source == null)
            {
                return null;
            }

            var clockExceptionViewModel = new ClockExceptionModel
            {
                ClockEventId = source.ClockEventId,
                ClockExceptionId = source.ClockExceptionId,
                DateCreated = source.DateCreated,
                DateResolved = source.DateResolved,
                EmployeeId = source.EmployeeId,
                ExceptionType = source.ExceptionType,
                Notes = source.Notes,
                ScheduleEventId = source.ScheduleEventId
            };

            return clockExceptionViewModel;
        }

        /// <summary>
        /// Converts a WebApi model to a local sqlite-net model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Employee ToEmployee(this EmployeeModel model)
        {
            // Copies account, company and notification fields one to one. DateTimeFormat is stored
            // as its integer value, so the stored number follows the enum's numeric values, not
            // its names. TaggedOption and FollowedOption land in the two EmailNotification
            // columns.
            return new Employee
            {
                Email = model.Email,
                EmployeeId = model.EmployeeId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Password = model.Password,
                DateTimeFormatInt = (int)model.DateTimeFormat,
                Color = model.Color,
                KioskPin = model.KioskPin,
                Role = model.Role,
                CompanyName = model.CompanyName,
                CompanyId = model.CompanyId,
                IsActive = model.IsActive,
                DateDeleted = model.DateDeleted,
                EmailNotificationTagged = model.TaggedOption,
                EmailNotificationFollowed = model.FollowedOption,
            };
        }

        /// <summary>
        /// Converts a WebApi company settings model to a local sqlite-net model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static CompanySettings ToCompanySettings(this Models.CompanySettingsModel model)
        {
            // The threshold arrives as AutoBreakThresholdMinutes and is stored in
            // AutoBreakThreshold unchanged, so the stored number is still in minutes.
            var settings = new CompanySettings()
            {
                AutoBreakMinutes = model.AutoBreakMinutes,
                AutoBreakThreshold = model.AutoBreakThresholdMinutes,
                CompanyId = model.CompanyId,
                Name = model.Name,
                TimeRounding = model.TimeRounding,
                JobStagesEnabled = model.JobStagesEnabled
            };

            // Stages are built only when the feature flag is on and the server sent at least one
            // stage. Otherwise JobStages stays as CompanySettings initialises it. ToJobStage
            // returns null for a null element, so a null entry in the source becomes a null entry
            // in the list.
            if (settings.JobStagesEnabled && !model.JobStages.IsNullOrEmpty())
            {
                settings.JobStages = new List<JobStage>();

                var stages = model.JobStages.Select(s => s.ToJobStage());

                if (!stages.IsNullOrEmpty())
                {
                    settings.JobStages.AddRange(stages);
                }
            }

            return settings;
        }

        /// <summary>
        /// Converts a WebApi model to a local sqlite-net model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static EmployeePermission ToEmployeePermission(this EmployeePermissionModel model)
        {
            // Copies the permission flags and restriction lists one to one. The employee
            // restriction type is cast through int, so it converts between the two enum types by
            // number. A value with no matching member passes through unchanged.
            return new EmployeePermission
            {
                EditOwnTime = model.EditOwnTime,
                EditOwnTimeNotes = model.EditOwnTimeNotes,
                EmployeeId = model.EmployeeId,
                LocationInBackground = model.LocationInBackground,
                LocationServicesRequired = model.LocationServicesRequired,
                MobileCrewManage = model.MobileCrewManage,
                MobileJobAdd = model.MobileJobAdd,
                MobileTaskAdd = model.MobileTaskAdd,
                ViewWhosWorking = model.ViewWhosWorking,
                EditSchedules = model.EditSchedules,
                EditTimeSheets = model.EditTimeSheets,
                RestrictionTypeEmployee = (CSRestrictionType)(int)model.RestrictionTypeEmployee,
                ViewSchedules = model.ViewSchedules,
                ViewTimeSheets = model.ViewTimeSheets,
                RestrictEmployeeIds = model.RestrictEmployeeIds,
                RestrictGroupIds = model.RestrictGroupIds,
                KioskEnabled = model.KioskEnabled,
                KioskRole = model.KioskRole,
                RequirePhotoCapture = model.RequirePhotoCapture,
                UsesTimeOff = model.UsesTimeOff,
                EditJobs = model.EditJobs
            };
        }

        /// <summary>
        /// Converts a position model to a web API position model.
        /// </summary>
        /// <param name="source">The position source value.</param>
        /// <returns>The web API model.</returns>
        public static Mobile.Models.PositionModel ToPositionModel(this PositionModel source)
        {
            // A null position becomes zero coordinates with status Error, the same fallback
            // ToClockEvent uses for a missing position. The web model therefore always receives a
            // position object.
            if (source == null)
            {
                return new Mobile.Models.PositionModel()
                {
                    Accuracy = 0,
                    Latitude = 0,
                    Longitude = 0,
                    PositionStatus = PositionStatus.Error
                };
            }

            return new Mobile.Models.PositionModel()
            {
                PositionStatus = source.PositionStatus,
                Accuracy = source.Accuracy,
                Latitude = source.Latitude,
                Longitude = source.Longitude
            };
        }

        /// <summary>
        /// Converts a WebApi timesheet model to a timesheet view model.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static UI.Models.TimeSheetModel ToTimeSheetModel(this Mobile.Models.TimeSheetModel source, CSDateTimeFormat format)
        {
            // Null in gives null out.
            if (source == null)
            {
                return null;
            }

            // The totals are copied unchanged in minutes. The UI's TotalTimeOffMinutes reads from
            // TotalMinutesTimeOff.
            var model = new UI.Models.TimeSheetModel
            {
                End = source.End,
                Start = source.Start,
                TotalMinutesBillable = source.TotalMinutesBillable,
                TotalMinutesBreak = source.TotalMinutesBreak,
                TotalMinutesDoubletime = source.TotalMinutesDoubletime,
                TotalMinutesOvertime = source.TotalMinutesOvertime,
                TotalMinutesRegular = source.TotalMinutesRegular,
                TotalTimeOffMinutes = source.TotalMinutesTimeOff
            };

            if (source.ClockEvents != null)
            {
                // Each clock event goes through ToClockEventModel with the same format. When
                // ClockEvents is null, the list keeps the UI model's default.
                model.ClockEvents = source.ClockEvents.Select(x => x.ToClockEventModel(format)).ToList();
            }

            // The request list, possibly null, is passed to ToTimeOffRequests. That method returns
            // an empty sequence when IsNullOrEmpty reports true. ToList materialises the deferred
            // mapping so it runs only once.
            model.TimeOffRequests = source.TimeOffRequests.ToTimeOffRequests().ToList();

            return model;
        }

        /// <summary>
        /// Converts a collection of WebApi time off request models to a UI model.
        /// </summary>
        /// <param name="models">The source to convert.</param>
        /// <returns>The converted collection.</returns>
        public static IEnumerable<UI.Models.TimeOffRequestModel> ToTimeOffRequests(this IEnumerable<Shared.Models.TimeOffRequestModel> models)
        {
            // Returns an empty sequence, not null, when there are no requests, so the caller's
            // ToList always succeeds.
            if (models.IsNullOrEmpty())
            {
                return Enumerable.Empty<UI.Models.TimeOffRequestModel>();
            }

            // The result is a deferred Select, so each enumeration builds new UI objects. Callers
            // that need stable instances must materialise it, as ToTimeSheetModel does. The fields
            // match ToTimeOffRequestUIModel. The policy goes through ToTimeOffPolicyUIModel, which
            // turns null into an empty policy, and missing days give an empty list.
            return models.Select(torm => new UI.Models.TimeOffRequestModel
            {
                ApprovingEmployeeId = torm.ApprovingEmployeeId,
                CompanyId = torm.CompanyId,
                DateCreated = torm.DateCreated,
                Description = torm.Description,
                EmployeeId = torm.EmployeeId,
                End = torm.End,
                HoursTotal = torm.HoursTotal,
                Response = torm.Response,
                Start = torm.Start,
                Status = (UI.Models.CSTimeOffRequestStatus)(int)torm.Status,
                TimeOffPolicyId = torm.TimeOffPolicyId,
                TimeOffRequestId = torm.TimeOffRequestId,
                Policy = ModelMappings.ToTimeOffPolicyUIModel(torm.Policy),

                // convert list of days
                TimeOffDays = !torm.TimeOffDays.IsNullOrEmpty() ?
                              torm.TimeOffDays.Select(tormd => new UI.Models.TimeOffRequestDayModel
                              {
                                  End = tormd.End,
                                  Minutes = tormd.Minutes,
                                  Start = tormd.Start
                              }).ToList() :
                                  new List<UI.Models.TimeOffRequestDayModel>()
            });
        }

        /// <summary>
        /// Maps a web audit log entry to the UI model; null in gives null out. Changes are copied
        /// only when present, keeping the old and new values for each property name and the owning
        /// AuditLogId.
        /// </summary>
        public static AuditLogModel ToAuditLogModel(this Mobile.Models.AuditLogModel auditLogModel)
        {
            if (auditLogModel == null)
            {
                return null;
            }

            var result = new AuditLogModel
            {
                AuditLogId = auditLogModel.AuditLogId,
                DateCreated = auditLogModel.DateCreated,
                Description = auditLogModel.Description
            };

            if (auditLogModel.Changes != null)
            {
                result.Changes = auditLogModel.Changes.Select(x => new AuditLogChangeModel
                {
                    AuditLogId = x.AuditLogId,
                    NewValue = x.NewValue,
                    OldValue = x.OldValue,
                    PropertyName = x.PropertyName
                }).ToList();
            }

            return result;
        }

        /// <summary>
        /// Converts a WebApi geofence model to a local sqlite-net model.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Geofence ToGeofence(this Mobile.Models.GeofenceModel source)
        {
            // Uses the same field mapping as the geofence built inline in ToJobExtended.
            // EnterActions and ExitActions go into the Flags columns unchanged, so their bit
            // values carry over as they are.
            return new Geofence
            {
                EnterActionFlags = source.EnterActions,
                ExitActionFlags = source.ExitActions,
                Identifier = source.Identifier,
                Latitude = source.Latitude,
                Longitude = source.Longitude,
                Radius = source.Radius
            };
        }

        /// <summary>
        /// Converts a WebApi model to a local UI model.
        /// </summary>
        /// <param name="source">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static ScheduleEventUIModel ToScheduleAppModel(this ScheduleModel source, CSDateTimeFormat format)
        {
            if (source == null)
            {
                return null;
            }

            // Copies address, job and employee fields one to one. StreetCombined is copied as
            // sent, not rebuilt from Street1 to Street5, so it can differ from them if the
            // server's values differ. A null source returns null above.
            var item = new ScheduleEventUIModel
            {
                City = source.City,
                Country = source.Country,
                End = source.End,
                Start = source.Start,
                IsAllDay = source.IsAllDay,
                JobDescription = source.JobDescription,
                JobId = source.JobId,
                JobName = source.JobName,
                JobNumber = source.JobNumber,
                JobColor = source.JobColor,
                Notes = source.Notes,
                PostalCode = source.PostalCode,
                ScheduleEventId = source.ScheduleEventId,
                StateProv = source.StateProv,
                Street1 = source.Street1,
                Street2 = source.Street2,
                Street3 = source.Street3,
                Street4 = source.Street4,
                Street5 = source.Street5,
                StreetCombined = source.StreetCombined,
                EmployeeId = source.EmployeeId,
                EmployeeName = source.EmployeeName,
                EmployeeColor = source.EmployeeColor,
                ScheduleEventRecurrenceId = source.ScheduleEventRecurrenceId
            };

            // Events with no task keep the UI model's default task fields. When a task is present,
            // its Code becomes TaskNumber.
            if (source.Task != null)
            {
                item.TaskId = source.Task.TaskId;
                item.TaskName = source.Task.Name;
                item.TaskNumber = source.Task.Code;
            }

            if (!source.Attachments.IsNullOrEmpty())
            {
                // Attachments are mapped only when there is at least one. The deferred Select
                // works as in ToClockEventModel, so each enumeration calls FromWebModel again.
                item.Attachments = source.Attachments.Select(a => AttachmentModel.FromWebModel(a, format));
            }

            // Recurrence is built only when DoesRepeat is true, and then source.Recurrence must
            // not be null. Cycle and Days are cast by numeric value, so a Days value of 5 keeps
            // both the bit worth 1 and the bit worth 4 in RepeatDaysFlags.
            if (source.DoesRepeat)
            {
                item.Recurrence = new ScheduleEventUIModel.EventRecurrence
                {
                    Cycle = (RepeatCycle)source.Recurrence.Cycle,
                    End = source.Recurrence.EndsOn,
                    RepeatDays = (RepeatDaysFlags)source.Recurrence.Days
                };
            }

            return item;
        }

        /// <summary>
        /// Converts a WebApi job model to a local sqlite-net model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Domain.Job ToJob(this Mobile.Models.JobModel model)
        {
            if (model == null)
            {
                return null;
            }

            // Builds the basic job row. It has no address, geofence, attachments or stage object,
            // only the stage id, which is 0 when the job has no stage. The task restriction type
            // is cast directly, and the employee restriction type is cast through int.
            return new Domain.Job()
            {
                JobId = model.JobId,
                JobNumber = model.JobNumber,
                Name = model.Name,
                Color = model.JobColor,
                Description = model.Description,
                RestrictionTypeTask = (CSRestrictionType)model.RestrictionTypeTask,
                RestrictedTaskIds = model.RestrictTaskIdsList,
                RestrictionTypeEmployee = (CSRestrictionType)(int)model.RestrictionTypeEmployee,
                RestrictedEmployeeIds = model.RestrictEmployeeIdsList,
                RestrictedGroupIds = model.RestrictGroupIds,
                JobStageId = model.JobStage != null ? model.JobStage.StageId : 0,
                CustomerId = model.CustomerId
            };
        }

        /// <summary>
        /// Converts a WebApi job model to a local sqlite-net model including extended properties.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static Domain.Job ToJobExtended(this Mobile.Models.JobModel model)
        {
            // The extended form of ToJob, which also fills in address, geofence, attachments and
            // the stage object. It has no null check, so model must not be null. JobStageId is set
            // only in the stage branch below, so a job with no stage keeps the row's default.
            var job = new Domain.Job()
            {
                Description = model.Description,
                JobId = model.JobId,
                JobNumber = model.JobNumber,
                Name = model.Name,
                Color = model.JobColor,
                RestrictedEmployeeIds = model.RestrictEmployeeIdsList,
                RestrictionTypeEmployee = (CSRestrictionType)(int)model.RestrictionTypeEmployee,
                RestrictedTaskIds = model.RestrictTaskIdsList,
                RestrictionTypeTask = (CSRestrictionType)model.RestrictionTypeTask,
                RestrictedGroupIds = model.RestrictGroupIds,
                CustomerId = model.CustomerId
            };

            // The address is kept only when Street and City together hold non-blank text. Street
            // null with City "  " joins to whitespace and is dropped, while Street "1 Main" with
            // City null is kept. The address's JobId comes from the job, not from the address
            // model.
            if (model.JobAddress != null && !string.IsNullOrWhiteSpace(model.JobAddress.Street + model.JobAddress.City))
            {
                job.JobAddress = new JobAddress()
                {
                    City = model.JobAddress.City,
                    Country = model.JobAddress.Country,
                    JobAddressId = model.JobAddress.JobAddressId,
                    JobId = model.JobId,
                    PostalCode = model.JobAddress.PostalCode,
                    State = model.JobAddress.StateProv,
                    Street = model.JobAddress.Street
                };
            }

            if (model.Geofence != null)
            {
                // Geofence fields are copied one to one, the same way as in ToGeofence. A job with
                // no geofence leaves the property at its default.
                job.Geofence = new Geofence()
                {
                    EnterActionFlags = model.Geofence.EnterActions,
                    ExitActionFlags = model.Geofence.ExitActions,
                    Identifier = model.Geofence.Identifier,
                    Latitude = model.Geofence.Latitude,
                    Longitude = model.Geofence.Longitude,
                    Radius = model.Geofence.Radius
                };
            }

            if (model.Attachments != null)
            {
                // Attachment rows carry ThumbnailUrl, and their type comes from the file name
                // through GetFileType. This matches the second ToAttachment overload apart from
                // ThumbnailUrl. A null list leaves Attachments at its default, while an empty list
                // gives an empty list.
                job.Attachments = model.Attachments.Select(x => new Attachment
                {
                    AttachmentId = x.AttachmentId,
                    BlobName = x.BlobName,
                    BlobUrl = x.BlobUrl,
                    DateCreated = x.DateCreated,
                    FileName = x.FileName,
                    SizeBytes = x.SizeBytes,
                    ThumbnailUrl = x.ThumbnailUrl,
                    Type = Storage.ContentTypes.GetFileType(x.FileName)
                }).ToList();
            }

            // Both the stage id and the stage object are set from the same StageId, so the two
            // agree on the row.
            if (model.JobStage != null)
            {
                job.JobStageId = model.JobStage.StageId;
                job.JobStage = model.JobStage.ToJobStage();
            }

            return job;
        }

        /// <summary>
        /// Converts a local sqlite-net model to a WebApi job model.
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public static Mobile.Models.JobModel ToModel(this Domain.Job job)
        {
            if (job == null)
            {
                return null;
            }

            // The reverse of ToJobExtended, for sending to the server. Restriction types go back
            // to byte through int, and the stage is converted with ToModel only when present. A
            // null job returns null above.
            var jobModel = new JobModel
            {
                Description = job.Description,
                JobId = job.JobId,
                Name = job.Name,
                JobNumber = job.JobNumber,
                RestrictEmployeeIdsList = job.RestrictedEmployeeIds,
                RestrictGroupIds = job.RestrictedGroupIds,
                RestrictionTypeEmployee = (byte)(int)job.RestrictionTypeEmployee,
                RestrictionTypeTask = (byte)(int)job.RestrictionTypeTask,
                RestrictTaskIdsList = job.RestrictedTaskIds,
                JobStage = job.JobStage != null ? job.JobStage.ToModel() : null,
                CustomerId = job.CustomerId,
            };

            if (job.Attachments != null)
            {
                // Attachments become a deferred sequence of web models, so each enumeration
                // creates new objects. The local Type column is not carried over, only the file
                // name and blob fields.
                jobModel.Attachments = job.Attachments.Select(x => new Models.AttachmentModel
                {
                    AttachmentId = x.AttachmentId,
                    BlobName = x.BlobName,
                    BlobUrl = x.BlobUrl,
                    DateCreated = x.DateCreated,
                    FileName = x.FileName,
                    SizeBytes = x.SizeBytes,
                    ThumbnailUrl = x.ThumbnailUrl
                });
            }

            if (job.Geofence != null)
            {
                jobModel.Geofence = new GeofenceModel
                {
                    EnterActions = job.Geofence.EnterActionFlags,
                    ExitActions = job.Geofence.ExitActionFlags,
                    Identifier = job.Geofence.Identifier,
                    Latitude = job.Geofence.Latitude,
                    Longitude = job.Geofence.Longitude,
                    Radius = job.Geofence.Radius
                };
            }

            // The address is sent whenever present, without the blank street/city check applied
            // when mapping in. State maps back to StateProv, and JobId is taken from the job.
            if (job.JobAddress != null)
            {
                jobModel.JobAddress = new JobAddressModel
                {
                    City = job.JobAddress.City,
                    Country = job.JobAddress.Country,
                    JobAddressId = job.JobAddress.JobAddressId,
                    JobId = job.JobId,
                    PostalCode = job.JobAddress.PostalCode,
                    StateProv = job.JobAddress.State,
                    Street = job.JobAddress.Street
                };
            }

            return jobModel;
        }

        /// <summary>
        /// Converts a WebApi model to a local UI model.
        /// </summary>
        /// <param name="model">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static JobStage ToJobStage(this JobStageModel model)
        {
            if (model == null)
            {
                return null;
            }

            // Null in gives null out. StageId becomes JobStageId, and company, name and order are
            // copied unchanged.
            return new JobStage
            {
                CompanyId = model.CompanyId,
                JobStageId = model.StageId,
                Name = model.Name,
                Order = model.Order
            };
        }

        /// <summary>
        /// Converts a UI model to a WebApi model.
        /// </summary>
        /// <param name="stage">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static JobStageModel ToModel(this JobStage stage)
        {
            if (stage == null)
            {
                return null;
            }

            // The call depends on the constructor taking id, company id, name and order in that
            // order, because the two leading ints are passed by position.
            return new JobStageModel(stage.JobStageId, stage.CompanyId, stage.Name, stage.Order);
        }

        /// <summary>
        /// Converts a WebApi task model to a local sqlite-net model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static TaskCode ToTaskCode(this Mobile.Models.TaskModel model)
        {
            if (model == null)
            {
                return null;
            }

            // Null in gives null out. The employee restriction type is converted by numeric value
            // through int, and the restriction lists are copied as given.
            return new TaskCode
            {
                Code = model.Code,
                Name = model.Name,
                TaskId = model.TaskId,
                RestrictionTypeEmployee = (CSRestrictionType)(int)model.RestrictionTypeEmployee,
                RestrictedEmployeeIds = model.RestrictEmployeeIdsList,
                RestrictedGroupIds = model.RestrictGroupIds,
            };
        }

        /// <summary>
        /// Converts an <see cref="Mobile.Models.EmployeeModel"/> object to a <see cref="CrewMember"/> object.
        /// </summary>
        /// <param name="model">The model to convert.</param>
        /// <returns>The converted model.</returns>
        public static CrewMember ToCrewMemeber(this EmployeeModel model)
        {
            // Copies identity, clock-in state and selection. A null Elapsed is replaced with "0h
            // 00m", so Elapsed on the crew member is never null.
            var crewMember = new CrewMember
            {
                Email = model.Email,
                EmployeeId = model.EmployeeId,
                FirstName = model.FirstName,
                IsClockedIn = model.IsClockedIn,
                IsSelected = model.IsSelected,
                LastName = model.LastName,
                Password = model.Password,
                StartTime = model.StartTime,
                Color = model.Color,
                Elapsed = model.Elapsed ?? "0h 00m",
            };
            return crewMember;
        }

        /// <summary>
        /// Converts an <see cref="Mobile.Models.GroupModel"/> object to a <see cref="Group"/> object.
        /// </summary>
        /// <param name="source">The source object to convert.</param>
        /// <returns>An instance of <see cref="Group"/>.</returns>
        public static Group ToGroup(this Mobile.Models.GroupModel source)
        {
            // ToList makes a new list, so later changes to the group's EmployeeIds do not touch
            // the source collection. A null source gives an empty list. The source's date fields
            // are renamed to CreationDate, DeletedDate and UpdatedDate.
            var employeeIds = source.EmployeeIds == null ? new List<int>() : source.EmployeeIds.ToList();

            return new Group
            {
                CreationDate = source.DateCreated,
                DeletedDate = source.DateDeleted,
                GroupId = source.GroupId,
                GroupType = source.GroupType,
                Name = source.Name,
                UpdatedDate = source.DateUpdated,
                EmployeeIds = employeeIds
            };
        }

        /// <summary>
        /// Converts a <see cref="Domain.Employee"/> object to the custom <see cref="EmployeeAppModel"/> object
        /// which overrides bool values to false when null
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static EmployeeAppModel ToAppModel(this Employee source)
        {
            // Only the null case is handled here. Any per-field handling happens inside
            // EmployeeAppModel's constructor.
            if (source == null)
            {
                return null;
            }
            else
            {
                return new EmployeeAppModel(source);
            }
        }

        /// <summary>
        /// Converts a List of TimeOffRequestModel to a UI model.
        /// </summary>
        /// <param name="timeOffRequests">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static List<UI.Models.TimeOffRequestModel> ToTimeOffRequestsUIModel(this List<VelraNia.Shared.Models.TimeOffRequestModel> timeOffRequests)
        {
            // Always returns a list, empty when the input is null. This eager form gives the same
            // fields as ToTimeOffRequests, but the objects are built once.
            var result = new List<UI.Models.TimeOffRequestModel>();

            if (timeOffRequests == null)
            {
                return result;
            }

            foreach (var timeOffRequest in timeOffRequests)
            {
                var timeOffRequestModel = timeOffRequest.ToTimeOffRequestUIModel();
                result.Add(timeOffRequestModel);
            }

            return result;
        }

        /// <summary>
        /// Converts a TimeOffRequestModel to a UI model.
        /// </summary>
        /// <param name="request">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static UI.Models.TimeOffRequestModel ToTimeOffRequestUIModel(this VelraNia.Shared.Models.TimeOffRequestModel request)
        {
            // There is no null check, so request must not be null. Days go through
            // ToTimeOffRequestDayUIModel, which returns an empty list for null. The policy goes
            // through ToTimeOffPolicyUIModel, which returns an empty policy for null.
            var uiModel = new UI.Models.TimeOffRequestModel
            {
                ApprovingEmployeeId = request.ApprovingEmployeeId,
                CompanyId = request.CompanyId,
                DateCreated = request.DateCreated,
                Description = request.Description,
                EmployeeId = request.EmployeeId,
                End = request.End,
                HoursTotal = request.HoursTotal,
                Response = request.Response,
                Start = request.Start,
                Status = (UI.Models.CSTimeOffRequestStatus)(int)request.Status,
                TimeOffPolicyId = request.TimeOffPolicyId,
                TimeOffRequestId = request.TimeOffRequestId,
                TimeOffDays = request.TimeOffDays.ToTimeOffRequestDayUIModel(),
                Policy = request.Policy.ToTimeOffPolicyUIModel()
            };


            return uiModel;
        }

        /// <summary>
        /// Converts a List of TimeOffRequestDayModel to a UI model.
        /// </summary>
        /// <param name="timeOffRequestDay">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static List<UI.Models.TimeOffRequestDayModel> ToTimeOffRequestDayUIModel(this List<VelraNia.Shared.Models.TimeOffRequestDayModel> timeOffRequestDay)
        {
            // Null days give an empty list. Each day's Start, End and Minutes are copied
            // unchanged, in the source order.
            var result = new List<UI.Models.TimeOffRequestDayModel>();

            if (timeOffRequestDay == null)
            {
                return result;
            }

            foreach (var requestDay in timeOffRequestDay)
            {
                var uiModel = new UI.Models.TimeOffRequestDayModel
                {
                    Start = requestDay.Start,
                    End = requestDay.End,
                    Minutes = requestDay.Minutes
                };

                result.Add(uiModel);
            }

            return result;
        }

        /// <summary>
        /// Converts a List of TimeOffEmployeePolicyModel to a UI model.
        /// </summary>
        /// <param name="policies">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static List<UI.Models.TimeOffEmployeePolicyModel> ToTimeOffEmployeePolicyUIModel(this List<VelraNia.Shared.Models.TimeOffEmployeePolicyModel> policies)
        {
            // Null gives an empty list. Each entry is mapped by ToTimeOffEmployeeUIModel, which
            // requires the entry itself to be non-null.
            var result = new List<UI.Models.TimeOffEmployeePolicyModel>();

            if (policies == null)
            {
                return result;
            }

            foreach (var policy in policies)
            {
                var employeePolicy = policy.ToTimeOffEmployeeUIModel();
                result.Add(employeePolicy);
            }

            return result;
        }

        /// <summary>
        /// Converts a TimeOffEmployeePolicyModel to a UI model.
        /// </summary>
        /// <param name="policy">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static UI.Models.TimeOffEmployeePolicyModel ToTimeOffEmployeeUIModel(this VelraNia.Shared.Models.TimeOffEmployeePolicyModel policy)
        {
            // The hour figures are copied unchanged. The policy is converted with
            // ToTimeOffPolicyUIModel, so a null policy becomes an empty one.
            // AccuralMethodDescription is copied into AccrualMethodDescription.
            var uiModel = new UI.Models.TimeOffEmployeePolicyModel
            {
                CompanyId = policy.CompanyId,
                EmployeeId = policy.EmployeeId,
                HoursRemaining = policy.HoursRemaining,
                TimeOffPolicyId = policy.TimeOffPolicyId,
                HoursAvailable = policy.HoursAvailable,
                RequestedHours = policy.RequestedHours,
                Policy = policy.Policy.ToTimeOffPolicyUIModel(),
                AccrualMethodDescription = policy.AccuralMethodDescription
            };

            return uiModel;
        }


        /// <summary>
        /// Converts a server time off policy model to a user interface model.
        /// </summary>
        public static UI.Models.TimeOffPolicy ToTimeOffPolicyUIModel(this Shared.Models.TimeOffPolicyModel timeOffPolicyModel)
        {
            // A null policy gives a default-constructed TimeOffPolicy rather than null, so UI code
            // can read Policy fields without a null check.
            if (timeOffPolicyModel == null)
            {
                return new UI.Models.TimeOffPolicy();
            }
            // A null AccrualHours sets UnlimitedPto to true and AnnualAccrualHours to 0. With
            // AccrualHours 40 the result is 40 and false. A null carryover or waiting period also
            // becomes 0, while MaxBalanceHours is copied as is. Both enums are converted by
            // numeric value through int.
            return new UI.Models.TimeOffPolicy
            {
                AccrualMethod = (UI.Models.CSTimeOffAccrualMethod)(int)timeOffPolicyModel.AccrualMethod,
                AnnualAccrualHours = timeOffPolicyModel.AccrualHours ?? 0,
                CompanyId = timeOffPolicyModel.CompanyId,
                DateCreated = timeOffPolicyModel.DateCreated,
                MaxBalanceHours = timeOffPolicyModel.MaxBalanceHours,
                MaxCarryoverHours = timeOffPolicyModel.MaxCarryoverHours ?? 0,
                PolicyName = timeOffPolicyModel.PolicyName,
                TimeOffPolicyId = timeOffPolicyModel.TimeOffPolicyId,
                Type = (UI.Models.CSTimeOffPolicyType)(int)timeOffPolicyModel.Type,
                WaitingPeriodDays = timeOffPolicyModel.WaitingPeriodDays ?? 0,
                UnlimitedPto = timeOffPolicyModel.AccrualHours == null
            };
        }

        /// <summary>
        /// Converts a UI model to a WebApi model.
        /// </summary>
        /// <param name="model">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static VelraNia.Shared.Models.TimeOffRequestModel ToTimeOffRequestMobileModel(this UI.Models.TimeOffRequestModel model)
        {
            // Builds the request sent to the server from the form. ApprovingEmployeeId, Response,
            // TimeOffRequestId and Policy are not copied, so they keep the web model's defaults.
            // Status passes through byte and then int into the shared enum.
            return new VelraNia.Shared.Models.TimeOffRequestModel
            {
                CompanyId = model.CompanyId,
                DateCreated = model.DateCreated,
                Description = model.Description,
                EmployeeId = model.EmployeeId,
                End = model.End,
                HoursTotal = model.HoursTotal,
                Start = model.Start,
                Status = (Shared.Models.CSTimeOffRequestStatus)(int)(byte)model.Status,
                TimeOffPolicyId = model.TimeOffPolicyId,
                TimeOffDays = model.TimeOffDays.ToTimeOffRequestDayMobileModel()
            };
        }

        /// <summary>
        /// Converts a UI model to a WebApi model.
        /// </summary>
        /// <param name="model">The source to convert.</param>
        /// <returns>The converted data.</returns>
        public static List<Shared.Models.TimeOffRequestDayModel> ToTimeOffRequestDayMobileModel(this List<UI.Models.TimeOffRequestDayModel> model)
        {
            // There is no null check. A null list throws NullReferenceException at the foreach, so
            // TimeOffDays must be set before ToTimeOffRequestMobileModel is called.
            var result = new List<Shared.Models.TimeOffRequestDayModel>();

            foreach (var item in model)
            {
                var uiModel = new Shared.Models.TimeOffRequestDayModel
                {
                    Start = item.Start,
                    End = item.End,
                    Minutes = item.Minutes
                };

                result.Add(uiModel);
            }

            return result;
        }

        /// <summary>
        /// Converts a <see cref="GpsTrakLocation.LocationStatus"/> object to a <see cref="PositionStatus"/> object.
        /// </summary>
        /// <param name="status">The value to convert.</param>
        /// <returns>The converted object.</returns>
        public static PositionStatus ToPositionStatus(this GpsTrakLocation.LocationStatus status)
        {
            // Each member maps to the PositionStatus member of the same name, except Invalid,
            // which maps to NotAvailable. Any other value, such as an integer cast to the enum
            // with no matching member, throws ArgumentException. A member added to LocationStatus
            // therefore needs its own case here.
            switch (status)
            {
                case GpsTrakLocation.LocationStatus.FromCache:
                    return PositionStatus.FromCache;

                case GpsTrakLocation.LocationStatus.NotCollected:
                    return PositionStatus.NotCollected;

                case GpsTrakLocation.LocationStatus.Unavailable:
                    return PositionStatus.Unavailable;

                case GpsTrakLocation.LocationStatus.Valid:
                    return PositionStatus.Valid;

                case GpsTrakLocation.LocationStatus.Error:
                    return PositionStatus.Error;

                case GpsTrakLocation.LocationStatus.NotPermitted:
                    return PositionStatus.NotPermitted;

                case GpsTrakLocation.LocationStatus.NotEnabled:
                    return PositionStatus.NotEnabled;

                case GpsTrakLocation.LocationStatus.MockLocationDetected:
                    return PositionStatus.MockLocationDetected;

                case GpsTrakLocation.LocationStatus.Invalid:
                    return PositionStatus.NotAvailable;

                default:
                    throw new ArgumentException($"Unknown location status of {status}.");
            }
        }
    }
}
