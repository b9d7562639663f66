/*
 * Holds two fixed, rejected, finished clock events for employees 1 and 2. Each has a job,
 * geofence, address, task, one break, one attestation response and two attachments, all timed from
 * DateTime.Now when the class is first used. Every instance reads the one static array, and the
 * members return that array or its elements directly. So once GetRangeClockEventModel has moved
 * event 1's times, ClockEventModel, ClockEventModelList and the in-progress lookups all show the
 * new times.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.WebApi.MockApi.ClockEvents
{
    using AttachmentModel = VelraNia.Mobile.Models.AttachmentModel;
  internal class MockDataClockEventApi
  {
    /// <summary>
    /// Can read the static array declared below, because static initializers finish before any
    /// instance is built. It is the same object as event 1.
    /// </summary>
    internal readonly ClockEventModel ClockEventModel = _getClockEventModels[0];
    /// <summary>
    /// The array itself, seen as a sequence, so later edits to its elements show here too.
    /// </summary>
    internal readonly IEnumerable<ClockEventModel> ClockEventModelList = _getClockEventModels;
    /// <summary>
    /// A one-entry map from 1 to 1, which MockClockEventSyncApi returns for every break post.
    /// </summary>
    internal readonly IDictionary<int, int> GetPostBreak = new Dictionary<int, int> { { 1, 1 } };
    /// <summary>
    /// Static, so every MockDataClockEventApi instance shares these two objects and any edits made
    /// to them.
    /// </summary>
    private static readonly ClockEventModel[] _getClockEventModels =
    {
          new ClockEventModel
          {
            // Event 1 is for employee 1, job 1 and task 1, and runs from two hours to one hour
            // before the class was initialized.
            EmployeeColor = "#000000",
            ActingEmployeeId = 1,
            EmployeeId = 1,
            ClockEventId = 1,
            JobId = 1,
            JobName = "Test Job 1",
            JobNumber = "1",
            EmployeeName = "Test1 Dude1",
            TaskName = "Task1",
            Notes = "UI Test Notes.",
            Start = DateTime.Now.AddHours(-2),
            End = DateTime.Now.AddHours(-1),
            CurrentStatus = CSApprovalStatus.Rejected,
            Attachments = new List<AttachmentModel>
            {
              new AttachmentModel
              {
                AttachmentId = Guid.Empty,
              },
              new AttachmentModel
              {
                AttachmentId = Guid.Empty,
              },
            },
            AttestationResponses = new List<ResponseModel>
            {
              new ResponseModel
              {
                // Points at question 1 and choice 1.
                ChoiceId = 1,
                QuestionId = 1,
                Text = "Response Model",
              },
            },
            Breaks = new List<BreakModel>
            {
              new BreakModel
              {
                // The break starts one hour back, where the event ends, and runs until
                // initialization time.
                Start = DateTime.Now.AddHours(-1),
                End = DateTime.Now,
              },
            },
            Job = new JobModel
            {
              Description = "Test Job 1 Description",
              JobId = 1,
              JobNumber = "1",
              Name = "Test Job 1",
              Geofence = new GeofenceModel
              {
                EnterActions = CSRegionActionFlags.StampClockEventIn,
                ExitActions = CSRegionActionFlags.StampClockEventIn,
                Identifier = Geofence.GeoFenceJobIdentifier(1),
                Latitude = 39.798022,
                Longitude = -121.851437,
                Radius = 100,
              },
              JobAddress = new JobAddressModel
              {
                City = "Test City 1",
                Country = "Text Country 1",
                JobAddressId = 1,
                JobId = 1,
                PostalCode = "12345",
                StateProv = "TS",
                Street = "1 Test Street",
              },
            },
            Task = new TaskModel
            {
              Code = "ts1",
              TaskId = 1,
              Name = "Task 1",
              RestrictionTypeEmployee = 1,
            },
            TaskId = 1
          },
          new ClockEventModel
          {
            EmployeeColor = "#000000",
            ActingEmployeeId = 2,
            EmployeeId = 2,
            ClockEventId = 2,
            JobId = 2,
            JobName = "Test Job 2",
            JobNumber = "1",
            EmployeeName = "Test4 Dude4",
            TaskName = "Task2",
            Notes = "UI Test Notes 2 .",
            Start = DateTime.Now.AddHours(-3),
            End = DateTime.Now.AddHours(-1),
            CurrentStatus = CSApprovalStatus.Rejected,
            Attachments = new List<AttachmentModel>
            {
              new AttachmentModel
              {
                AttachmentId = Guid.Empty,
              },
              new AttachmentModel
              {
                AttachmentId = Guid.Empty,
              },
            },
            AttestationResponses = new List<ResponseModel>
            {
              new ResponseModel
              {
                ChoiceId = 2,
                QuestionId = 2,
                Text = "Response Model",
              },
            },
            Breaks = new List<BreakModel>
            {
              new BreakModel
              {
                // Here the break starts two hours back, partway through the event that runs from
                // three hours to one hour back, and lasts until initialization time.
                Start = DateTime.Now.AddHours(-2),
                End = DateTime.Now,
              },
            },
            Job = new JobModel
            {
              Description = "Test Job 2 Description",
              JobId = 2,
              JobNumber = "22",
              Name = "Test Job 2",
              Geofence = new GeofenceModel
              {
                EnterActions = CSRegionActionFlags.StampClockEventIn,
                ExitActions = CSRegionActionFlags.StampClockEventIn,
                Identifier = Geofence.GeoFenceJobIdentifier(2),
                Latitude = 39.798022,
                Longitude = -121.851437,
                Radius = 100,
              },
              JobAddress = new JobAddressModel
              {
                City = "Test City 2",
                Country = "Text Country 2",
                JobAddressId = 2,
                JobId = 2,
                PostalCode = "456789",
                StateProv = "TS",
                Street = "2 Test Street",
              },
            },
            Task = new TaskModel
            {
              Code = "ts2",
              TaskId = 2,
              Name = "Task 2",
              RestrictionTypeEmployee = 1,
            },
            TaskId = 2
          }
        };

    /// <summary>
    /// Passes straight to GetRangeClockEventModel, so it also rewrites the shared event 1's times.
    /// </summary>
    internal IEnumerable<ClockEventModel> GetClockEventModelListFromRange(DateTime from, DateTime to) => GetRangeClockEventModel(from, to);

    /// <summary>
    /// Returns a successful package listing only event 1.
    /// </summary>
    internal ResponsePackage<IEnumerable<ClockEventModel>> GetInProgress()
    {
      var firstEvent = _getClockEventModels[0];

      return ResponsePackage<IEnumerable<ClockEventModel>>.Success(new List<ClockEventModel>
      {
        firstEvent,
      });
    }

    /// <summary>
    /// Takes no employee id and always returns event 1 in a successful package.
    /// </summary>
    internal ResponsePackage<ClockEventModel> GetInProgressForEmployee() => ResponsePackage<ClockEventModel>.Success(_getClockEventModels[0]);

    /// <summary>
    /// Returns only event 1, with its Start set to five hours after from and its End to six hours
    /// after from. For example, a from of 08:00 gives 13:00 to 14:00, whatever the to value is.
    /// </summary>
    private IEnumerable<ClockEventModel> GetRangeClockEventModel(DateTime from, DateTime to)
    {
      var firstEvent = _getClockEventModels[0];

      // These writes change the shared static element, so the new times remain for every instance
      // and every later read until the next range call.
      firstEvent.Start = from.AddHours(5);
      firstEvent.End = from.AddHours(6);

      // A new list each call, but it holds the shared event object.
      return new List<ClockEventModel>
      {
        firstEvent,
      };
    }
  }
}
