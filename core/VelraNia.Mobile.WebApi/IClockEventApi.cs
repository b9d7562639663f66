/*
 * Contract for clock event data: reading all events, a date range, in-progress events overall or
 * for one employee, or a single event; writing by create, update and delete; and updating only an
 * employee's own time sheet notes, with or without attachments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
  public interface IClockEventApi
  {
    Task<IEnumerable<ClockEventModel>> GetEvents();
    Task<IEnumerable<ClockEventModel>> GetEvents(DateTime from, DateTime to);
    Task<ResponsePackage<IEnumerable<ClockEventModel>>> GetInProgress();
    Task<ResponsePackage<ClockEventModel>> GetInProgressForEmployee(int employeeId);
    Task<ClockEventModel> GetEvent(int id);
    Task<ClockEventModel> Create(ClockEventModel clockEvent);
    Task Update(ClockEventModel clockEvent);
    Task UpdateOwnTimeSheetNotes(ClockEventModel clockEvent);
    Task UpdateOwnTimeSheetNotesAndAttachments(ClockEventModel clockEvent);
    Task Delete(int id);
  }
}
