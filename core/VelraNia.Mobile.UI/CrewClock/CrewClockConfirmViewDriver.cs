/*
 * Drives the crew clock confirmation screen. It takes the chosen job, task, employees, clock
 * action and optional crew history from the params, wires the view's streams to handlers, and on
 * confirm clocks the selected crew in, clocks them out, or switches their job through the time
 * clock. Notes and attachments collected on the screen live in driver fields and are handed to
 * whichever clock call runs. Tap subscriptions are made when the view is ready, the
 * attachment-added subscription when it appears, and all are disposed when the view completes.
 * Adding an attachment goes through a network check, then a permission check, then a chooser
 * dialog, and finally the view's attachment-added stream.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Attachments;
using AttachmentExceptions = VelraNia.Mobile.Services.Attachments.AttachmentExceptions;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// The clock action fixed at construction decides both the button and selector layout in
    /// SetupView and which path confirm takes.
    /// </summary>
    public class CrewClockConfirmViewDriver : ViewDriver<ICrewClockConfirmView>
    {
        private readonly IReportingService _reportingService;
        private readonly ITimeClock _timeClock;
        private readonly IEmployeeService _employeeService;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly INetworkStatus _netWorkStatus;
        private readonly IDataAccess<CrewHistory> _crewHistoryDataAccess;
        private readonly IDomainMapper<Attachment, AttachmentModel> _attMobileDomainMapper;
        /// <summary>
        /// Attachments gathered on this screen. The list grows in OnAttachmentAdded, shrinks when a
        /// detail view reports a deletion, and is passed whole to the clock calls. It starts empty,
        /// so this driver never hands null attachments to the clock.
        /// </summary>
        private List<Attachment> _attachments { get; set; } = new List<Attachment>();

        /// <summary>
        /// Each handle holds one subscription, so it can be replaced if its setup runs again and
        /// disposed in OnViewCompleted.
        /// </summary>
        private IDisposable _addNotesTpd;
        private IDisposable _addAttachmentsTpd;
        private IDisposable _confirmTpd;
        private IDisposable _notesAdded;
        private IDisposable _attachmentTapped;
        private IDisposable _takePictureTapped;
        private IDisposable _addFilesTapped;
        private IDisposable _openGalleryTapped;
        private IDisposable _permissionStatusResult;
        private IDisposable _onAttachmentAdded;

        /// <summary>
        /// Copied once from the params and readonly, so the action and selection stay fixed for
        /// this driver. _notes stays writable because both the notes editor and NotesAdded
        /// overwrite it.
        /// </summary>
        private readonly Job _chosenJob;
        private readonly TaskCode _chosenTask;
        private readonly int[] _selectedEmp;
        private readonly ClockAction _clockAction;
        private string _notes;
        private readonly CrewHistory _crewHistory;

        public CrewClockConfirmViewDriver(ICrewClockConfirmView view, 
            IAttachmentServiceV2 attachmentService, 
            INetworkStatus networkStatus, 
            IReportingService reporting, 
            ITimeClock timeClock, 
            IEmployeeService employeeService,
            IDomainMapper<Attachment, AttachmentModel> attMobileDomainMapper,
            IDataAccess<CrewHistory> crewHistoryDataAccess,
            CrewClockConfirmParams paramz)
        {
            _employeeService = employeeService;
            _reportingService = reporting;
            _timeClock = timeClock;
            _employeeService = employeeService;
            _attachmentService = attachmentService;
            _netWorkStatus = networkStatus;
            _attMobileDomainMapper = attMobileDomainMapper;
            _crewHistoryDataAccess = crewHistoryDataAccess;

            _chosenJob = paramz.SelectedJob;
            _chosenTask = paramz.SelectedTask;
            _selectedEmp = paramz.SelectedEmployees;
            _clockAction = paramz.ClockAction;
            _crewHistory = paramz.CrewHistory;

            // Called last so every field above is already assigned when the view is attached.
            SetView(view);
        }

        protected override void OnViewReady(ICrewClockConfirmView view)
        {
            // The previous subscription is disposed before subscribing again, so a repeated ready
            // callback does not stack duplicate handlers. Every stream below follows the same
            // pattern.
            _addNotesTpd?.Dispose();
            _addNotesTpd = view.AddNotesTapped.Subscribe(AddNotesTapped);

            _addAttachmentsTpd?.Dispose();
            _addAttachmentsTpd = view.AddAttachmentsTapped.Subscribe(AddAttachmentsTapped);

            _confirmTpd?.Dispose();
            // Confirm runs the async clock path for the current action. Each path catches its own
            // exceptions and reports them through the view.
            _confirmTpd = view.ConfirmTapped.Subscribe(async _ => await ClockConfirmTapped(_));

            _notesAdded?.Dispose();
            _notesAdded = view.NotesAdded.Subscribe(NotesAdded);

            _attachmentTapped?.Dispose();
            _attachmentTapped = view.OnAttachmentTapped.Subscribe(OnAttachmentTapped);

            _takePictureTapped?.Dispose();
            _takePictureTapped = view.TakePictureTapped.Subscribe(OnTakePictureTapped);

            _addFilesTapped?.Dispose();
            _addFilesTapped = view.AddFilesTapped.Subscribe(OnAddFileTapped);

            _openGalleryTapped?.Dispose();
            _openGalleryTapped = view.OpenGalleryTapped.Subscribe(OnOpenGalleryTapped);

            _permissionStatusResult?.Dispose();
            _permissionStatusResult = view.PermissionStatusResult.Subscribe(OnPermissionStatusResult);
        }

        protected override void OnViewAppeared(ICrewClockConfirmView view)
        {
            // This stream is subscribed on appear rather than on ready and is refreshed each time.
            // SetupView then redraws the labels and the attachment list from current state,
            // picking up notes or deletions made on other screens.
            _onAttachmentAdded?.Dispose();
            _onAttachmentAdded = view.OnAttachmentAdded.Subscribe(async items => await OnAttachmentAdded(items));
            SetupView();
        }

        protected override void OnViewCompleted()
        {
            _addNotesTpd?.Dispose();
            _addNotesTpd = null;

            _confirmTpd?.Dispose();
            _confirmTpd = null;

            _addAttachmentsTpd?.Dispose();
            _addAttachmentsTpd = null;

            _notesAdded?.Dispose();
            _notesAdded = null;

            _attachmentTapped?.Dispose();
            _attachmentTapped = null;

            _takePictureTapped?.Dispose();
            _takePictureTapped = null;

            _addFilesTapped?.Dispose();
            _addFilesTapped = null;

            _openGalleryTapped?.Dispose();
            _openGalleryTapped = null;

            _permissionStatusResult?.Dispose();
            _permissionStatusResult = null;

            _onAttachmentAdded?.Dispose();
            _onAttachmentAdded = null;
        }

        private void SetupView()
        {
            // Employee count shown in the button text. A null or empty selection gives 0; for
            // example, three selected ids give 3.
            int selectedEmployeeSum = _selectedEmp.IsNullOrEmpty() ? 0 : _selectedEmp.Count();

            // Clock-in hides the attachment selector and passes true to ActionButton, while switch
            // and clock-out show the selector and pass false. An action matching none of the three
            // leaves the button and selector untouched.
            if (_clockAction == ClockAction.ClockIn)
            {
                View.ShowAttachmentSelector(false);
                View.ActionButton(string.Format(LocalizedStrings.CompleteClockInInt, selectedEmployeeSum), true);
            }


            if (_clockAction == ClockAction.Switch)
            {
                View.ShowAttachmentSelector(true);
                View.ActionButton(string.Format(LocalizedStrings.CompleteSwitchInt, selectedEmployeeSum), false);
            }

            if (_clockAction == ClockAction.ClockOut)
            {
                View.ShowAttachmentSelector(true);
                // The clock-out label takes no employee count.
                View.ActionButton(string.Format(LocalizedStrings.ClockOut), false);
            }


            View.UpdateJobLabel(_chosenJob?.NameTrim);
            View.UpdateTaskLabel(_chosenTask?.NameTrim);
            View.UpdateNotesLabel(_notes);

            // Chooses between the add and edit prompts. Null and empty notes both count as no
            // note.
            if (string.IsNullOrEmpty(_notes))
            {
                View?.UpdateNotesEditLabel(LocalizedStrings.AddANoteDotDotDot);
            }
            else
            {
                View?.UpdateNotesEditLabel(LocalizedStrings.EditNote);
            }

            SetupAttachments(_attachments);
        }

        private void AddNotesTapped(object obj)
        {
            // The editor writes back through NotesSaved, which only updates the field. The labels
            // change when SetupView next runs on view appear.
            var notesParams = new NotesParams
            {
                IsReadOnly = false,
                Notes = _notes,
                EditMode = true,
                NotesSaved = notes => { _notes = notes; }
            };
            View.OpenNotesView(notesParams);
        }

        private async void OnTakePictureTapped(object sender)
        {
            await View.TakePicture();
        }

        private void OnAddFileTapped(object sender)
        {
            View.AddFiles();
        }

        private async void OnOpenGalleryTapped(object sender)
        {
            await View.OpenGallery();
        }

        /// <summary>
        /// The permission result decides the next step of the attachment flow. If granted, the
        /// chooser dialog opens; if denied, the user is asked for the required permissions.
        /// </summary>
        private void OnPermissionStatusResult(bool permissionIsGranted)
        {
            if (permissionIsGranted)
            {
                View.OpenDialogToChooseAttachmentOption();
            }
            else
            {
                View.AskPermissionsRequired();
            }
        }

        private void SetupAttachments(List<Attachment> attachments)
        {
            // Every call maps each domain attachment to a view model and reloads the whole list,
            // so the view shows _attachments in full rather than a diff.
            View?.LoadAttachments(attachments.Select(a => _attMobileDomainMapper.MapToModel(a)));
        }

        private void AddAttachmentsTapped(object obj)
        {
            // Adding is stopped before any permission prompt when there is no internet, matching
            // the error shown.
            if (!_netWorkStatus.GetInternetReachability())
            {
                View.OnError(LocalizedStrings.ANetworkConnectionIsRequiredToUploadAttachments);
                return;
            }

            View.CheckPermissions();
        }

        private void OnAttachmentTapped(AttachmentModel attachmentModel)
        {
            // The delete callback removes every local attachment whose id matches the tapped
            // model. The visible list is redrawn only by a later SetupView or OnAttachmentAdded.
            var attachmentsDetailsParams = new AttachmentDetailsParams(attachmentModel, AttachmentSourceType.CrewAttachment, attachmentDeleted: isDeleted =>
            {
                if (isDeleted)
                {
                    _attachments.RemoveAll(a => a.AttachmentId == attachmentModel.AttachmentId);
                }

            });
            View.ShowAttachmentDetails(attachmentsDetailsParams, true);
        }

        private async Task ClockConfirmTapped(object obj)
        {
            // Only clock-in sends a reporting event. An action outside the three cases does
            // nothing.
            switch (_clockAction)
            {
                case ClockAction.ClockIn:
                    _reportingService.Event("CrewClock Clock In");
                    await ClockCrewInAsync();
                    break;
                case ClockAction.ClockOut:
                    await ClockCrewOutAsync();
                    break;
                case ClockAction.Switch:
                    await SwitchCrewJob();
                    break;
            }
        }

        private async Task ClockCrewInAsync()
        {
            try
            {
                View.ShowLoading(LocalizedStrings.ClockingIn);

                // The signed-in user's employee id is passed along with the crew ids, notes and
                // collected attachments.
                await _timeClock.ClockIn(_selectedEmp, _chosenJob, _chosenTask, CSClockEventType.Crew, _notes, null, _attachments, _employeeService.User.EmployeeId);

                // History is written only after ClockIn returns without throwing. With no record
                // passed in, a new one is built from the selected ids; otherwise the passed record
                // is reused with its date reset to now. Either record is inserted.
                if (_crewHistory == null)
                {
                    CrewHistory crewHistory = new CrewHistory()
                    {
                        DateCreated = DateTime.Now,
                        CrewMemberIds = _selectedEmp.ToList()
                    };
                    _crewHistoryDataAccess.Insert(crewHistory);
                }
                else
                {
                    _crewHistory.DateCreated = DateTime.Now;
                    _crewHistoryDataAccess.Insert(_crewHistory);
                }


                // On success the screen navigates back to the crew clock index. The HideLoading in
                // finally also covers the error path.
                View?.ShowSuccess(LocalizedStrings.CrewClockedIn);
                View?.HideLoading();
                View?.PopToCrewClockIndexView();

            }
            catch (Exception e)
            {
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                _reportingService.HandledException(e);

            }
            finally
            {
                View?.HideLoading();
            }
        }

        private async Task ClockCrewOutAsync()
        {

            try
            {
                View.ShowLoading(LocalizedStrings.ClockingOut);

                // Duplicate ids in the selection collapse to one entry here.
                var selectedEmployeeIds = _selectedEmp.ToHashSet();

                // Takes the first value from the time clock's context stream and keeps only the
                // selected employees' entries that are ClockEventEmployeeState. Each kept clock
                // event is stamped with the screen's notes and attachments. Every event gets its
                // own link list carrying the attachment, its id, and the event's id and local id.
                // A null attachment list yields an empty list. ToArray forces this mutation to run
                // once, inside Task.Run.
                ClockEventEmployeeState[] contextEvents = await Task.Run(async () =>
                {
                    var contextEvent = await _timeClock.ContextEvent.FirstOrDefaultAsync();
                    return contextEvent
                           .Context
                           .ForOnly(selectedEmployeeIds)
                           .OfType<ClockEventEmployeeState>()
                           .Select(cees =>
                           {
                               cees.ClockEvent.Notes = _notes;
                               cees.ClockEvent.Attachments = _attachments.EmptyIfNull().Select(att => new ClockEventAttachment()
                                   {
                                       Attachment = att,
                                       ClockEventId = cees.ClockEvent.ClockEventId,
                                       AttachmentId = att.AttachmentId,
                                       LocalClockEventId = cees.ClockEvent.LocalId
                                   })
                                   .ToList();
                               return cees;
                           })
                           .ToArray();
                });

                // Only employees whose state matched above are clocked out. A selected employee
                // with no matching state is left out without an error.
                await _timeClock.ClockOut(contextEvents);

                View?.ShowSuccess(LocalizedStrings.ClockedOut);
                View?.HideLoading();
                View?.PopToCrewClockIndexView();

            }
            catch (Exception e)
            {
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                _reportingService.HandledException(e);
            }
            finally
            {
                View?.HideLoading();
            }
        }

        /// <summary>
        /// Switch makes the same ClockIn call as clock-in with the chosen job and task. It sends no
        /// reporting event and writes no crew history.
        /// </summary>
        private async Task SwitchCrewJob()
        {
            try
            {
                View.ShowLoading(LocalizedStrings.Switching);

                await _timeClock.ClockIn(_selectedEmp, _chosenJob, _chosenTask, CSClockEventType.Crew, _notes, null, _attachments, _employeeService.User.EmployeeId);

                View?.ShowSuccess(LocalizedStrings.CrewSwitched);
                View?.HideLoading();
                View?.PopToCrewClockIndexView();
            }
            catch (Exception e)
            {
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                _reportingService.HandledException(e);

            }
            finally
            {
                View?.HideLoading();
            }
        }

        /// <summary>
        /// Overwrites any note set through the editor, so the last writer wins.
        /// </summary>
        private void NotesAdded(string notes)
        {
            _notes = notes;
        }

        private async Task OnAttachmentAdded(IEnumerable<FileSelectionResult> fileSelectionResults)
        {
            // Loading is shown before the try so every exit below can hide it.
            View.ShowLoading(LocalizedStrings.LoadingAttachments);
            try
            {
                // A null or empty result is treated as failure: an error is shown and nothing is
                // added.
                var attachments = await _attachmentService.CreateAttachments(fileSelectionResults);
                if (attachments.IsNullOrEmpty())
                {
                    View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                    View?.HideLoading();
                    return;
                }
                _attachments.AddRange(attachments);
                SetupAttachments(_attachments);
            }
            catch (AttachmentExceptions.FileSizeExceededException fileSizeExceeded)
            {
                View?.OnError(fileSizeExceeded.Message);
            }
            catch (Exception e)
            {
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                _reportingService.HandledException(e);
            }

            // Reached after success and after either catch, so the loader is dismissed on all of
            // them.
            View?.HideLoading();
        }
    }
}
