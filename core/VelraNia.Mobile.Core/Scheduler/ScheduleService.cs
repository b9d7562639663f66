/*
 * Loads weekly schedules for an employee or a job, and creates, updates and deletes schedule
 * events through the schedule API. Week queries go through a short-lived cache keyed by id, week
 * and kind, and a single-slot semaphore lets only one query run at a time. After a query, any job
 * or task that the loaded schedules reference is fetched from the server when it is missing
 * locally. Writes validate the edit model, convert it to a post model, call the API and record a
 * reporting event. Successful writes and completed deletes replace the cache and raise
 * SchedulesChanged or SchedulesWereDeleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.WebApi;
using FluentCache;

namespace VelraNia.Mobile.Core.Scheduler
{
    public class ScheduleService : IScheduleService
    {
        #region Constants

        private const string Region = "schedule";
        private const int CacheTimeOutInSeconds = 120;
        /// <summary>
        /// These constants are the keys that RunValidations attaches its messages to. Two of them
        /// are plain strings because duration and start/end errors span more than one model
        /// property.
        /// </summary>
        public const string SelectedEmployeeIdsField = nameof(ScheduleEditModel.SelectedEmployeeIds);
        public const string SelectedJobIdField = nameof(ScheduleEditModel.SelectedJobId);
        public const string DurationField = "Duration";
        public const string StartAndEndFields = "StartAndEnd";
        public const string RepeatDaysField = nameof(ScheduleEditModel.RepeatDays);
        public const string RepeatEndsOnField = nameof(ScheduleEditModel.RepeatEndsOn);

        #endregion

        #region Events

        /// <summary>
        /// Raised after a successful create or update, carrying the converted events returned by
        /// the API.
        /// </summary>
        public event EventHandler<ScheduleEventsChangedEventArgs> SchedulesChanged;
        public event EventHandler SchedulesWereDeleted;

        #endregion

        #region Fields

        /// <summary>
        /// Not readonly because ClearCache swaps in a new instance instead of removing entries.
        /// </summary>
        private ICache _cache;

        private readonly IScheduleEventApi _scheduleEventApi;
        private readonly IReportingService _reportingService;
        private readonly IGroupService _groupService;
        private readonly ITaskService _taskService;
        private readonly IJobService _jobService;
        private readonly Func<User> _userDel;
        private readonly Func<ICache> _getNewCache;
        /// <summary>
        /// An initial count of 1 admits one query at a time, so concurrent calls for the same key
        /// cannot both miss the cache and both hit the API.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        #endregion

        #region Constructors

        public ScheduleService(
            IScheduleEventApi api,
            Func<ICache> getCache,
            IReportingService reporting,
            IGroupService groupService,
            Func<User> userDel,
            ITaskService taskService,
            IJobService jobService)
        {
            _scheduleEventApi = api;
            _reportingService = reporting;
            _groupService = groupService;
            _userDel = userDel;
            _getNewCache = getCache;
            _taskService = taskService;
            _jobService = jobService;

            // The first cache comes from the same factory that ClearCache uses later.
            _cache = getCache();
            
            _semaphore = new SemaphoreSlim(1);
        }

        #endregion

        #region Query Methods

        public async Task<ScheduleEventWeekModel> GetScheduleForEmployee(int employeeId, int weekIndex, bool forceReload = false)
        {
            try
            {
                await _semaphore.WaitAsync();
                var cacheTimeOut = TimeSpan.FromSeconds(CacheTimeOutInSeconds);

                // An entry lives for CacheTimeOutInSeconds (120 s). When the validator returns
                // Invalid, because of forceReload or a cached null, the value is fetched again
                // through the API delegate instead of being served from the cache.
                var results = await _cache.WithKey(GetScheduleKey(employeeId, weekIndex, "employee"))
                                          .WithRegion(Region)
                                          .RetrieveUsingAsync(() =>
                                          {
                                              return _scheduleEventApi.GetScheduleForEmployee(
                                               employeeId,
                                               weekIndex);

                                          })
                                          .ExpireAfter(cacheTimeOut)
                                          .Validate(cache =>
                                          {
                                              if (forceReload)
                                              {
                                                  return CacheValidationResult.Invalid;
                                              }

                                              return cache.Value == null ? CacheValidationResult.Invalid : CacheValidationResult.Valid;
                                          })
                                          .GetValueAsync();

                // Runs while the semaphore is still held, so the query only returns once every
                // missing job and task has been requested.
                await CheckJobTaskExistLocally(results);

                return results;
            }
            finally
            {
                _semaphore.ReleaseSafe();
            }
        }

        public async Task<ScheduleEventWeekModel> GetScheduleForJob(int jobId, int weekIndex, bool forceReload = false)
        {
            try
            {
                await _semaphore.WaitAsync();
                var cacheTimeOut = TimeSpan.FromSeconds(CacheTimeOutInSeconds);

                // Uses the same cache region as employee queries; the "job" type in the key keeps
                // a job id from colliding with an equal employee id.
                var results = await _cache.WithKey(GetScheduleKey(jobId, weekIndex, "job"))
                                          .WithRegion(Region)
                                          .RetrieveUsingAsync(() =>
                                          {
                                              return _scheduleEventApi.GetScheduleForJob(
                                                      jobId,
                                                      weekIndex);
                                          })
                                          .ExpireAfter(cacheTimeOut)
                                          .Validate(cache =>
                                          {
                                              if (forceReload)
                                              {
                                                  return CacheValidationResult.Invalid;
                                              }

                                              return cache.Value == null ? CacheValidationResult.Invalid : CacheValidationResult.Valid;
                                          })
                                          .GetValueAsync();
                await CheckJobTaskExistLocally(results);

                return results;
            }
            finally
            {
                _semaphore.ReleaseSafe();
            }
        }
        #endregion

        #region Functional Methods
        public async Task<ValidationResults<IEnumerable<ScheduleEventUIModel>>> CreateScheduleEvent(ScheduleEditModel model)
        {
            // All checks run and their errors accumulate, so the caller gets every field problem
            // at once; nothing is converted or sent when any check fails.
            var results = RunValidations(model);

            if (!results.IsValid)
            {
                return results;
            }

            var convertedModel = await ConvertFromEditModel(model);

            var apiResponse = await _scheduleEventApi.CreateSchedule(convertedModel);

            // Recorded once the API call returns, whether or not the response succeeded.
            _reportingService.Event("Schedule Change", new Dictionary<string, string>
            {
                ["Type"] = "Add"
            });
            // AssemblePostResults adds no errors; it only fills or clears Data from the response,
            // and that Data becomes the payload of SchedulesChanged.
            var postResults = AssemblePostResults(results, apiResponse);

            if (postResults.IsValid)
            {
                ClearCache();

                SchedulesChanged?.Invoke(this, new ScheduleEventsChangedEventArgs(postResults.Data));
            }

            return postResults;
        }
        public async Task<ValidationResults<IEnumerable<ScheduleEventUIModel>>> UpdateSchedule(ScheduleEditModel model, bool updateFutureOnly = false)
        {
            var results = RunValidations(model);

            if (!results.IsValid)
            {
                return results;
            }

            var convertedModel = await ConvertFromEditModel(model);

            // With updateFutureOnly set, the flag is passed to the API as is; the validation and
            // conversion steps are the same as for a create.
            var apiResponse = await _scheduleEventApi.UpdateSchedule(convertedModel, updateFutureOnly);

            _reportingService.Event("Schedule Change", new Dictionary<string, string>
            {
                ["Type"] = "Edit"
            });
            var postResults = AssemblePostResults(results, apiResponse);

            if (postResults.IsValid)
            {
                ClearCache();

                SchedulesChanged?.Invoke(this, new ScheduleEventsChangedEventArgs(postResults.Data));
            }

            return postResults;
        }

        public Task SendScheduleChangeNotifications(int sinceDays, bool sendEmail, bool sendPushNotifications)
        {
            _reportingService.Event("Schedule Notify");
            return _scheduleEventApi.SendScheduleChangeNotifications(sinceDays, sendEmail, sendPushNotifications);
        }

        public async Task DeleteSchedule(int scheduleId, int employeeId)
        {
            // If the API call throws, no event is recorded, the cache is kept and no listener is
            // notified.
            await _scheduleEventApi.DeleteSchedule(scheduleId);
            _reportingService.Event("Schedule Change", new Dictionary<string, string>
            {
                ["Type"] = "Delete Single"
            });
            ClearCache();

            SchedulesWereDeleted?.Invoke(this, EventArgs.Empty);
        }
        public async Task DeleteFollowingSchedules(int scheduleId, int employeeId)
        {
            await _scheduleEventApi.DeleteFollowingSchedules(scheduleId);
            _reportingService.Event("Schedule Change", new Dictionary<string, string>
            {
                ["Type"] = "Delete Following"
            });
            ClearCache();

            SchedulesWereDeleted?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Takes a recurrence id, not an event id, so the whole series is removed with one call.
        /// </summary>
        public async Task DeleteScheduleSeries(int scheduleRecurrenceId, int employeeId)
        {
            await _scheduleEventApi.DeleteScheduleSeries(scheduleRecurrenceId);

            _reportingService.Event("Schedule Change", new Dictionary<string, string>
            {
                ["Type"] = "Delete Series"
            });
            ClearCache();

            SchedulesWereDeleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Splits the event's start and end offsets into local-clock dates and times of day, and
        /// assigns the single EmployeeId as the only selection. Recurrence fields are copied only
        /// for repeating events; otherwise DoesRepeat stays false and they keep their defaults.
        /// </summary>
        public ScheduleEditModel ConvertFromAppModel(ScheduleEventUIModel model)
        {
            var postModel = new ScheduleEditModel
            {
                ScheduleEventId = model.ScheduleEventId,
                StartDate = model.Start.DateTime.Date,
                DoesRepeat = false,
                EndDate = model.End.DateTime.Date,
                EndTime = model.End.DateTime.TimeOfDay,
                IsAllDay = model.IsAllDay,
                Notes = model.Notes,
                SelectedEmployeeIds = new [] {model.EmployeeId},
                StartTime = model.Start.DateTime.TimeOfDay,
                SelectedJobId = model.JobId,
                ScheduleEventRecurrenceId = model.ScheduleEventRecurrenceId,
                SelectedTaskId = model.TaskId
            };

            if(model.DoesRepeat)
            {
                postModel.DoesRepeat = true;
                postModel.Cycle = model.Recurrence.Cycle;
                postModel.RepeatDays = model.Recurrence.RepeatDays;
                // The end of the series is marked Local so later date arithmetic in RunValidations
                // treats it the same way as StartDate.
                postModel.RepeatEndsOn = DateTime.SpecifyKind(model.Recurrence.End.DateTime, DateTimeKind.Local);
            }

            return postModel;
        }
        #endregion

        #region Helper methods

        private void ClearCache()
        {
            // Takes a new cache from the factory instead of evicting keys, so queries after a
            // write read from that new instance rather than the old entries.
            _cache = _getNewCache();
        }

        /// <summary>
        /// For example, job 42 in week 3 gives "employeeId:42,week:3,groupType:job"; the prefix
        /// reads employeeId even for jobs, and only the type part tells the two kinds apart.
        /// </summary>
        private string GetScheduleKey(int employeeId, int weekIndex, string type) =>
            $"employeeId:{employeeId},week:{weekIndex},groupType:{type}";

        private ValidationResults<IEnumerable<ScheduleEventUIModel>> AssemblePostResults(
                ValidationResults<IEnumerable<ScheduleEventUIModel>> pendingResults,
                ResponsePackage<IEnumerable<ScheduleModel>> apiResponse)
        {
            // On success the schedules are formatted with the signed-in employee's date-time
            // format; if the current user is not an AuthenticatedUser, Data is left as it was. On
            // failure or a null payload, Data is set to null.
            if (apiResponse.IsSuccess && apiResponse.Data != null)
            {
                var user = _userDel();
                if (user is AuthenticatedUser authUser)
                {
                    pendingResults.Data = apiResponse.Data.Select(x => x.ToScheduleAppModel(authUser.Employee.DateTimeFormat));
                }
            }
            else
            {
                pendingResults.Data = null;
            }

            return pendingResults;
        }

        /// <summary>
        /// Works on a thread-pool task and changes the caller's model: it forces RepeatDays to
        /// Weekdays for the WeekDays cycle and clears the recurrence id for non-repeating events.
        /// </summary>
        private Task<ScheduleEventPostModel> ConvertFromEditModel(ScheduleEditModel model)
        {
            return Task.Run(async () =>
            {
                var (start, end, _) = AssembleTimes(model);

                var postModel = new ScheduleEventPostModel
                {
                    ScheduleEventRecurrenceId = model.ScheduleEventRecurrenceId,
                    EmployeeIds = model.SelectedEmployeeIds,
                    End = end,
                    IsAllDay = model.IsAllDay,
                    JobId = model.SelectedJobId,
                    Notes = model.Notes,
                    ScheduleEventId = model.ScheduleEventId,
                    Start = start,
                    TaskId = model.SelectedTaskId
                };

                if (model.DoesRepeat)
                {
                    if (model.Cycle == RepeatCycle.WeekDays)
                    {
                        model.RepeatDays = RepeatDaysFlags.Weekdays;
                    }
                    postModel.Recurrence = new EventRecurrence
                    {
                        Cycle = (int)model.Cycle,
                        Days = (int)model.RepeatDays,
                        EndsOn = model.RepeatEndsOn.Value
                    };
                }
                else
                {
                    // Clearing both ids turns an edited series occurrence into a standalone event.
                    model.ScheduleEventRecurrenceId = null;
                    postModel.ScheduleEventRecurrenceId = null;
                }

                if (!model.SelectedGroupIds.IsNullOrEmpty())
                {
                    var groupEmployeeIds = _groupService.GetEmployeeIdsFromGroups(model.SelectedGroupIds);

                    // Group members are appended and duplicates removed: employees [1, 2] plus
                    // group members [2, 3] give [1, 2, 3].
                    postModel.EmployeeIds = postModel.EmployeeIds.Concat(groupEmployeeIds).Distinct().ToArray();
                }

                return postModel;
            });
        }

        private ValidationResults<IEnumerable<ScheduleEventUIModel>> RunValidations(ScheduleEditModel model)
        {
            var errors = new ValidationResults<IEnumerable<ScheduleEventUIModel>>();

            // Either explicit employees or at least one group is enough to pass this check.
            if (model.SelectedEmployeeIds.IsNullOrEmpty() && model.SelectedGroupIds.IsNullOrEmpty())
            {
                errors.AddError(SelectedEmployeeIdsField, "Please select an employee.");
            }
            if (model.SelectedJobId <= 0)
            {
                errors.AddError(SelectedJobIdField, "Please select a job.");
            }

            var (start, end, duration) = AssembleTimes(model);

            // Days counts whole days in the span, so exactly 24 hours (1.00:00) fails while 23:59
            // passes. A negative span has Days of 0 or less and is caught only by the start/end
            // check below.
            if (duration.Days > 0)
            {
                errors.AddError(DurationField, "Shifts are limited to 24 hours.");
            }

            if (start > end)
            {
                errors.AddError(StartAndEndFields, "Start time must preceed end time.");
            }

            if (model.DoesRepeat)
            {
                // Only these two cycles need days chosen by the user; the WeekDays cycle gets its
                // days filled in during conversion.
                if (model.Cycle == RepeatCycle.Weekly || model.Cycle == RepeatCycle.Custom)
                {
                    if (model.RepeatDays <= 0)
                    {
                        errors.AddError(RepeatDaysField, "At least one day needs to be selected.");
                    }
                }

                if (!model.RepeatEndsOn.HasValue)
                {
                    errors.AddError(RepeatEndsOnField, "Please select a valid date.");
                }
                else
                {
                    var dateDiff = model.RepeatEndsOn.Value - model.StartDate;

                    // The limit is measured from StartDate: 181 days later is rejected and exactly
                    // 180 days passes. An end before the start date gives a negative span and
                    // falls to the second branch.
                    if (dateDiff.TotalDays > 180)
                    {
                        errors.AddError(RepeatEndsOnField, "Repeats are limited to 180 days");
                    }
                    else if (dateDiff < TimeSpan.Zero)
                    {
                        errors.AddError(RepeatEndsOnField, "The end must be after the first occurrence of the shift");
                    }
                }
            }

            return errors;
        }

        private (DateTime start, DateTime end, TimeSpan duration) AssembleTimes(ScheduleEditModel model)
        {
            // Each date is combined with its time of day, so a start at 22:00 on one day and an
            // end at 06:00 on the next is a valid 8-hour span.
            var start = model.StartDate.Add(model.StartTime);
            var end = model.EndDate.Add(model.EndTime);
            var duration = end - start;

            return (start, end, duration);
        }

        /// <summary>
        /// Requests are made one after another for each schedule, with a local lookup first, so a
        /// job or task already held locally is not requested again. A null week or an empty
        /// schedule list does nothing.
        /// </summary>
        private async Task CheckJobTaskExistLocally(ScheduleEventWeekModel scheduleEventWeekModel)
        {
            if (scheduleEventWeekModel != null && !scheduleEventWeekModel.Schedules.IsNullOrEmpty())
            {
                foreach (var schedule in scheduleEventWeekModel.Schedules)
                {
                    if(schedule.Task != null && _taskService.GetTaskById(schedule.Task.TaskId) == null)
                        await _taskService.RequestTaskFromServer(schedule.Task.TaskId);

                    if (_jobService.GetJob(schedule.JobId) == null)
                        await _jobService.RequestJobFromServer(schedule.JobId);
                }
            }
        }

        #endregion
    }
}
