/*
 * MockDataForClockEventApi holds two fixed clock events, for employees and jobs 1 and 2, in a
 * static array. It hands them out as a single model, as lists, and inside success or failure
 * ResponsePackages, alongside plain 200 HTTP responses. The array is built once, when the type
 * initializes, so its UtcNow-relative times and NewGuid attachment ids stay fixed for the life of
 * the process rather than changing per call. The instance members read from that static array, so
 * it must already exist, which static initialization guarantees before any instance is created.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Attestation;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockDataForClockEventApi
    {
        /// <summary>
        /// Takes element 0 of the static array when the instance is constructed.
        /// </summary>
        internal readonly ClockEventModel ClockEventModel = GetClockEventModels[0];
        internal readonly IEnumerable<ClockEventModel> ClockEventModelList = GetClockEventModels;
        internal readonly IDictionary<int, int> GetPostBreak = new Dictionary<int, int>()
        {
                 {1,1}
        };

        /// <summary>
        /// A fixed location id the mock reports for GPS tracking posts.
        /// </summary>
        public static readonly int? PostGpsTrackLocationId = 1;

        /// <summary>
        /// Event 1 runs from two hours to one hour before initialization and event 2 from three
        /// hours to one hour before it. Both jobs share the same coordinates and a 100-unit radius,
        /// and each geofence identifier is derived from its own job id.
        /// </summary>
        private static readonly ClockEventModel[] GetClockEventModels =
        {
            new ClockEventModel {
                EmployeeColor = "#000000",
                ActingEmployeeId = 1,
                EmployeeId = 1,
                ClockEventId = 1,
                JobId = 1,
                JobName = "Test Job 1",
                JobNumber = "1",
                EmployeeName = "Test1 Dude1",
                CurrentStatus = CSApprovalStatus.Approved,
                TaskName = "Task1",
                Attachments = new List<AttachmentModel>()
                {
                    new AttachmentModel {AttachmentId = Guid.NewGuid()},
                    new AttachmentModel {AttachmentId = Guid.NewGuid()}
                },
                AttestationResponses = new List<ResponseModel>(){
                    new ResponseModel {
                        // Choice and question ids both match the event number, so event 1 uses 1
                        // and event 2 uses 2.
                        ChoiceId = 1,
                        QuestionId = 1,
                        Text = "Response Model"
                    }
                },
                Breaks = new List<BreakModel>(){
                    new BreakModel {
                         // The break spans the last hour before the type initializes.
                         Start = DateTime.UtcNow.AddHours(-1),
                         End = DateTime.UtcNow,
                    }
                },
                Job = new JobModel {
                    Description = "Test Job 1 Description",
                    JobId = 1,
                    JobNumber = "1",
                    Name = "Test Job 1",
                    Geofence = new GeofenceModel {
                        EnterActions = CSRegionActionFlags.ClockIn,
                        ExitActions = CSRegionActionFlags.ClockIn,
                        Identifier = Domain.Geofence.GeoFenceJobIdentifier(1),
                        Latitude = 39.7980220,
                        Longitude = -121.8514370,
                        Radius = 100
                    },
                    JobAddress = new JobAddressModel {
                        City = "Test City 1",
                        Country = "Text Country 1",
                        JobAddressId = 1,
                        JobId = 1,
                        PostalCode = "12345",
                        StateProv = "TS",
                        Street = "1 Test Street",
                    },
                },
                Notes = "UI Test Notes.",
                Start = DateTime.UtcNow.AddHours(-2),
                End = DateTime.UtcNow.AddHours(-1),
                Task = new TaskModel {
                    Code = "ts1",
                    TaskId = 1,
                    Name = "Task 1",
                    RestrictionTypeEmployee = (byte) RestrictionTypeEmployee.IfPermitted
                },
                TaskId = 1
            },
            new ClockEventModel {
                EmployeeColor = "#000000",
                ActingEmployeeId = 2,
                EmployeeId = 2,
                ClockEventId = 2,
                JobId = 2,
                JobName = "Test Job 2",
                JobNumber = "1",
                EmployeeName = "Test4 Dude4",
                CurrentStatus = CSApprovalStatus.Approved,
                TaskName = "Task2",
                Attachments = new List<AttachmentModel>()
                {
                    new AttachmentModel {AttachmentId = Guid.NewGuid()},
                    new AttachmentModel {AttachmentId = Guid.NewGuid()}
                },
                AttestationResponses = new List<ResponseModel> () {
                    new ResponseModel {
                        ChoiceId = 2,
                        QuestionId = 2,
                        Text = "Response Model"
                    }
                },
                Breaks = new List<BreakModel>(){
                    new BreakModel {
                         // The break spans the last two hours before the type initializes.
                         Start = DateTime.UtcNow.AddHours(-2),
                         End = DateTime.UtcNow,
                    }
                },
                Job = new JobModel
                {
                    Description = "Test Job 2 Description",
                    JobId = 2,
                    JobNumber = "22",
                    Name = "Test Job 2",
                    Geofence = new GeofenceModel
                    {
                        EnterActions = CSRegionActionFlags.ClockIn,
                        ExitActions = CSRegionActionFlags.ClockIn,
                        Identifier = Domain.Geofence.GeoFenceJobIdentifier(2),
                        Latitude = 39.7980220,
                        Longitude = -121.8514370,
                        Radius = 100
                    },
                    JobAddress = new JobAddressModel {
                        City = "Test City 2",
                        Country = "Text Country 2",
                        JobAddressId = 2,
                        JobId = 2,
                        PostalCode = "456789",
                        StateProv = "TS",
                        Street="2 Test Street",
                    },
                },
                Notes = "UI Test Notes 2 .",
                Start = DateTime.UtcNow.AddHours(-3),
                End = DateTime.UtcNow.AddHours(-1),
                Task = new TaskModel {
                    Code = "ts2",
                    TaskId = 2,
                    Name = "Task 2",
                    RestrictionTypeEmployee = (byte) RestrictionTypeEmployee.IfPermitted
                },
                TaskId = 2
            }
        };

        internal IEnumerable<ClockEventModel> GetClockEventModelListFromRange(DateTime from, DateTime to)
        {
            // Delegates to GetRangeClockEventModel, so the result holds one event placed relative
            // to from.
            return GetRangeClockEventModel(from, to);
        }

        internal ResponsePackage<IEnumerable<ClockEventModel>> GetInProgress()
        {
            var clockEventPosted = GetClockEventModels[0];
            // Wraps only the first sample event in a one-element list marked as success.
            return ResponsePackage<IEnumerable<ClockEventModel>>.Success(
                                            new List<ClockEventModel> { clockEventPosted });
        }
        internal ResponsePackage<IEnumerable<ClockEventModel>> GetInProgressFailure()
        {
            // Failure variant with no payload, which lets callers exercise their error path.
            return ResponsePackage<IEnumerable<ClockEventModel>>.Failure();
        }

        internal ResponsePackage<ClockEventModel> GetInProgressForEmployee()
        {
            return ResponsePackage<ClockEventModel>.Success(GetClockEventModels[0]);
        }

        internal ResponsePackage<ClockEventModel> GetInProgressForEmployeeFailure()
        {
            return ResponsePackage<ClockEventModel>.Failure();
        }

        /// <summary>
        /// Start and End come only from from: from = 00:00 gives 05:00 to 06:00, whatever to is.
        /// The values are set on the element taken from the static array.
        /// </summary>
        private IEnumerable<ClockEventModel> GetRangeClockEventModel(DateTime from, DateTime to)
        {
            var clockEventPosted = GetClockEventModels[0];
            clockEventPosted.Start = from.AddHours(5);
            clockEventPosted.End = from.AddHours(6);
            return new List<ClockEventModel> { clockEventPosted };
        }

        /// <summary>
        /// Each call creates a new 200 OK HttpResponseMessage, which is disposable and owned by the
        /// caller.
        /// </summary>
        public static HttpResponseMessage UpdateResponse()
        {
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        public static HttpResponseMessage UpdateOwnTimeSheetNotesAndAttachmentsResponse()
        {
            // Same bare 200 OK as UpdateResponse, with no content.
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        public static HttpResponseMessage DeleteResponse()
        {
            // Same bare 200 OK with no content, so delete callers always see success.
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
    }
}
