/*
 * Reads and writes clock events over the v2 clock-events route. It can list all events or a date
 * range, fetch in-progress events, get, create, update and delete single events, and update an
 * employee's own timesheet notes and attachments. Most methods await IWebApi's *Async calls and
 * return the payload directly. The in-progress methods use Get instead, which returns a
 * ResponsePackage carrying a success flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class ClockEventApi : IClockEventApi
    {
        private const string V2_ROUTE = "api/mobile/v2/clockevents";
        private readonly IWebApi _api;

        #region Constructors

        public ClockEventApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public async Task<IEnumerable<ClockEventModel>> GetEvents()
        {
            return await _api.GetAsync<IEnumerable<ClockEventModel>>($"{V2_ROUTE}/get");
        }

        public async Task<IEnumerable<ClockEventModel>> GetEvents(DateTime from, DateTime to)
        {
            // Both bounds are formatted in invariant culture and percent-encoded, so the slashes,
            // space and colons of the formatted dates fit in the query string.
            var sFrom = Uri.EscapeDataString(from.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var sTo = Uri.EscapeDataString(to.ToString(System.Globalization.CultureInfo.InvariantCulture));

            return
                await _api.GetAsync<IEnumerable<ClockEventModel>>($"{V2_ROUTE}/get?From={sFrom}&To={sTo}");
        }
        public Task<ResponsePackage<IEnumerable<ClockEventModel>>> GetInProgress()
        {
            return _api.Get<IEnumerable<ClockEventModel>>($"{V2_ROUTE}/get/inprogress");
        }

        public async Task<ResponsePackage<ClockEventModel>> GetInProgressForEmployee(int employeeId)
        {
            // The endpoint returns a list even when filtered to one employee. On success the first
            // event is taken, or null when the list is empty; on failure a failed package is
            // returned with no data.
            var results = await _api.Get<IEnumerable<ClockEventModel>>($"{V2_ROUTE}/get/inprogress?employeeId={employeeId}");

            if (results.IsSuccess)
                return ResponsePackage<ClockEventModel>.Success(results.Data.FirstOrDefault());

            return ResponsePackage<ClockEventModel>.Failure();
        }

        public async Task<ClockEventModel> GetEvent(int id)
        {
            // Path suffixes such as mn2 and mn3 are part of the server routes and have to match
            // them exactly.
            return await _api.GetAsync<ClockEventModel>($"{V2_ROUTE}/get/{id}/mn2");
        }

        public async Task<ClockEventModel> Create(ClockEventModel clockEvent)
        {
            return await _api.PostAsync<ClockEventModel>($"{V2_ROUTE}/create/mn2", clockEvent);
        }

        public async Task Update(ClockEventModel clockEvent)
        {
            await _api.PutAsync($"{V2_ROUTE}/update/mn3", clockEvent);
        }

        public async Task UpdateOwnTimeSheetNotes(ClockEventModel clockEvent)
        {
            await _api.PutAsync($"{V2_ROUTE}/update/own/timesheet/notes", clockEvent);
        }

        public async Task UpdateOwnTimeSheetNotesAndAttachments(ClockEventModel clockEvent)
        {
            await _api.PutAsync($"{V2_ROUTE}/update/own/timesheet/notesandattachments", clockEvent);
        }

        public async Task Delete(int id)
        {
            await _api.DeleteAsync($"{V2_ROUTE}/delete/{id}");
        }
    }
}
