/*
 * Groups inserted, updated and deleted items of one type for a sync, stamped with a sync date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Models
{
	public class SyncPackage<T>
	{
		/// <summary>
		/// Defaults to five minutes before the package is created, in UTC.
		/// </summary>
		public DateTime SyncDate { get; set; } = DateTime.UtcNow.AddMinutes(-5);

		public IEnumerable<T> Inserts { get; set; }

		public IEnumerable<T> Updates { get; set; }

		public IEnumerable<T> Deletes { get; set; }

		public bool HasChanges
		{
			// Null collections count as empty, so a new package reports no changes.
			get { return Inserts?.Any() == true || Updates?.Any() == true || Deletes?.Any() == true; }
		}
	}
}
