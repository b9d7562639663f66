using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.Droid.Features.TimeOff
{
    /// <summary>
    /// Shows one time-off policy at a time, with its requests filtered by a single status.
    /// </summary>
    public class TimeOffIndexFragment : RecyclerFragment
    {
        /// <summary>
        /// Only page 1 is fetched, so at most 50 requests are listed per status.
        /// </summary>
        private const int PageSize = 50;

        /// <summary>
        /// The order must match the names array in SelectRequestStatus, because the dialog's index
        /// maps into this array.
        /// </summary>
        private static readonly CSTimeOffRequestStatus[] RequestStatuses =
        {
            CSTimeOffRequestStatus.Pending,
            CSTimeOffRequestStatus.Approved,
            CSTimeOffRequestStatus.Declined,
            CSTimeOffRequestStatus.Taken
        };

        [Inject] private ITimeOffService _timeOffService { get; set; }
        [Inject] private IEmployeeService _employeeService { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }

        private List<TimeOffEmployeePolicyModel> _policies = new List<TimeOffEmployeePolicyModel>();
        private int _policyIndex;
        private CSTimeOffRequestStatus _requestStatus = CSTimeOffRequestStatus.Pending;
        private TimeOffPolicyAdapter _adapter;
        private IDisposable _requestTypeSubscription;
        private IDisposable _requestClickSubscription;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this.InjectProperties();

            // The menu depends on the loaded policies and is rebuilt through InvalidateOptionsMenu
            // after each load.
            HasOptionsMenu = true;
            RecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
        }

        public override void OnResume()
        {
            base.OnResume();

            // first shown, or back from a request screen: the requests and the policy's totals may have changed
            LoadPolicies();
        }

        public override void OnDestroyView()
        {
            _requestTypeSubscription?.Dispose();
            _requestClickSubscription?.Dispose();

            base.OnDestroyView();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // With no policies, no menu is inflated, so the handlers below never index an empty
            // list.
            if (_policies.Count > 0)
            {
                inflater.Inflate(Resource.Menu.timeoff_index_menu, menu);
                // The policy switcher shows the current policy's name and appears only when there
                // is more than one policy.
                menu.FindItem(Resource.Id.timeoff_policy).SetTitle(_policies[_policyIndex].Policy.PolicyName).SetVisible(_policies.Count > 1);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.timeoff_request)
            {
                StartActivity(TimeOffRequestDetailsActivity.GetIntent(Context, _policies[_policyIndex], null));
                return true;
            }

            if (item.ItemId == Resource.Id.timeoff_policy)
            {
                var names = _policies.Select(p => p.Policy.PolicyName).ToArray();
                // Declared before building so the click handler can dismiss the dialog it belongs
                // to.
                AlertDialog dialog = null;
                dialog = new AlertDialog.Builder(Context)
                    .SetSingleChoiceItems(names, _policyIndex, (s, e) =>
                    {
                        dialog.Dismiss();
                        _policyIndex = e.Which;
                        Activity.InvalidateOptionsMenu();
                        ShowPolicy();
                    })
                    .Show();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async void LoadPolicies()
        {
            try
            {
                var policies = await _timeOffService.GetEmployeeTimeOffPolicies(_employeeService.User.EmployeeId, true);
                _policies = policies?.ToList() ?? new List<TimeOffEmployeePolicyModel>();
                // The current policy is kept if its index is still in range; otherwise it resets
                // to the first. For example, index 2 with two policies becomes 0.
                _policyIndex = _policyIndex < _policies.Count ? _policyIndex : 0;

                Activity?.InvalidateOptionsMenu();
                ShowPolicy();
            }
            catch (Exception e)
            {
                ShowError(e);
            }
        }

        private async void ShowPolicy()
        {
            if (_policies.Count == 0)
            {
                return;
            }

            try
            {
                var policy = _policies[_policyIndex];
                // The status filter resets to Pending whenever a policy is shown, including on
                // each resume.
                _requestStatus = CSTimeOffRequestStatus.Pending;
                var requests = await GetRequests(policy);

                // The old adapter's subscriptions are disposed before the adapter is replaced, so
                // its events stop reaching this fragment.
                _requestTypeSubscription?.Dispose();
                _adapter = new TimeOffPolicyAdapter(policy, requests);
                _requestTypeSubscription = _adapter.RequestTypeSubject.Subscribe(_ => SelectRequestStatus());
                _requestClickSubscription?.Dispose();
                _requestClickSubscription = _adapter.RequestClickSubject.Subscribe(click =>
                    StartActivity(TimeOffRequestDetailsActivity.GetIntent(Context, policy, click.Item2)));
                RecyclerView.SetAdapter(_adapter);
            }
            catch (Exception e)
            {
                ShowError(e);
            }
        }

        private void SelectRequestStatus()
        {
            var names = new[]
            {
                LocalizedStrings.PendingRequests,
                LocalizedStrings.ApprovedRequests,
                LocalizedStrings.DeclinedRequests,
                LocalizedStrings.TakenRequests
            };

            AlertDialog dialog = null;
            dialog = new AlertDialog.Builder(Context)
                .SetTitle(LocalizedStrings.SelectAStatus)
                .SetSingleChoiceItems(names, Array.IndexOf(RequestStatuses, _requestStatus), async (s, e) =>
                {
                    dialog.Dismiss();
                    _requestStatus = RequestStatuses[e.Which];

                    try
                    {
                        var requests = await GetRequests(_policies[_policyIndex]);
                        // Only the request rows are refreshed; the adapter and its subscriptions
                        // stay in place.
                        _adapter.RefreshRequestData(requests, _requestStatus);
                    }
                    catch (Exception ex)
                    {
                        ShowError(ex);
                    }
                })
                .Show();
        }

        private async System.Threading.Tasks.Task<IEnumerable<TimeOffRequestModel>> GetRequests(TimeOffEmployeePolicyModel policy)
        {
            var requests = await _timeOffService.GetTimeOffRequests(policy.TimeOffPolicyId, _requestStatus, policy.EmployeeId, 1, PageSize, true);
            // A null response is treated as no requests.
            return requests ?? Enumerable.Empty<TimeOffRequestModel>();
        }

        private void ShowError(Exception e)
        {
            _reportingService.HandledException(e);
            // Context is null once detached. The error is still reported, but no toast is shown.
            if (Context != null)
            {
                Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Short)?.Show();
            }
        }
    }
}
