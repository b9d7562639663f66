/*
 * Builds fixed time-off data for the mock time-off API: two policies, two employee policy balances
 * that point at them, and two pending requests tied to the first policy. Everything is set by
 * static field initializers, which run once, in textual order, when the type initializes. Times
 * taken from DateTime.Now and DateTime.Today are therefore fixed at that point. The four internal
 * fields at the end are what the API reads.
 */
using VelraNia.Mobile.Models;
using VelraNia.Shared.Models;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.WebApi.MockApi.TimeOff
{
    class MockDataForTimeOffApi
    {
        /// <summary>
        /// This array must stay declared above the employee policy and request arrays, because
        /// their initializers index into it. If it were moved below them, it would still be null
        /// when indexed and type initialization would fail.
        /// </summary>
        static TimeOffPolicyModel[] _timeOffPolicy =
           {
                new TimeOffPolicyModel()
                    {
                        // Both policies accrue 33.84 hours per pay period. They differ in their
                        // caps (120 and 80 hours versus 100 and 60), in type, and in waiting days
                        // (3 versus 1).
                        AccrualHours = 33.84m,
                        AccrualMethod = CSTimeOffAccrualMethod.PayPeriod,
                        CompanyId = 1,
                        DateCreated = DateTime.Now.AddDays(30),
                        MaxBalanceHours = 120,
                        MaxCarryoverHours = 80,
                        PolicyName = "UI Test PTO policy",
                        TimeOffPolicyId = 1,
                        Type = CSTimeOffPolicyType.Vacation,
                        WaitingPeriodDays = 3
                    },
                new TimeOffPolicyModel()
                    {
                        AccrualHours = 33.84m,
                        AccrualMethod = CSTimeOffAccrualMethod.PayPeriod,
                        CompanyId = 1,
                        DateCreated = DateTime.Now.AddDays(30),
                        MaxBalanceHours = 100,
                        MaxCarryoverHours = 60,
                        PolicyName = "UI Test Sick policy",
                        TimeOffPolicyId = 2,
                        Type = CSTimeOffPolicyType.Sick,
                        WaitingPeriodDays = 1
                    },
            };

        static TimeOffEmployeePolicyModel[] _timeOffEmployeePolicy = 
            {
                new TimeOffEmployeePolicyModel()
                {
                    // The hour figures are set, not derived, but they agree: 75 available minus 5
                    // requested leaves 70 here, and 85 minus 15 leaves 70 in the second entry.
                    // Policy and TimeOffPolicyId are set separately, so they must be kept in step
                    // when either one changes.
                    CompanyId = 1,
                    EmployeeId = 1,
                    HoursAvailable = 75,
                    HoursRemaining = 70,
                    AccuralMethodDescription = "Accural method Description",
                    RequestedHours = 5,
                    Policy = _timeOffPolicy[0],
                    TimeOffPolicyId = 1,
                },
                new TimeOffEmployeePolicyModel()
                {
                    CompanyId = 1,
                    EmployeeId = 1,
                    HoursAvailable = 85,
                    HoursRemaining = 70,
                    AccuralMethodDescription = "Accural method Description",
                    RequestedHours = 15,
                    Policy = _timeOffPolicy[1],
                    TimeOffPolicyId = 2,
                }
            };

        /// <summary>
        /// Both requests are Pending and use TimeOffPolicyId 1 with the first policy. They also
        /// share TimeOffRequestId 1, so a lookup by id cannot tell them apart.
        /// </summary>
        static TimeOffRequestModel[] _timeOffRequestModels =
            {
                new TimeOffRequestModel()
                {
                    // Covers one working day today, from 9:00 to 17:00. HoursTotal 8 matches the
                    // single day slice of 480 minutes.
                    CompanyId = 1,
                    DateCreated = DateTime.Now.AddDays(30),
                    Description = "Request model timeoff",
                    EmployeeId = 1,
                    Start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0),
                    End = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0),
                    HoursTotal = 8,
                    Policy = _timeOffPolicy[0],
                    Status = CSTimeOffRequestStatus.Pending,
                    TimeOffRequestId = 1,
                    TimeOffPolicyId = 1,
                    TimeOffDays = new List<TimeOffRequestDayModel>()
                    {
                        new TimeOffRequestDayModel
                        {
                            // Minutes is a double taken from TimeSpan.TotalMinutes, so 8 hours
                            // gives 480.0.
                            Start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0),
                            End= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0),
                            Minutes = TimeSpan.FromHours(8).TotalMinutes ,
                        }
                    }
                },
                 new TimeOffRequestModel()
                 {
                     CompanyId = 1,
                     DateCreated = DateTime.Now.AddDays(30),
                     Description = "Request model timeoff 2",
                     EmployeeId = 1,
                     Start = DateTime.Today.AddDays(-1).AddHours(9),
                     End = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0),
                     HoursTotal = 8,
                     Policy = _timeOffPolicy[0],
                     Status = CSTimeOffRequestStatus.Pending,
                     TimeOffRequestId = 1,
                     TimeOffPolicyId = 1,
                     TimeOffDays = new List<TimeOffRequestDayModel>()
                    {
                        new TimeOffRequestDayModel
                        {
                            // The day is split into two four-hour slices, 9:00 to 13:00 and 13:00
                            // to 17:00, at 240 minutes each. Together they make the 480 minutes
                            // behind HoursTotal 8. Both slices are dated today, while the
                            // request's Start is 9:00 on the previous day.
                            Start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0),
                            End= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 13, 0, 0),
                            Minutes = TimeSpan.FromHours(4).TotalMinutes ,
                        },
                        new TimeOffRequestDayModel
                        {
                            Start = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 13, 0, 0),
                            End= new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 17, 0, 0),
                            Minutes = TimeSpan.FromHours(4).TotalMinutes ,
                        }
                    }
                 }
            };

        /// <summary>
        /// These fields are declared after the arrays so that the indexes resolve. Each field and
        /// list is built once, so every API call receives the same instances, and any change a
        /// caller makes to these lists persists.
        /// </summary>
        internal static TimeOffEmployeePolicyModel TimeOffEmployeePolicyModel = _timeOffEmployeePolicy[0];
        internal static List<TimeOffEmployeePolicyModel> TimeOffEmployeePolicyModels = new List<TimeOffEmployeePolicyModel> { _timeOffEmployeePolicy[0], _timeOffEmployeePolicy[1] };
        internal static TimeOffRequestModel TimeOffRequestModel = _timeOffRequestModels[0];
        internal static List<TimeOffRequestModel> TimeOffRequestModels = new List<TimeOffRequestModel> { _timeOffRequestModels[0], _timeOffRequestModels[1] };
    }
}
