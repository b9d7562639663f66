/*
 * Serves clock events from a MockDataForClockEventApi instance that this class owns, wrapping each
 * result in a completed task. The employee id arguments are never read. Writes store nothing:
 * Create echoes its argument, and the update and delete calls return responses from static
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockClockEventApi : IClockEventApi
    {
        private readonly MockDataForClockEventApi _mockDataClockEventApi = new MockDataForClockEventApi();

        public Task<IEnumerable<ClockEventModel>> GetEvents(DateTime from, DateTime to)
        {
            var clockEventModelsFromRange =
                _mockDataClockEventApi.GetClockEventModelListFromRange(from, to);
            return Task.FromResult(clockEventModelsFromRange);
        }

        public Task<ResponsePackage<IEnumerable<ClockEventModel>>> GetInProgress() =>
            Task.FromResult(_mockDataClockEventApi.GetInProgress());

        public Task<ResponsePackage<ClockEventModel>> GetInProgressForEmployee(int employeeId) =>
            Task.FromResult(_mockDataClockEventApi.GetInProgressForEmployee());

        public Task<ResponsePackage<ClockEventModel>> GetInProgressForEmployeeFailure(int employeeId) =>
            Task.FromResult(_mockDataClockEventApi.GetInProgressForEmployeeFailure());

        /// <summary>
        /// Returns the same package as GetInProgress, not one filtered to the given employee.
        /// </summary>
        public Task<ResponsePackage<IEnumerable<ClockEventModel>>> GetInProgressForEmployeeList(int employeeId) =>
            Task.FromResult(_mockDataClockEventApi.GetInProgress());

        /// <summary>
        /// Paired with the non-failure variant above so a caller can take the error path on
        /// purpose.
        /// </summary>
        public Task<ResponsePackage<IEnumerable<ClockEventModel>>> GetInProgressForEmployeeListFailure(int employeeId) =>
            Task.FromResult(_mockDataClockEventApi.GetInProgressFailure());

        /// <summary>
        /// The same object comes back, so no server id is assigned and the caller's instance is the
        /// result.
        /// </summary>
        public Task<ClockEventModel> Create(ClockEventModel clockEvent) => Task.FromResult(clockEvent);

        public Task<HttpResponseMessage> Update(ClockEventModel clockEvent) =>
            Task.FromResult(MockDataForClockEventApi.UpdateResponse());

        public Task<HttpResponseMessage> UpdateOwnTimeSheetNotesAndAttachments(ClockEventModel clockEvent) =>
            Task.FromResult(MockDataForClockEventApi.UpdateOwnTimeSheetNotesAndAttachmentsResponse());

        public Task<HttpResponseMessage> Delete(int id) => Task.FromResult(MockDataForClockEventApi.DeleteResponse());
    }
}
