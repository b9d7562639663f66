/*
 * Stands in for IWebApi without touching the network. Only the generic PostAsync<T> returns data,
 * and it echoes the request body back cast to T. RequestHeaders hands out a fresh CSRequestHeaders
 * on each read. Every other member throws NotImplementedException, including the event accessors
 * and Dispose.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Web
{
	public class MockWebApi : IWebApi
	{
		/// <summary>
		/// The events are implemented explicitly, so subscribing through an IWebApi reference
		/// throws instead of registering a handler.
		/// </summary>
		event CSWebApiErrorHandler IWebApi.OnUnauthorized
		{
			add => throw new NotImplementedException();
			remove => throw new NotImplementedException();
		}

		event CSWebNotification IWebApi.OnNotification
		{
			add => throw new NotImplementedException();
			remove => throw new NotImplementedException();
		}

		/// <summary>
		/// Each get creates a new object, so headers set on one read are not present on the next
		/// read.
		/// </summary>
		public IRequestHeaders RequestHeaders => new CSRequestHeaders();

		public Task<T> GetAsync<T>(string route, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<ResponsePackage<T>> Get<T>(string route, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<T> PostAsync<T>(string route, object body, CancellationToken? cancellationToken = null)
		{
			// The cast works only when body already is a T, or is null for a reference T.
			// Otherwise it throws InvalidCastException before any task is returned. For example,
			// posting an IEnumerable<QuoteModel> while asking for
			// IEnumerable<AddedIntGuidResponseModel> throws.
			return Task.FromResult((T)body);
		}

		public Task<ResponsePackage<T>> Post<T>(string route, object body, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<HttpResponseMessage> PostAsync(string route, object body, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<T> PutAsync<T>(string route, object body, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<ResponsePackage<T>> Put<T>(string route, object body, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<HttpResponseMessage> PutAsync(string route, object body, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<T> DeleteAsync<T>(string route, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<HttpResponseMessage> DeleteAsync(string route, CancellationToken? cancellationToken = null)
		{
			throw new NotImplementedException();
		}

		public Task<byte[]> GetByteArrayAsync(string route)
		{
			throw new NotImplementedException();
		}

		public Task<Stream> GetStreamAsync(string route)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Disposing throws, so wrapping this mock in a using block fails when the block exits.
		/// </summary>
		public void Dispose()
		{
			throw new NotImplementedException();
		}
	}
}
