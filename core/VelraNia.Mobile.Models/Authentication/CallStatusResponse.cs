/*
 * Wraps a TModel payload with a CallStatus and a timestamp. Both constructors stamp ResponseDate
 * with local time, not UTC, and leave Model unset.
 */
using System;
using VelraNia.Mobile;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Models.Authentication
{
	public class CallStatusResponse<TModel>
	{
		public CallStatus Status { get; set; }

		public DateTime ResponseDate { get; set; }

		public TModel Model { get; set; }

		public CallStatusResponse(int code)
		{
			ResponseDate = DateTime.Now;
			Status = new CallStatus(code);
		}

		public CallStatusResponse(int code, string message)
		{
			ResponseDate = DateTime.Now;
			Status = new CallStatus(code, message);
		}
	}
}
