using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.WebApi.Configurations;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// The HTTP <see cref="IWebApi"/>. Routes are relative to <see cref="IWebApiConfig.BaseRoute"/>, bodies are JSON and
    /// every request carries the <see cref="RequestHeaders"/>. A response that is not successful throws a
    /// <see cref="CSResponseException"/> (its text is the response body); a 401 first raises <see cref="OnUnauthorized"/>.
    /// The server sends a message for the user in the "Notification" response header (on any response); it is raised
    /// through <see cref="OnNotification"/>.
    /// </summary>
    public class CSWebApi : IWebApi
    {
        public const string NotificationHeader = "Notification";

        private readonly HttpClient _client;

        #region Constructors

        public CSWebApi(IWebApiConfig config)
        {
            RequestHeaders = config.RequestHeaders;
            _client = new HttpClient(config.MessageHandler) { BaseAddress = new Uri(config.BaseRoute) };
            // When keep-alive is off, every request sends "Connection: close".
            _client.DefaultRequestHeaders.ConnectionClose = !config.KeepAlive;
        }

        #endregion

        public event CSWebApiErrorHandler OnUnauthorized;
        public event CSWebNotification OnNotification;

        public IRequestHeaders RequestHeaders { get; }

        #region IWebApi Methods

        /// <summary>
        /// The Async methods throw on failure. The matching methods without the suffix return a
        /// ResponsePackage instead.
        /// </summary>
        public async Task<T> GetAsync<T>(string route, CancellationToken? cancellationToken = default) =>
            await ReadAsync<T>(await SendAsync(HttpMethod.Get, route, null, cancellationToken));

        public Task<ResponsePackage<T>> Get<T>(string route, CancellationToken? cancellationToken = default) =>
            PackageAsync(() => GetAsync<T>(route, cancellationToken));

        public async Task<T> PostAsync<T>(string route, object body, CancellationToken? cancellationToken = default) =>
            await ReadAsync<T>(await SendAsync(HttpMethod.Post, route, body, cancellationToken));

        public Task<ResponsePackage<T>> Post<T>(string route, object body, CancellationToken? cancellationToken = default) =>
            PackageAsync(() => PostAsync<T>(route, body, cancellationToken));

        /// <summary>
        /// This returns the raw response without reading it; the caller owns it and should dispose
        /// it.
        /// </summary>
        public Task<HttpResponseMessage> PostAsync(string route, object body, CancellationToken? cancellationToken = default) =>
            SendAsync(HttpMethod.Post, route, body, cancellationToken);

        public async Task<T> PutAsync<T>(string route, object body, CancellationToken? cancellationToken = default) =>
            await ReadAsync<T>(await SendAsync(HttpMethod.Put, route, body, cancellationToken));

        public Task<ResponsePackage<T>> Put<T>(string route, object body, CancellationToken? cancellationToken = default) =>
            PackageAsync(() => PutAsync<T>(route, body, cancellationToken));

        public Task<HttpResponseMessage> PutAsync(string route, object body, CancellationToken? cancellationToken = default) =>
            SendAsync(HttpMethod.Put, route, body, cancellationToken);

        public async Task<T> DeleteAsync<T>(string route, CancellationToken? cancellationToken = default) =>
            await ReadAsync<T>(await SendAsync(HttpMethod.Delete, route, null, cancellationToken));

        public Task<HttpResponseMessage> DeleteAsync(string route, CancellationToken? cancellationToken = default) =>
            SendAsync(HttpMethod.Delete, route, null, cancellationToken);

        /// <summary>
        /// These overloads take no cancellation token.
        /// </summary>
        public async Task<byte[]> GetByteArrayAsync(string route) =>
            await (await SendAsync(HttpMethod.Get, route, null, null)).Content.ReadAsByteArrayAsync();

        /// <summary>
        /// The response is not disposed here; the returned stream belongs to the caller.
        /// </summary>
        public async Task<Stream> GetStreamAsync(string route) =>
            await (await SendAsync(HttpMethod.Get, route, null, null)).Content.ReadAsStreamAsync();

        public void Dispose()
        {
            // HttpClient was built with the configured handler and default disposal, so this also
            // disposes config.MessageHandler.
            _client.Dispose();
        }

        #endregion

        #region Helpers

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string route, object body, CancellationToken? cancellationToken)
        {
            var request = new HttpRequestMessage(method, route);
            // Headers are added without validation, so values go out as stored.
            foreach (var header in RequestHeaders)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            // A null token means the request cannot be cancelled.
            var response = await _client.SendAsync(request, cancellationToken ?? CancellationToken.None);

            // Notification is checked before the status, so the user sees the message even on
            // error responses. Only the first value is raised.
            if (response.Headers.TryGetValues(NotificationHeader, out var messages))
                OnNotification?.Invoke(messages.First());
            // A 401 raises OnUnauthorized and then still throws below.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                OnUnauthorized?.Invoke(this, new CSResponseErrorArgs());
            if (!response.IsSuccessStatusCode)
                throw new CSResponseException(await response.Content.ReadAsStringAsync(), response.StatusCode);

            return response;
        }

        /// <summary>
        /// The body is read as text and deserialized as JSON.
        /// </summary>
        private static async Task<T> ReadAsync<T>(HttpResponseMessage response) =>
            JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());

        /// <summary>
        /// Every exception, including cancellation and status errors, becomes a Failure, so callers
        /// never see why it failed.
        /// </summary>
        private static async Task<ResponsePackage<T>> PackageAsync<T>(Func<Task<T>> send)
        {
            try
            {
                return ResponsePackage<T>.Success(await send());
            }
            catch (Exception)
            {
                return ResponsePackage<T>.Failure();
            }
        }

        #endregion
    }
}
