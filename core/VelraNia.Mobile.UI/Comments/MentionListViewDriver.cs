/*
 * Drives the mention picker. When the view appears, it subscribes the cancel, selection and search
 * events and then loads employees sorted by full name, narrowed to those with access when the
 * association is a Job or a Quote. Searching filters that cached list by a case-insensitive
 * substring of the full name, loading the list first while it is still null. Cancel and selection
 * are passed straight to the callbacks in the parameter object, and completion disposes the
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;

namespace VelraNia.Mobile.UI.Comments
{
    public class MentionListViewDriver : ViewDriver<IMentionListView>
    {
        private readonly MentionListParam _mentionListParam;
        private readonly IEmployeeService _employeeService;
        private readonly IJobService _jobService;
        private readonly IQuoteService _quoteService;

        private IDisposable _onUserSelectedMention;
        private IDisposable _onMentionSearchTextChanged;
        private IDisposable _onCancel;

        private List<Employee> _employees;

        public MentionListViewDriver(MentionListParam mentionListParam,
            IMentionListView view,
            IEmployeeService employeeService,
            IJobService jobService,
            IQuoteService quoteService)
        {
            _mentionListParam = mentionListParam;
            _employeeService = employeeService;
            _jobService = jobService;
            _quoteService = quoteService;

            SetView(view);
        }

        protected override async Task OnViewAppearedAsync(IMentionListView view)
        {
            // Each ?? subscribes only while the field is null, so reappearing keeps the existing
            // subscriptions; OnViewCompleted nulls them so the next appearance subscribes again.
            _onCancel = _onCancel ?? view.OnDialogCancel.Subscribe(OnDialogCancel);
            _onUserSelectedMention = _onUserSelectedMention ?? view.OnUserSelectedMention.Subscribe(OnUserSelectedMention);
            _onMentionSearchTextChanged = _onMentionSearchTextChanged ?? view.OnMentionSearchTextChanged.Subscribe(async text => { await OnMentionSearchTextChangedAsync(text); });

            // We don't want to block the view with retrieving all the employees for this company, so we do it in a 
            // background thread.
            await SetDefaults();
        }

        /// <summary>
        /// Builds the employee list on a thread-pool thread, caches it in _employees and hands it
        /// to the view. Job filtering uses AssociationId and Quote filtering uses AssociationGuid;
        /// any other type keeps every employee in name order.
        /// </summary>
        private async Task SetDefaults()
        {
            _employees = await Task.Run(async () =>
            {
                
            var employees = _employeeService.GetEmployees().OrderBy(a => a.FullName);

                if (CommentAssociationType.Job.Equals(_mentionListParam.AssociationType))
                    return (await _jobService.EmployeesHaveAccessToJob(employees, _mentionListParam.AssociationId.Value)).ToList();

                if (CommentAssociationType.Quote.Equals(_mentionListParam.AssociationType))
                    return _quoteService.EmployeesHaveAccessToQuote(employees, _mentionListParam.AssociationGuid).ToList();

                return employees.ToList();
            });

            View?.LoadMentions(_employees);
        }

        protected override void OnViewCompleted()
        {
            _onUserSelectedMention?.Dispose();
            _onUserSelectedMention = null;
            _onMentionSearchTextChanged?.Dispose();
            _onMentionSearchTextChanged = null;
            _onCancel?.Dispose();
            _onCancel = null;
            base.OnViewCompleted();
        }

        private void OnDialogCancel(object sender)
        {
            _mentionListParam?.OnCancel?.Invoke();
        }

        private void OnUserSelectedMention(int mentionId)
        {
            _mentionListParam?.EmployeeSelected?.Invoke(mentionId);
        }

        private async Task OnMentionSearchTextChangedAsync(string newText)
        {
            // Covers a search that arrives while _employees is still null, loading the list before
            // filtering.
            if (_employees == null)
            {
                await SetDefaults();
            }

            //Trim text to support when the user type in "@ "
            var searchText = newText?.Trim() ?? string.Empty;

            // An empty search restores the whole cached list instead of filtering it.
            if (string.IsNullOrEmpty(searchText))
            {
                View?.LoadMentions(_employees);
                return;
            }

            // The comparison ignores case, so a search for "an" matches a FullName containing "An"
            // or "AN".
            var results = await Task.Run(() => _employees.Where(a => a.FullName.Contains(searchText, StringComparison.OrdinalIgnoreCase)));
            View?.LoadMentions(results);
        }
    }
}
