/*
 * Keeps the reporting service's user id matched to the user stream, subscribing in the constructor
 * so OnInitialize has nothing left to do.
 */
using System;
using Autofac;
using VelraNia.Mobile.Core.Handlers;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;

namespace VelraNia.Mobile.Core.Handlers
{
    public class ReportingHandler : ApplicationHandler
    {
        readonly IReportingService _reportingService;

        public ReportingHandler(IObservable<User> user, IReportingService reporting)
        {
            _reportingService = reporting;

            user.Subscribe(UpdateUser);
        }

        public override void OnInitialize(IComponentContext context)
        {
        }

        void UpdateUser(User u)
        {
            // Only an AuthenticatedUser sends its employee id, as a string; any other user clears
            // the id with null.
            if (u is AuthenticatedUser)
            {
                _reportingService.SetUserId(u.EmployeeId.ToString());
            }
            else
            {
                _reportingService.SetUserId(null);
            }
        }
    }
}
