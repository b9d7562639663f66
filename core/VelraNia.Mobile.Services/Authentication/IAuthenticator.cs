using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain.Authentication;

namespace VelraNia.Mobile.Services.Authentication
{
    public interface IAuthenticator
    {
        /// <summary>
        /// The current user as a stream, so subscribers see each change.
        /// </summary>
        IObservable<User> CurrentUser { get; }

        /// <summary>
        /// Each sign-in returns success, an error message, and whether a restore should be
        /// attempted.
        /// </summary>
        Task<(bool Success, string ErrorMessage, bool AttemptRestore)> SignInViaEmail(string email, string password);

        Task<(bool Success, string ErrorMessage, bool AttemptRestore)> SignInViaToken(string token);

        Task<(bool Success, string ErrorMessage)> GetLoginLinkViaEmail(string email);

        Task LogoutUser();

        Task ForceLogout();
    }
}
