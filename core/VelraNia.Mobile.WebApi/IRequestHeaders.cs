using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// Header store where each name maps to a single string value. It enumerates as name and value
    /// pairs, so an implementation can copy every entry onto an outgoing request. User and device
    /// headers each have their own setter, and only the user headers have a matching remove call.
    /// </summary>
    public interface IRequestHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Gets or sets the value with the specified header name.
        /// </summary>
        /// <value>
        /// The <see cref="System.String"/>.
        /// </value>
        /// <param name="headerName">Name of the header.</param>
        /// <returns></returns>
        string this[string headerName] { get; set; }

        /// <summary>
        /// Determines whether [contains header] [the specified header name].
        /// </summary>
        /// <param name="headerName">Name of the header.</param>
        /// <returns>
        ///   <c>true</c> if [contains header] [the specified header name]; otherwise, <c>false</c>.
        /// </returns>
        bool ContainsHeader(string headerName);

        /// <summary>
        /// Adds or replaces the user header values used with VelraNia.
        /// </summary>
        /// <param name="email">The email of user.</param>
        /// <param name="token">The token created by VelraNia web service.</param>
        void AddOrReplaceUserHeaders(string email, string token);

        /// <summary>
        /// Removes the header.
        /// </summary>
        /// <param name="headerName">Name of the header.</param>
        /// <returns></returns>
        bool RemoveHeader(string headerName);

        /// <summary>
        /// Removes the user header values used with VelraNia.
        /// </summary>
        void RemoveUserHeaders();

        /// <summary>
        /// Adds the device information headers expected by VelraNia.
        /// </summary>
        /// <param name="os">The os.</param>
        /// <param name="osVersion">The os version.</param>
        /// <param name="appVersion">The app version.</param>
        /// <param name="deviceModel">The device model.</param>
        /// <param name="appName">Name of the application.</param>
        void AddDeviceInfoHeaders(string os, string osVersion, string appVersion, string deviceModel, string appName);
    }
}
