/*
 * Implements IClockEventApi without any network access: every method returns an already completed
 * task holding the argument it was given, nothing, or canned clock events read from one
 * MockDataClockEventApi instance kept for the object's lifetime. Create, update, delete and note
 * updates change nothing, so later reads return the same data.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.ClockEvents
{
    /// <summary>
    /// use this class for testing, it's like a fake api, it takes no parameters 
    /// </summary>
    public class MockClockEventApi : IClockEventApi
    {
        private MockDataClockEventApi _mockDataClockEventApi = new MockDataClockEventApi();

		public Task<ClockEventModel> Create(ClockEventModel clockEvent)
        {
            // Hands back the input unchanged, so no server-assigned id is set on it.
            return Task.FromResult(clockEvent);
		}

		public Task Delete(int id)
        {
            return Task.CompletedTask;
		}

		public Task<ClockEventModel> GetEvent(int id)
        {
            // The id is not used, so every id yields the same single model.
            return Task.FromResult(_mockDataClockEventApi.ClockEventModel);
		}

		public Task<IEnumerable<ClockEventModel>> GetEvents()
        {
            return Task.FromResult(_mockDataClockEventApi.ClockEventModelList);
		}


		public Task<IEnumerable<ClockEventModel>> GetEvents(DateTime from, DateTime to)
        {
            // From and to are passed through as given, and the range filtering happens in the
            // helper.
            return Task.FromResult(_mockDataClockEventApi.GetClockEventModelListFromRange(from, to));
		}

		public Task<ResponsePackage<IEnumerable<ClockEventModel>>> GetInProgress()
        {
            return Task.FromResult(_mockDataClockEventApi.GetInProgress());
		}

		public Task<ResponsePackage<ClockEventModel>> GetInProgressForEmployee(int employeeId)
        {
            // The employeeId is not passed on, so each employee gets the same in-progress package.
            return Task.FromResult(_mockDataClockEventApi.GetInProgressForEmployee());
		}

		public Task Update(ClockEventModel clockEvent)
        {
            return Task.CompletedTask;
		}

		public Task UpdateOwnTimeSheetNotes(ClockEventModel clockEvent)
        {
            return Task.CompletedTask;
		}

		public Task UpdateOwnTimeSheetNotesAndAttachments(ClockEventModel clockEvent)
        {
            return Task.CompletedTask;
		}
    }
}
