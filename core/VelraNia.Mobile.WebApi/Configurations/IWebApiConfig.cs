using System.Net.Http;

namespace VelraNia.Mobile.WebApi.Configurations
{
    /// <summary>
    /// Necessary configuration for WebApi.
    /// </summary>
    public interface IWebApiConfig
    {
        /// <summary>
        /// Gets the base route.
        /// </summary>
        /// <value>
        /// The base route.
        /// </value>
        string BaseRoute { get;}

        /// <summary>
        /// Gets the message handler.
        /// </summary>
        /// <value>
        /// The message handler.
        /// </value>
        HttpMessageHandler MessageHandler { get; }

        /// <summary>
        /// Gets a value indicating whether keep http session alive active
        /// </summary>
        /// <value><c>true</c> if [keep alive]; otherwise, <c>false</c>.</value>
        bool KeepAlive { get; }

        /// <summary>
        /// Gets the request headers.
        /// </summary>
        /// <value>
        /// The request headers.
        /// </value>
        IRequestHeaders RequestHeaders { get; }
    }
}
