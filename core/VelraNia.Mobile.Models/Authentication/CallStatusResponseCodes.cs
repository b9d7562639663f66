/*
 * Defines login result codes 0 to 5 and their user-facing messages. It joins them in an immutable
 * lookup, which CallStatus uses to fill in a message from a code alone.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace VelraNia.Mobile.Models.Authentication
{
    public static class CallStatusResponseCodes
    {
        public const string INV_EMAIL_OR_PASS_MESSAGE = "The email or password provided is incorrect. Please try again.";
        public const string USER_RETRY_LOCKED_MESSAGE = "Your account has been temporarily locked after too many failed login attempts. Please contact support for assistance.";
        public const string USER_DEACTIVATED_MESSAGE = "Sorry, your account has been deactivated. Please contact your administrator if you've received this message in error.";
        public const string COMPANY_DEACTIVATED_MESSAGE = "Sorry, your company account is not active. Please contact your account administrator for details.";
        public const string SUCCESS_MESSAGE = "Success";
        public const string INTERNAL_SERVER_ERROR_MESSAGE = "Unable to login. Please try again";

        /// <summary>
        /// The codes are plain ints, not an enum, so any int can reach CallStatus, but only these
        /// six have a message.
        /// </summary>
        public const int SUCCESS = 0;
        public const int INTERNAL_SERVER_ERROR = 1;
        public const int INVALID_EMAIL_OR_PASSWORD = 2;
        public const int USER_LOCKED = 3;
        public const int USER_DEACTIVATED = 4;
        public const int COMPANY_DEACTIVATED = 5;

        /// <summary>
        /// Built as a Dictionary first, then copied into an ImmutableDictionary, so a duplicate key
        /// in the initializer would throw while the class initializes. Internal, so only this
        /// assembly reads it.
        /// </summary>
        internal static readonly ImmutableDictionary<int, string> CallStatusResponses = new Dictionary<int, string>
        {
            { SUCCESS, SUCCESS_MESSAGE },
            { INTERNAL_SERVER_ERROR, INTERNAL_SERVER_ERROR_MESSAGE },
            { INVALID_EMAIL_OR_PASSWORD, INV_EMAIL_OR_PASS_MESSAGE },
            { USER_LOCKED, USER_RETRY_LOCKED_MESSAGE },
            { USER_DEACTIVATED, USER_DEACTIVATED_MESSAGE },
            { COMPANY_DEACTIVATED, COMPANY_DEACTIVATED_MESSAGE },

        }.ToImmutableDictionary();
    }
}
