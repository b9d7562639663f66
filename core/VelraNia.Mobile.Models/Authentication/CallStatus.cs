/*
 * Pairs a numeric result code with a message. The one-argument constructor looks the message up in
 * CallStatusResponseCodes, and the two-argument one takes it as given.
 */
namespace VelraNia.Mobile.Models.Authentication
{
	public class CallStatus
	{
		public int Code { get; set; }

		public string Message { get; set; }

		public CallStatus(int code)
		{
			Code = code;
			if (CallStatusResponseCodes.CallStatusResponses.TryGetValue(code, out var message))
			{
				Message = message;
			}
			else
			{
				// Codes outside 0 to 5 get an empty message, never null.
				Message = string.Empty;
			}
		}

		public CallStatus(int code, string message)
		{
			Code = code;
			Message = message;
		}
	}
}
