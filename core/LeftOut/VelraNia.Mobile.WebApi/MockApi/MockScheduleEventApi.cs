/*
 * Supplies fixed schedule data for IScheduleEventApi. Two ScheduleEventModel entries feed two
 * ScheduleModel entries, which copy their fields and add employee and recurrence data. The
 * ScheduleModel array is then wrapped in a single week model. All of this is held in static fields
 * that are built once, in declaration order, when MockDataForScheduleEventApi is first used.
 * MockScheduleEventApi forwards every call to that class, ignores its own arguments and returns
 * completed tasks. The read methods hand back the same shared instances each time, while each
 * HttpResponseMessage method creates a new 200 OK response per call.
 */
namespace VelraNia.Mobile.WebApi.MockApi
{
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.Net.Http;
  using System.Threading.Tasks;

  using VelraNia.Mobile.Models;

  /// <summary>
  /// The field order here is required: ScheduleModels reads ScheduleEventModels, and the week model
  /// reads ScheduleModels. Static initialisers run top to bottom, so moving a field above the one
  /// it reads would leave that reference null or throw.
  /// </summary>
  public static class MockDataForScheduleEventApi
  {
    /// <summary>
    /// Times are relative to the class's first initialisation. The first event runs from +2h to +5h
    /// and the second from +3h to +6h, so they overlap between +3h and +5h. Each bound reads UtcNow
    /// separately, so bounds can differ by a few ticks.
    /// </summary>
    private static readonly ScheduleEventModel[] ScheduleEventModels = new ScheduleEventModel[]
                                                                       { new ScheduleEventModel()
                                                                         {
                                                                           // Attachment ids come from Guid.NewGuid, so they
                                                                           // change every run. Only the count of two
                                                                           // attachments per event is stable enough to test
                                                                           // against.
                                                                           Attachments = new List<AttachmentModel>()
                                                                                         {
                                                                                           new AttachmentModel()
                                                                                           { AttachmentId = Guid.
                                                                                               NewGuid() }, 
                                                                                           new AttachmentModel()
                                                                                           { AttachmentId = Guid.
                                                                                               NewGuid() }
                                                                                         }, 
                                                                           City = "Chico", 
                                                                           Country = "USA", 
                                                                           JobColor = "#0F0F0F", 
                                                                           Start = DateTime.UtcNow.AddHours(2), 
                                                                           End = DateTime.UtcNow.AddHours(5), 
                                                                           IsAllDay = false, 
                                                                           JobDescription = "UI test schedule model", 
                                                                           JobId = 1, 
                                                                           JobName = "UI Test Job 1", 
                                                                           JobNumber = "1234", 
                                                                           Notes = "UI test Notes", 
                                                                           ScheduleEventId = 1, 
                                                                           Task = new TaskModel()
                                                                                  {
                                                                                    TaskId = 1, 
                                                                                    Name = "Task 1"
                                                                                  }
                                                                         },
                                                                         new ScheduleEventModel()
                                                                         {
                                                                           Attachments = new List<AttachmentModel>()
                                                                                         {
                                                                                           new AttachmentModel()
                                                                                           { AttachmentId = Guid.
                                                                                               NewGuid() }, 
                                                                                           new AttachmentModel()
                                                                                           { AttachmentId = Guid.
                                                                                               NewGuid() }
                                                                                         }, 
                                                                           City = "SFO", 
                                                                           Country = "USA", 
                                                                           JobColor = "#0F0A0F", 
                                                                           Start = DateTime.UtcNow.AddHours(3), 
                                                                           End = DateTime.UtcNow.AddHours(6), 
                                                                           IsAllDay = false, 
                                                                           JobDescription = "UI test schedule model 2", 
                                                                           JobId = 2, 
                                                                           JobName = "UI Test Job 2", 
                                                                           JobNumber = "12345", 
                                                                           Notes = "UI test Notes", 
                                                                           ScheduleEventId = 2, 
                                                                           Task = new TaskModel()
                                                                                  {
                                                                                    TaskId = 2, 
                                                                                    Name = "Task 2"
                                                                                  }
                                                                         }
                                                                       };

