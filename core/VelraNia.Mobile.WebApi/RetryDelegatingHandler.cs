using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
	/// <summary>
	/// Sends a request again, up to <see cref="MaxAttempts"/> times, when the connection fails or the server answers 5xx.
	/// </summary>
	public class RetryDelegatingHandler : DelegatingHandler
	{
		private const int MaxAttempts = 3;
		private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(500);

		public RetryDelegatingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
		{
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			for (int attempt = 1; ; attempt++)
			{
				// A connection failure is swallowed only while attempts remain; the third one
				// propagates to the caller.
				try
				{
					var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
					// Anything under 500 returns at once; on the last attempt even a 5xx is handed
					// back.
					if ((int)response.StatusCode < (int)HttpStatusCode.InternalServerError || attempt >= MaxAttempts)
						return response;
					// Disposed before the next attempt so the failed response's content is
					// released.
					response.Dispose();
				}
				catch (HttpRequestException) when (attempt < MaxAttempts)
				{
				}

				// At most two waits, 1 s in all. Cancelling the token during a wait ends the
				// retries with an exception.
				await Task.Delay(RetryDelay, cancellationToken).ConfigureAwait(false);
			}
		}
	}
}
