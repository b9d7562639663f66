using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// HTTP client contract with three result shapes per verb: Task&lt;T&gt; gives the deserialized
    /// body, ResponsePackage&lt;T&gt; wraps it, and the non-generic overloads give the raw
    /// HttpResponseMessage. T cannot be inferred from a return type, so PostAsync(route, body),
    /// PutAsync(route, body) and DeleteAsync(route) called without a type argument bind to the
    /// HttpResponseMessage overloads. HttpResponseMessage and the Stream from GetStreamAsync are
    /// IDisposable, so the receiver disposes them. Cancellation tokens are nullable and default to
    /// null rather than CancellationToken.None, so implementations must handle a missing token.
    /// GetByteArrayAsync and GetStreamAsync take no token at all.
    /// </summary>
    public interface IWebApi : IDisposable
    {
        //The names finished with the word 'Async' are the recommended methods to use for async requests for GET, POST, PUT and DELETE Http Methods using the Task Async pattern.
        event CSWebApiErrorHandler OnUnauthorized;
        /// <summary>
        /// This instance holds a reference to every subscriber of OnUnauthorized and
        /// OnNotification, so a subscriber stays reachable as long as the instance does.
        /// Unsubscribe once the subscriber is finished. Because both are events, only the
        /// implementing class can raise them.
        /// </summary>
        event CSWebNotification OnNotification;

        //
        // Summary:
        //     The headers sent with each request
        //
        IRequestHeaders RequestHeaders { get; } 

        // Summary:
        //     An awaitable task async for sending the GET request.  You can only call once
        //     time only, then the instance will be disposed.
        //
        // Parameters:
        //   route:
        //     The route of the request
        //
        //
        // Returns:
        //     A typeof(T) of a model of the data returned from the server
        Task<T> GetAsync<T>(string route, System.Threading.CancellationToken? cancellationToken = default);

        //
        // Summary:
        //     Gets an async method
        //
        // Parameters:
        //   route:
        //     The route.
        //
        //   cancellationToken:
        //     The cancellation token.
        //
        // Returns:
        //     System.Threading.Tasks.Task`1[ResponsePackage`1[``0]].
        Task<ResponsePackage<T>> Get<T>(string route, System.Threading.CancellationToken? cancellationToken = default);

        // Summary:
        //     An awaitable task async for sending the POST request.  You can only call one
        //     time only, then the instance will be disposed.
        //
        // Parameters:
        //   route:
        //     The api route of the request
        //
        //   body:
        //     The body of the request.  Typically this will always be an anonymous object that
        //     will then be converted to JSON
        //
        // Returns:
        //     A typeof(T) of a model of the data returned from the server
        Task<T> PostAsync<T>(string route, object body, System.Threading.CancellationToken? cancellationToken = default);

        // Summary:
        //     An async method for sending the POST request
        //
        // Parameters:
        //   route:
        //     The route.
        //
        //   body:
        //     The body.
        //
        //   cancellationToken:
        //     The cancellation token.
        //
        //
        // Returns:
        //     System.Threading.Tasks.Task<VelraNia.Mobile.WebApi.ResponsePackage<T>>.
        Task<ResponsePackage<T>> Post<T>(string route, object body, System.Threading.CancellationToken? cancellationToken = default);

        // Summary:
        //     An async method for sending the POST request
        //
        // Parameters:
        //   route:
        //     The route.
        //
        //   body:
        //     The body.
        //
        //   cancellationToken:
        //     The cancellation token.
        //
        // Returns:
        //     System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage>.
        Task<HttpResponseMessage> PostAsync(string route, object body, System.Threading.CancellationToken? cancellationToken = default);

        // Summary:
        //     An awaitable task async for sending the PUT request.  You can only call one
        //     time only, then the instance will be disposed.
        //
        // Parameters:
        //   route:
        //     The api route of the request
        //
        //   body:
        //     The body of the request.  Typically this will always be an anonymous object that
        //     will then be converted to JSON
        //
        //   cancellationToken:
        //     Cancellation token.
        //
        // Returns:
        //     A typeof(T) of a model of the data returned from the server
        Task<T> PutAsync<T>(string route, object body, System.Threading.CancellationToken? cancellationToken = default);

        //
        // Summary:
        //     An async method for sending the PUT request
        //
        // Parameters:
        //   route:
        //     The route.
        //
        //   body:
        //     The body.
        //
        //   cancellationToken:
        //     The cancellation token.
        //
        // Returns:
        //     System.Threading.Tasks.Task<VelraNia.Mobile.WebApi.ResponsePackage<T>>.
        Task<ResponsePackage<T>> Put<T>(string route, object body, System.Threading.CancellationToken? cancellationToken = default);

        // Summary:
        //     An async method for sending the PUT request
        //
        // Parameters:
        //   route:
        //     The route of the request
        //
        //   body:
        //     The body.
        //
        //   cancellationToken:
        //     The cancellation token.
        //
        // Returns:
        //     System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage>.
        Task<HttpResponseMessage> PutAsync(string route, object body, System.Threading.CancellationToken? cancellationToken = default);

        //
        // Summary:
        //     An awaitable task async for sending the DELETE request.  You can only call one
        //     time only, then the instance will be disposed.
        //
        // Parameters:
        //   route:
        //     The route of the request
        //
        //   cancellationToken:
        //     The cancellation token.
        //
        // Returns:
        //     A typeof(T) of a model of the data returned from the server
        Task<T> DeleteAsync<T>(string route, System.Threading.CancellationToken? cancellationToken = default);

        // Summary:
        //     An async method for sending the DELETE request
        //
        // Parameters:
        //   route:
        //     The route of the request
        //
        //   cancellationToken:
        //     The cancellation token.
        //
        // Returns:
        //     System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage>.
        Task<HttpResponseMessage> DeleteAsync(string route, System.Threading.CancellationToken? cancellationToken = default);

        // Summary:
        //     An awaitable task async for sending the GET request.
        //     This method is for downloading images or other media or where the response is not a JSON. You can only call one
        //     time only, then the instance will be disposed.
        //
        // Parameters:
        //   route:
        //     The api route of the request
        //
        //
        // Returns:
        //     A byte array of the attachment
        Task<byte[]> GetByteArrayAsync(string route);

        // Summary:
        //     An awaitable task async for sending the GET request.
        //     This method is for downloading images or other media or where the response is not a JSON. You can only call one
        //     time only, then the instance will be disposed.
        //
        // Parameters:
        //   route:
        //     The api route of the request
        //
        //
        // Returns:
        //     A stream of the attachment
        Task<Stream> GetStreamAsync(string route);
    }
}
