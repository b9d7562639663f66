/*
 * Ties session handling to unauthorized web API responses. While an employee is signed in, every
 * resolved IWebApi has its OnUnauthorized event routed to this handler, and when the current user
 * becomes null the handler is detached again. A firing event forces a logout and posts an
 * UnauthorizedMessage naming the API.
 */
using System;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Domain.ApplicationMessages;
using Autofac;

namespace VelraNia.Mobile.Core.Handlers
{

	public class AuthRefreshHandler : ApplicationHandler
	{
		private readonly Func<IAuthenticator> _authenticatorCtor;
		private readonly ApplicationMessageDispatcher _messageDispatch;

		public AuthRefreshHandler(Func<IAuthenticator> authenticatorCtor, ApplicationMessageDispatcher applicationMessageDispatcher)
		{
			_authenticatorCtor = authenticatorCtor;
			_messageDispatch = applicationMessageDispatcher;
		}

		/// <inheritdoc />
		public override void OnInitialize(IComponentContext context)
		{
			var emp_svc = context.Resolve<IEmployeeService>();
			var webApis = context.Resolve<System.Collections.Generic.IEnumerable<IWebApi>>();

			emp_svc.CurrentUser.Subscribe(emp =>
			{
				foreach (var api in webApis)
				{
					if (emp == null)
					{
						api.OnUnauthorized -= OnUnauthorized;
					}
					else
					{
						api.OnUnauthorized += OnUnauthorized;
					}
				}
			});
		}

		private void OnUnauthorized(IWebApi api, VelraNia.Mobile.Models.CSResponseErrorArgs args)
		{
			// A fresh authenticator comes from the factory on each call, and the logout happens
			// before the message is posted.
			_authenticatorCtor().ForceLogout();
			_messageDispatch.Post(new UnauthorizedMessage(api));
		}
	}
}
