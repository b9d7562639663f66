/*
 * Drives the add-task form. Save is offered only while the name is not blank, and names longer
 * than 50 characters are rejected. Otherwise the task goes to the task API, and the returned model
 * is mapped to a TaskCode and stored locally before the view pops. A null response or an exception
 * shows an error and leaves the form open. Subscriptions are made on appear and released on
 * disappear.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.WebApi;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking.TaskAdd
{
    public class TaskAddViewDriver : ViewDriver<IJobTaskAddView<TaskModel>>
    {
        private IDisposable _cancelTapObs;
        private IDisposable _saveTapObs;
        private IDisposable _taskNameChangedObs;

        private readonly ITaskApi _taskApi;
        private readonly ITaskService _taskService;
        private readonly IReportingService _reportingService;
        private readonly IDomainMapper<TaskCode, TaskModel> _taskDomainMapper;

        public TaskAddViewDriver(IJobTaskAddView<TaskModel> view, ITaskApi taskApi, ITaskService taskService,
             IReportingService reporting, IDomainMapper<TaskCode, TaskModel> taskDomainMapper)
        {
            _taskApi = taskApi;
            _taskService = taskService;
            _reportingService = reporting;
            _taskDomainMapper = taskDomainMapper;
            SetView(view);
        }
        protected override void OnViewAppeared(IJobTaskAddView<TaskModel> view)
        {
            _cancelTapObs?.Dispose();
            _cancelTapObs = View.CancelTapped.Subscribe(OnCancelTapped);

            _saveTapObs?.Dispose();
            _saveTapObs = View.SaveTapped.Subscribe(OnSaveTapped);

            _taskNameChangedObs?.Dispose();
            _taskNameChangedObs = View.NameTextChanged.Subscribe(OnTaskNameChanged);
        }
        protected override void OnViewDisappeared(IJobTaskAddView<TaskModel> view)
        {
            _cancelTapObs?.Dispose();
            _cancelTapObs = null;

            _saveTapObs?.Dispose();
            _saveTapObs = null;

            _taskNameChangedObs?.Dispose();
            _taskNameChangedObs = null;
        }

        private void OnCancelTapped(object obj)
        {
            View.PopView();
        }

        /// <summary>
        /// async void, because the subscription needs an Action.
        /// </summary>
        private async void OnSaveTapped(TaskModel taskModel)
        {
            // A name of exactly 50 characters passes; 51 shows the error and sends nothing.
            if(taskModel.Name.Length > 50)
            {
                View.OnError(LocalizedStrings.TaskNameMustNotBeMoreThan50Characters);
            }
            else
            {
                await OnSaveAsync(taskModel);
            }
        }

        private async Task OnSaveAsync(TaskModel taskModel)
        {
            try
            {
                View.ShowLoading(LocalizedStrings.SavingTask);
                // The model the API returns, not the one submitted, is what gets mapped and
                // stored.
                var savedTaskModel = await _taskApi.AddTask(taskModel);
                // A null result means the add failed, and the form stays open so the user can
                // retry.
                if (savedTaskModel is null)
                {
                    View?.OnError(LocalizedStrings.FailedToAddTaskPleaseTryAgain);
                    View?.HideLoading();
                }
                else
                {
                    // Stores the task locally, confirms, hides loading, pops the view, and only
                    // then reports the creation event.
                    _taskService.SaveTask(_taskDomainMapper.MapToEntity(savedTaskModel));
                    View?.ShowMessage(LocalizedStrings.TaskAdded);
                    View?.HideLoading();
                    View?.PopView();
                    _reportingService.Event("Task Created");
                }
            }
            catch (Exception e)
            {
                // Covers failures in the API call and in the local mapping or save.
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                View?.HideLoading();
                _reportingService.HandledException(e, (System.Collections.Generic.Dictionary<string, string>)null);
            }
        }

        private void OnTaskNameChanged(string text)
        {
            // Whitespace-only names count as empty; for example, "   " hides the Save button.
            if (string.IsNullOrWhiteSpace(text))
            {
                View.ShowSaveButton(false);
            }
            else
            {
                View.ShowSaveButton(true);
            }
        }
    }
}