    /// <summary>
    /// Each schedule copies the matching event by index, so index 0 mirrors ScheduleEventId 1 and
    /// index 1 mirrors ScheduleEventId 2. The Attachments list is assigned by reference, not
    /// copied, so the event and the schedule share one list and changes through either show in
    /// both.
    /// </summary>
    private static readonly ScheduleModel[] ScheduleModels = new ScheduleModel[]
                                                             {
                                                               new ScheduleModel()
                                                               {
                                                                 // Values are read once at initialisation. Later
                                                                 // changes to ScheduleEventModels[0]'s simple fields
                                                                 // such as City or Start do not flow into this
                                                                 // schedule.
                                                                 Attachments = ScheduleEventModels[0].Attachments, 
                                                                 City = ScheduleEventModels[0].City, 
                                                                 Country = ScheduleEventModels[0].Country, 
                                                                 JobColor = ScheduleEventModels[0].JobColor, 
                                                                 Start = ScheduleEventModels[0].Start, 
                                                                 End = ScheduleEventModels[0].End, 
                                                                 IsAllDay = ScheduleEventModels[0].IsAllDay, 
                                                                 JobDescription = ScheduleEventModels[0].
                                                                                  JobDescription, 
                                                                 JobId = ScheduleEventModels[0].JobId, 
                                                                 JobName = ScheduleEventModels[0].JobName, 
                                                                 JobNumber = ScheduleEventModels[0].JobNumber, 
                                                                 Notes = ScheduleEventModels[0].Notes, 
                                                                 ScheduleEventId = ScheduleEventModels[0].
                                                                                   ScheduleEventId, 
                                                                 Task = ScheduleEventModels[0].Task, 
                                                                 EmployeeColor = "#050505", 
                                                                 EmployeeId = 1, 
                                                                 EmployeeName = "FirstName LastName", 
                                                                 Recurrence = new EventRecurrence()
                                                                              {
                                                                                Cycle = 1, Days = 1, 
                                                                                EndsOn = DateTime.UtcNow.
                                                                                  AddDays(2)
                                                                              }
                                                               },
                                                               new ScheduleModel()
                                                               {
                                                                 Attachments = ScheduleEventModels[1].Attachments, 
                                                                 City = ScheduleEventModels[1].City, 
                                                                 Country = ScheduleEventModels[1].Country, 
                                                                 JobColor = ScheduleEventModels[1].JobColor, 
                                                                 Start = ScheduleEventModels[1].Start, 
                                                                 End = ScheduleEventModels[1].End, 
                                                                 IsAllDay = ScheduleEventModels[1].IsAllDay, 
                                                                 JobDescription = ScheduleEventModels[1].
                                                                                  JobDescription, 
                                                                 JobId = ScheduleEventModels[1].JobId, 
                                                                 JobName = ScheduleEventModels[1].JobName, 
                                                                 JobNumber = ScheduleEventModels[1].JobNumber, 
                                                                 Notes = ScheduleEventModels[1].Notes, 
                                                                 ScheduleEventId = ScheduleEventModels[1].
                                                                                   ScheduleEventId, 
                                                                 Task = ScheduleEventModels[1].Task, 
                                                                 EmployeeColor = "#050505", 
                                                                 EmployeeId = 1, 
                                                                 EmployeeName = "LastName FirstName", 
                                                                 Recurrence = new EventRecurrence()
                                                                              {
                                                                                Cycle = 1, Days = 1, 
                                                                                EndsOn = DateTime.UtcNow.
                                                                                  AddDays(2)
                                                                              }
                                                               }
                                                             };

    /// <summary>
    /// Schedules references the ScheduleModels array itself, so GetSchedule and this week model
    /// expose the same two objects. WeekStart is three days before first initialisation and WeekEnd
    /// three days after, a six-day span that contains both schedules' start times at +2h and +3h.
    /// ScheduledHours is fixed at 3 and is not computed from Schedules.
    /// </summary>
    private static readonly ScheduleEventWeekModel ScheduleEventWeekModel = new ScheduleEventWeekModel()
                                                            {
                                                              ScheduledHours = 3, 
                                                              Schedules = ScheduleModels, 
                                                              WeekStart = DateTime.UtcNow.AddDays(-3), 
                                                              WeekEnd = DateTime.UtcNow.AddDays(3)
                                                            };

    /// <summary>
    /// Passes the shared ScheduleModels array as IEnumerable, so every caller gets the same two
    /// instances that the week model holds.
    /// </summary>
    internal static ResponsePackage<IEnumerable<ScheduleModel>> GetSchedule()
    {
      return ResponsePackage<IEnumerable<ScheduleModel>>.Success(ScheduleModels);
    }

    /// <summary>
    /// Returns one shared instance on every call. Both the employee and the job lookups use it,
    /// whatever id or week index they were given.
    /// </summary>
    internal static ScheduleEventWeekModel GetScheduleWeekModel()
    {
      return ScheduleEventWeekModel;
    }

