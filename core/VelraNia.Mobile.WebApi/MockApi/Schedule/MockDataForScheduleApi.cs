/*
 * Serves fixed schedule data to the mock schedule API from three static fields that a static
 * constructor fills once, before the class is first used. The constructor builds two events first.
 * It then builds two schedule records that copy each event's fields and add employee and
 * recurrence values. Last, it builds a week model that wraps the schedule array. Every time value
 * is read from DateTime.Now at that moment, so the data stays fixed relative to initialization.
 * The getters return the same instances on every call rather than fresh copies.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.WebApi.MockApi.Schedule
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;
    class MockDataForScheduleApi
    {
        /// <summary>
        /// These are the source events. The schedule records below read their fields at indexes 0
        /// and 1, so this array must hold at least two entries and must be built before them.
        /// </summary>
        private static ScheduleEventModel[] _scheduleEventModels;

        private static ScheduleModel[] _scheduleModels;

        private static ScheduleEventWeekModel _scheduleEventWeekModel;
        
        /// <summary>
        /// Runs once, before any getter is used. The three assignments must stay in this order
        /// because each one reads the field set before it; moved earlier, an assignment would index
        /// or wrap a null array.
        /// </summary>
        static MockDataForScheduleApi()
        {
            // Feeds ScheduledHours on the week model. It is a fixed figure and is not computed
            // from the events' start and end times.
            const int scheduledHours = 3;

            // The first event runs from now plus 2 hours to now plus 5 hours, and the second from
            // now plus 3 to now plus 6, so the two overlap by two hours. Start and End each read
            // DateTime.Now separately, so a span can differ from exactly three hours by the ticks
            // between reads.
            _scheduleEventModels = new ScheduleEventModel[]
            { 
                new ScheduleEventModel
                {
                    // Each attachment sets only AttachmentId, and its other properties keep their
                    // defaults.
                    Attachments = new List<AttachmentModel>
                                  {
                                  new AttachmentModel
                                  {
                                      AttachmentId = Guid.Empty,
                                  },
                                  new AttachmentModel
                                  {
                                      AttachmentId = Guid.Empty,
                                  }
                                  },
                    City = "Chico",
                    Country = "USA",
                    JobColor = "#0F0F0F",
                    Start = DateTime.Now.AddHours(2),
                    End = DateTime.Now.AddHours(5),
                    IsAllDay = false, 
                    JobDescription = "UI test schedule model",
                    JobId = 1,
                    JobName = "UI Test Job 1",
                    JobNumber = "1234",
                    Notes = "UI test Notes",
                    ScheduleEventId = 1,
                    Task = new TaskModel
                           {
                               TaskId = 1,
                               Name = "Task 1"
                           },
                },
                new ScheduleEventModel
                {
                    Attachments = new List<AttachmentModel>
                                  {
                                  new AttachmentModel
                                  {
                                      AttachmentId = Guid.Empty,
                                  },
                                  new AttachmentModel
                                  {
                                      AttachmentId = Guid.Empty,
                                  }
                                  },
                    City = "SFO",
                    Country = "USA",
                    JobColor = "#0F0A0F",
                    Start = DateTime.Now.AddHours(3),
                    End = DateTime.Now.AddHours(6),
                    IsAllDay = false,
                    JobDescription = "UI test schedule model 2",
                    JobId = 2,
                    JobName = "UI Test Job 2",
                    JobNumber = "12345",
                    Notes = "UI test Notes",
                    ScheduleEventId = 2,
                    Task = new TaskModel
                           {
                               TaskId = 2,
                               Name = "Task 2"
                           },
                }
            };

            // Each schedule record copies its event field by field, by index, so an edit to an
            // event's values carries over here. Only the employee fields and Recurrence are new;
            // Recurrence ends two days after initialization, and both records use EmployeeId 1
            // with different names.
            _scheduleModels = new ScheduleModel[]
            {
                new ScheduleModel
                {
                    Attachments = _scheduleEventModels[0].Attachments,
                    City = _scheduleEventModels[0].City,
                    Country = _scheduleEventModels[0].Country,
                    JobColor = _scheduleEventModels[0].JobColor,
                    Start = _scheduleEventModels[0].Start,
                    End = _scheduleEventModels[0].End,
                    IsAllDay = _scheduleEventModels[0].IsAllDay,
                    JobDescription = _scheduleEventModels[0].JobDescription,
                    JobId = _scheduleEventModels[0].JobId,
                    JobName = _scheduleEventModels[0].JobName,
                    JobNumber = _scheduleEventModels[0].JobNumber,
                    Notes = _scheduleEventModels[0].Notes,
                    ScheduleEventId = _scheduleEventModels[0].ScheduleEventId,
                    Task = _scheduleEventModels[0].Task,
                    EmployeeColor = "#050505",
                    EmployeeId = 1,
                    EmployeeName= "FirstName LastName",
                    Recurrence = new EventRecurrence
                    {
                        Cycle = 1, 
                        Days = 1, 
                        EndsOn = DateTime.Now.AddDays(2)
                    },
                },
                new ScheduleModel
                {
                    Attachments = _scheduleEventModels[1].Attachments,
                    City = _scheduleEventModels[1].City,
                    Country = _scheduleEventModels[1].Country,
                    JobColor = _scheduleEventModels[1].JobColor,
                    Start = _scheduleEventModels[1].Start,
                    End = _scheduleEventModels[1].End,
                    IsAllDay = _scheduleEventModels[1].IsAllDay,
                    JobDescription = _scheduleEventModels[1].JobDescription,
                    JobId = _scheduleEventModels[1].JobId,
                    JobName = _scheduleEventModels[1].JobName,
                    JobNumber = _scheduleEventModels[1].JobNumber,
                    Notes = _scheduleEventModels[1].Notes,
                    ScheduleEventId = _scheduleEventModels[1].ScheduleEventId,
                    Task = _scheduleEventModels[1].Task,
                    EmployeeColor = "#050505",
                    EmployeeId = 1,
                    EmployeeName = "LastName FirstName",
                    Recurrence = new EventRecurrence
                    {
                        Cycle = 1,
                        Days = 1,
                        EndsOn = DateTime.Now.AddDays(2)
                    },
                }
            };

            // The week spans six days around initialization, from three days back to three days
            // ahead.
            _scheduleEventWeekModel = new ScheduleEventWeekModel
            {
                ScheduledHours = scheduledHours,
                Schedules = _scheduleModels,
                WeekStart = DateTime.Now.AddDays(-3),
                WeekEnd = DateTime.Now.AddDays(3),
            };
        }

        /// <summary>
        /// Wraps the schedule array in a success package. The mock create and update calls both
        /// return this, so their result never reflects the posted model.
        /// </summary>
        internal static ResponsePackage<IEnumerable<ScheduleModel>> GetSchedule()
        {
            return ResponsePackage<IEnumerable<ScheduleModel>>.Success(_scheduleModels);
        }

        /// <summary>
        /// Returns the event array itself, typed as a sequence. A caller that casts it back to an
        /// array can change what later calls see.
        /// </summary>
        internal static IEnumerable<ScheduleEventModel> GetScheduleList()
        {
            return _scheduleEventModels;
        }

        /// <summary>
        /// Returns the single week model. The employee and job week queries both use it, whatever
        /// id or week index they pass.
        /// </summary>
        internal static ScheduleEventWeekModel GetScheduleWeekModel()
        {
            return _scheduleEventWeekModel;
        }
    }
}
