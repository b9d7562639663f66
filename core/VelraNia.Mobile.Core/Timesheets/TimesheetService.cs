/*
 * Reads weekly timesheets through a short-lived cache and writes clock events (create, edit,
 * own-notes edit, delete) through the clock-event API. Each timesheet read records its employee
 * and week in _validatedIds. Each write then clears the cached timesheets for every week recorded
 * for that employee, so the next read goes back to the API. Create and edit first run Validate,
 * which stops at the first failing field and returns its localized message. Convert then maps the
 * edit model to a ClockEventModel for each employee. The current-user delegate supplies the date
 * format for results and the employee id for own-notes edits.
 */
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.WebApi;
using FluentCache;
using FluentCache.Strategies;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.Timesheets
{
    using ClockEventModel = VelraNia.Mobile.Models.ClockEventModel;
    using TimeSheetModel = VelraNia.Mobile.UI.Models.TimeSheetModel;

    public class TimesheetService : ITimesheetService
    {
        /// <summary>
        /// Reads and clears both use this region, so a clear reaches the entry a read stored; audit
        /// log entries are cached outside it.
        /// </summary>
        private const string Region = "timesheets";
        /// <summary>
        /// These names tell the caller which input a failed ValidationResult refers to.
        /// </summary>
        public const string FieldStartAndEndTimes = "start_and_end";
        public const string FieldBreaks = "breaks";
        public const string FieldSelectedEmployeeIds = "selected_employee_ids";
        public const string FieldJobAndTask = "job_and_task";
        public const string FieldNotes = "notes";

        private readonly ICache _cache;
        private readonly ITimeSheetApi _timeSheetApi;
        private readonly IClockEventApi _clockEventApi;
        private readonly Func<User> _userDel;
        /// <summary>
        /// Maps each employee id to the week indexes read since that employee's last clear;
        /// ClearCache uses it to know which cache keys to drop.
        /// </summary>
        private readonly Dictionary<int, List<int>> _validatedIds;

        public TimesheetService(ICache cache,
            ITimeSheetApi timesheetApi,
            IClockEventApi clockEventApi,
            Func<User> userDel)
        {
            _cache = cache;
            _timeSheetApi = timesheetApi;
            _clockEventApi = clockEventApi;
            _userDel = userDel;
            _validatedIds = new Dictionary<int, List<int>>();
        }

        public async Task<TimeSheetModel> GetTimesheet(int employeeId, int weekIndex, bool forceReload = false)
		{
            // The week is recorded before the cache lookup, so a later write for this employee
            // clears this entry even if the value came from cache.
            AddValidation(employeeId, weekIndex);

            var cache = await _cache.WithKey(GetTimesheetKey(employeeId, weekIndex))
                .WithRegion(Region)
                .RetrieveUsingAsync(() => _timeSheetApi.GetTimeSheetAsync(employeeId, weekIndex))
                .InvalidateIf(cachedValue =>
                {
                    // A forced reload or a cached null both discard the stored value and fetch
                    // again; otherwise an entry lives for 30 seconds.
                    if (forceReload) return true;
                    if (cachedValue.Value == null) return true;

                    return false;
                })
                .ExpireAfter(TimeSpan.FromSeconds(30))
                .GetValueAsync();

            // If the current user is not an AuthenticatedUser or has no Employee, dates fall back
            // to mmddyyyy.
            var user = _userDel() as AuthenticatedUser;
            var format = user?.Employee != null ? user.Employee.DateTimeFormat : CSDateTimeFormat.mmddyyyy;
            return cache.ToTimeSheetModel(format);
        }

        public async Task<ValidationResult> CreateTimeSheet(TimesheetEditModel editModel)
		{
            var validationResult = Validate(editModel);
            if (!validationResult.IsValid)
				return validationResult;

            // One clock event is created per selected employee, all started at once; each clears
            // only its own employee's cache after its create returns. If any create throws,
            // Task.WhenAll rethrows and no result is returned.
            var tasks = editModel.EmployeeIds.Select(async employeeId =>
			{
                var model = Convert(editModel, employeeId);
                await _clockEventApi.Create(model);

                ClearCache(employeeId);
			});

            await Task.WhenAll(tasks);
            // This is the same passing result Validate produced.
            return validationResult;
        }

        public async Task<ValidationResult> EditTimeSheet(TimesheetEditModel editModel)
		{
            var validationResult = Validate(editModel);
            if (!validationResult.IsValid)
                return validationResult;

            // The edit path mirrors creation but calls Update, once per selected employee.
            var tasks = editModel.EmployeeIds.Select(async employeeId =>
            {
                var model = Convert(editModel, employeeId);
                await _clockEventApi.Update(model);

                ClearCache(employeeId);
            });

            await Task.WhenAll(tasks);

            return validationResult;
        }

        public async Task<bool> EditOwnTimeSheetNotes(TimesheetEditModel editModel)
        {
            // No Validate runs here, and editModel.EmployeeIds is ignored; the change goes only to
            // the current user's own employee id, and false means there was no authenticated user.
            var user = _userDel() as AuthenticatedUser;
            if (user == null)
                return false;

            var employeeId = user.EmployeeId;

            var model = Convert(editModel, employeeId);
            await _clockEventApi.UpdateOwnTimeSheetNotesAndAttachments(model);
            ClearCache(employeeId);
            return true;
        }

        /// <summary>
        /// The delete needs only the clock event id; employeeId is used just to clear that
        /// employee's cached weeks.
        /// </summary>
        public async Task DeleteTimesheet(int clockEventId, int employeeId)
		{
            await _clockEventApi.Delete(clockEventId);
            ClearCache(employeeId);
		}

        public async Task<AuditLogModel> GetAuditLogAsync(int clockEventEditId)
        {
            // Audit logs are cached for one minute by edit id, with no region and no way to force
            // a reload.
            var cache = await _cache
                .WithKey(GetAuditKey(clockEventEditId))
                .ExpireAfter(TimeSpan.FromMinutes(1))
                .RetrieveUsingAsync(() => _timeSheetApi.GetAuditLogAsync(clockEventEditId))
                .GetValueAsync();

            return cache.ToAuditLogModel();
        }

        private void ClearCache(int employeeId)
		{
            // An employee with no weeks read since the last clear has nothing cached to drop.
            if (!_validatedIds.TryGetValue(employeeId, out List<int> weekIds))
                return;

            foreach (var weekId in weekIds)
            {
                _cache.WithKey(GetTimesheetKey(employeeId, weekId))
                    .WithRegion(Region)
                    .ClearValue();
            }

            // The list is emptied, so a week is only cleared again after it has been read again.
            _validatedIds[employeeId] = new List<int>();
		}

        private void AddValidation(int employeeId, int weekIndex)
        {
            // A stored null list is replaced, and a week already listed is not added twice.
            if (_validatedIds.TryGetValue(employeeId, out List<int> weekIds))
            {
                if (weekIds == null)
                    _validatedIds[employeeId] = new List<int> { weekIndex };
                else if (!weekIds.Contains(weekIndex))
                    weekIds.Add(weekIndex);
            }
            else
            {
                _validatedIds.Add(employeeId, new List<int> { weekIndex });
            }
        }

        /// <summary>
        /// For example, employee 7 and week 3 give "employeeId:7;weekId3".
        /// </summary>
        private string GetTimesheetKey(int employeeId, int weekIndex)
            => $"employeeId:{employeeId};weekId{weekIndex}";

        private string GetAuditKey(int clockEventEditId)
            => $"ceEdit:{clockEventEditId}";

        /// <summary>
        /// The employeeId argument, not the edit model, sets the employee, so one edit model yields
        /// a separate event for each selected employee.
        /// </summary>
        private ClockEventModel Convert(TimesheetEditModel editModel, int employeeId)
        {
            // A null collection becomes an empty list rather than null on the model.
            var attachments = editModel.Attachments == null
                ? Enumerable.Empty<VelraNia.Mobile.Models.AttachmentModel>()
                : editModel.Attachments.Select(a => new VelraNia.Mobile.Models.AttachmentModel
                {
                    AttachmentId = a.AttachmentId,
                    BlobName = a.BlobName,
                    BlobUrl = a.BlobUrl,
                    DateCreated = a.DateCreated,
                    FileName = a.FileName,
                    SizeBytes = a.SizeBytes,
                });

            var breaks = editModel.Breaks == null
                ? Enumerable.Empty<VelraNia.Mobile.Models.BreakModel>()
                : editModel.Breaks.Select(a => new VelraNia.Mobile.Models.BreakModel
                {
                    BreakType = a.BreakType,
                    ClockEventBreakId = a.ClockEventBreakId,
                    ClockEventId = editModel.ClockEventId,
                    End = a.End.DateTime,
                    IsPaid = a.IsPaid,
                    Minutes = a.Minutes,
                    Start = a.Start.DateTime,
                });

            var exceptions = editModel.Exceptions == null
                ? Enumerable.Empty<VelraNia.Mobile.Models.ClockExceptionModel>()
                : editModel.Exceptions.Select(a => new VelraNia.Mobile.Models.ClockExceptionModel
                {
                    ClockEventId = editModel.ClockEventId,
                    ClockExceptionId = a.ClockExceptionId,
                    DateCreated = a.DateCreated,
                    DateResolved = a.DateResolved,
                    EmployeeId = a.EmployeeId,
                    ExceptionType = a.ExceptionType,
                    Notes = a.Notes,
                    ScheduleEventId = a.ScheduleEventId,
                });

            var model = new ClockEventModel
            {
                Attachments = attachments.ToList(),
                Breaks = breaks.ToList(),
                ClockEventId = editModel.ClockEventId,
                EmployeeId = employeeId,
                End = editModel.End,
                Start = editModel.Start,
                JobId = editModel.JobId,
                TaskId = editModel.TaskId,
                Notes = editModel.Notes,
                Exceptions = exceptions.ToList(),
            };
            return model;
        }

        /// <summary>
        /// Checks run in a fixed order and return at the first failure, so at most one field and
        /// one message come back.
        /// </summary>
        private ValidationResult Validate(TimesheetEditModel editModel)
        {
            var start = editModel.Start;
            var end = editModel.End;
            var breaks = editModel.Breaks;

            if (editModel.EmployeeIds.IsNullOrEmpty())
                return new ValidationResult(FieldSelectedEmployeeIds, LocalizedStrings.PleaseSelectAnEmployee);

            // Days counts whole days, so any span of 24 hours or more fails: 08:00 to 08:00 the
            // next day is 1 day, while 08:00 to 07:59 the next day is 0 days and passes.
            if ((end - start).Days > 0)
                return new ValidationResult(FieldStartAndEndTimes, LocalizedStrings.TotalTimeCannotExceed24Hours);

            if (end - start < TimeSpan.Zero)
                return new ValidationResult(FieldStartAndEndTimes, LocalizedStrings.TheEndTimeMustComeAfterTheStartTime);

            if (!breaks.IsNullOrEmpty())
            {
                if (breaks.Any(b => b.Start > b.End))
                    return new ValidationResult(FieldBreaks, LocalizedStrings.BreakStartTimesMustComeBeforeTheirEndTimes);

                if (breaks.Any(b => b.Start < start || b.End > end))
                    return new ValidationResult(FieldBreaks, LocalizedStrings.BreakTimesMustFallWithinTheStartAndEndOfThisTimeSegment);

                // Break durations are summed; the earlier empty check keeps Aggregate from running
                // on no items. For example, an 8-hour shift with breaks of 4 and 5 hours totals 9
                // hours and fails.
                if (breaks.Select(b => b.End - b.Start).Aggregate((a, b) => a + b) > end - start)
                    return new ValidationResult(FieldBreaks, LocalizedStrings.TheTotalBreakTimeCannotExceedTheTotalClockTime);
            }

            // Job and task are checked together first, so missing both gives one combined message
            // instead of the job message alone.
            if (editModel.JobId <= 0 && editModel.TaskId <= 0)
                return new ValidationResult(FieldJobAndTask, LocalizedStrings.PleaseSelectAJobAndTask);

            if (editModel.JobId <= 0)
                return new ValidationResult(FieldJobAndTask, LocalizedStrings.PleaseSelectAJob);

            if (editModel.TaskId <= 0)
                return new ValidationResult(FieldJobAndTask, LocalizedStrings.PleaseSelectATask);

            // Null notes pass; only text longer than 2000 characters fails.
            if (editModel.Notes != null && editModel.Notes.Length > 2000)
                return new ValidationResult(FieldNotes, LocalizedStrings.TheMaximumCharacterCountForNotesIs2000);

            // Reaching this line means every check passed.
            return new ValidationResult();
        }
    }
}