    /// <summary>
    /// Creates a new message per call. HttpResponseMessage is IDisposable, so each caller can
    /// dispose its own copy without affecting later calls.
    /// </summary>
    public static HttpResponseMessage SendScheduleChangeNotificationsResponse()
    {
      return new HttpResponseMessage(HttpStatusCode.OK);
    }

    /// <summary>
    /// Same 200 OK result as the other response builders; nothing is removed from ScheduleModels.
    /// </summary>
    public static HttpResponseMessage DeleteScheduleResponse()
    {
      return new HttpResponseMessage(HttpStatusCode.OK);
    }

    /// <summary>
    /// Returns 200 OK without changing any stored schedule.
    /// </summary>
    public static HttpResponseMessage DeleteFollowingSchedulesResponse()
    {
      return new HttpResponseMessage(HttpStatusCode.OK);
    }
    
    /// <summary>
    /// Returns 200 OK without changing any stored schedule.
    /// </summary>
    public static HttpResponseMessage DeleteScheduleSeriesResponse()
    {
      return new HttpResponseMessage(HttpStatusCode.OK);
    }
  }

  /// <summary>
  /// Each member ignores its arguments and returns an already completed task built from
  /// MockDataForScheduleEventApi.
  /// </summary>
  public class MockScheduleEventApi : IScheduleEventApi
  {
#region Implementation of IScheduleEventApi

    /// <summary>
    /// employeeId and weekIndex are unused, so every employee and every week gets the same two
    /// schedules.
    /// </summary>
    public Task<ScheduleEventWeekModel> GetScheduleForEmployee(int employeeId, int weekIndex)
    {
      return Task.FromResult(MockDataForScheduleEventApi.GetScheduleWeekModel());
    }

    /// <summary>
    /// jobId and weekIndex are unused; this gives the same week model as GetScheduleForEmployee.
    /// </summary>
    public Task<ScheduleEventWeekModel> GetScheduleForJob(int jobId, int weekIndex)
    {
      return Task.FromResult(MockDataForScheduleEventApi.GetScheduleWeekModel());
    }

    /// <summary>
    /// The posted model is not stored or read. The result is always the two fixed schedules, and
    /// later reads do not reflect the new schedule.
    /// </summary>
    public Task<ResponsePackage<IEnumerable<ScheduleModel>>> CreateSchedule(ScheduleEventPostModel model)
    {
      return Task.FromResult(MockDataForScheduleEventApi.GetSchedule());
    }

    /// <summary>
    /// model and updateFutureOnly are both ignored, so the result is the same as CreateSchedule's.
    /// </summary>
    public Task<ResponsePackage<IEnumerable<ScheduleModel>>> UpdateSchedule(
      ScheduleEventPostModel model, 
      bool updateFutureOnly = false)
    {
      return Task.FromResult(MockDataForScheduleEventApi.GetSchedule());
    }

    /// <summary>
    /// sinceDays, sendEmail and sendPushNotification have no effect; the result is always a new 200
    /// OK response.
    /// </summary>
    public Task<HttpResponseMessage> SendScheduleChangeNotifications(
      int sinceDays, 
      bool sendEmail, 
      bool sendPushNotification)
    {
      return Task.FromResult(MockDataForScheduleEventApi.SendScheduleChangeNotificationsResponse());
    }

    /// <summary>
    /// Reports success but removes nothing, so later GetSchedule calls still return both schedules.
    /// </summary>
    public Task<HttpResponseMessage> DeleteSchedule(int scheduleId)
    {
      return Task.FromResult(MockDataForScheduleEventApi.DeleteScheduleResponse());
    }

    /// <summary>
    /// scheduleId is ignored and a fresh 200 OK is returned; no schedules are removed.
    /// </summary>
    public Task<HttpResponseMessage> DeleteFollowingSchedules(int scheduleId)
    {
      return Task.FromResult(MockDataForScheduleEventApi.DeleteFollowingSchedulesResponse());
    }

    /// <summary>
    /// scheduleRecurrenceId is ignored; this returns 200 OK while both recurring schedules remain
    /// in the data.
    /// </summary>
    public Task<HttpResponseMessage> DeleteScheduleSeries(int scheduleRecurrenceId)
    {
      return Task.FromResult(MockDataForScheduleEventApi.DeleteScheduleSeriesResponse());
    }

#endregion
  }
}
