/*
 * Wraps the callback that the job picker tab calls with the chosen job.
 */
using System;
using VelraNia.Mobile.UI.TimeTracking.Models;

namespace VelraNia.Mobile.UI.Comments
{
	public class JobEntityParams
	{
		public Action<JobPickerItem> JobSelected { get; }
		public JobEntityParams(Action<JobPickerItem> jobSelected)
		{
			JobSelected = jobSelected;
		}
	}
}
