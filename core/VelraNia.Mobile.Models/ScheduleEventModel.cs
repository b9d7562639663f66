/*
 * One scheduled event at a job, carrying job details, an address, notes, an optional task and
 * attachments. Start and End are DateTimeOffset values. ScheduleModel extends it with one
 * employee's details.
 */
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class ScheduleEventModel
	{
		public int ScheduleEventId { get; set; }

		public int JobId { get; set; }

		public string JobName { get; set; }

		public string JobNumber { get; set; }

		public string JobColor { get; set; }

		public string JobDescription { get; set; }

		public string Street1 { get; set; }

		public string Street2 { get; set; }

		public string Street3 { get; set; }

		public string Street4 { get; set; }

		public string Street5 { get; set; }

		/// <summary>
		/// Computed on every read through SharedModelUtils.JoinFields. Street1 is kept as it is,
		/// while later blank lines are dropped and the others are trimmed: "1 Main", null, " Unit 2
		/// " gives "1 Main Unit 2".
		/// </summary>
		public string StreetCombined
		{
			get { return SharedModelUtils.JoinFields(" ", Street1, Street2, Street3, Street4, Street5); }
		}

		public string City { get; set; }

		public string StateProv { get; set; }

		public string Country { get; set; }

		public string PostalCode { get; set; }

		public string Notes { get; set; }

		public bool IsAllDay { get; set; }

		public TaskModel Task { get; set; }

		public DateTimeOffset Start { get; set; }

		public DateTimeOffset End { get; set; }

		public IEnumerable<AttachmentModel> Attachments { get; set; }
	}
}
