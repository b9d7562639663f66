/*
 * Carries a password change request and its result. ChangePasswordResponseModel takes a numeric
 * error code and an optional token and turns the code into a message through
 * ChangePasswordResponses, so callers pass only the code.
 */
using System.Collections.Generic;
using VelraNia.Mobile;

namespace VelraNia.Mobile.Models.Authentication
{
	public class ChangePasswordModel
	{
		public string NewPassword { get; set; }
	}

	public class ChangePasswordResponseModel
	{
		public int ErrorCode { get; set; }

		public string ErrorMessage { get; set; }

		public string Token { get; set; }

		public ChangePasswordResponseModel(int errorCode, string token = null)
		{
			ErrorCode = errorCode;
			Token = token;
			
			// Codes 0 to 8 have messages; any other code, such as 9, leaves ErrorMessage empty
			// rather than null.
			if (ChangePasswordResponses.Responses.TryGetValue(errorCode, out var message))
			{
				ErrorMessage = message;
			}
			else
			{
				ErrorMessage = string.Empty;
			}
		}

	}

	public static class ChangePasswordResponses
	{
		/// <summary>
		/// Keyed by the same ints that ErrorCode takes: 0 is "Success", and 1 to 8 each name a
		/// failure.
		/// </summary>
		public static readonly IReadOnlyDictionary<int, string> Responses = new Dictionary<int, string>()
		{
			{ 0, "Success" },
			{ 1, "Bad Request."},
			{ 2, "Token expired." },
			{ 3, "New password must be at least 8 characters long."  },
			{ 4, "New password must be 8 to 128 characters with at least one number, one lower-case, one upper-case letter and no blank spaces."  },
			{ 5, "New password cannot have 3 or more sequential (e.g. 123, abc) OR consecutive characters (e.g. 111, aaa)."  },
			{ 6, "Password not Valid." },
			{ 7, "Unable to set new password." },
			{ 8, "Invalid Employee." }
		};
	}

	/// <summary>
	/// Holds only a token, with no code or message.
	/// </summary>
	public class ChangePasswordTokenResponseModel
	{
		public string Token { get; set; }
	}
}
