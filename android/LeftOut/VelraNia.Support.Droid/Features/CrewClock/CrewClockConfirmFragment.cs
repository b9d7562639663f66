/*
 * Runs the crew clock confirm screen: it shows the job, task and notes labels, lets the user
 * attach files from the camera, gallery or file picker, and offers a confirm button. Click
 * handlers push each user action into one CrewConfirmViewSubjects instance, and the
 * ICrewClockConfirmView observables expose those same subjects to the listener, which calls the
 * view methods back to update labels, show dialogs or navigate. The attachment path runs from the
 * add tap through the permission check or request, to the bottom sheet and an option tap, then to
 * an activity started for a result. OnActivityResult turns that result into FileSelectionResult
 * items emitted on OnAttachmentAdded, and LoadAttachments then renders the grid. The subjects and
 * the bottom sheet only exist after OnViewReady has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attachments;
using VelraNia.Mobile.UI.CrewClock;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Features.TimeTracking;
using VelraNia.Support.Droid.Features.TimeTracking.Notes;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.BottomSheet;
using Autofac;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain.Extensions;
using VelraNia.Mobile.Droid.Common.Extensions;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Attachments.Models;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Support.Droid.Common.Attachments;

namespace VelraNia.Support.Droid.Features.CrewClock
{
	public class CrewClockConfirmFragment : DrivenFragment, ICrewClockConfirmView
	{
		/// <summary>
		/// These request codes tell apart the callbacks in OnActivityResult and
		/// OnRequestPermissionsResult, so each one must stay distinct from the others.
		/// </summary>
		private const int RequestPermissionRequestCode = 1105;
		private const int TakePictureRequestCode = 1106;
		private const int UploadFileRequestCode = 1107;
		private const int OpenGalleryRequestCode = 1108;

		private const bool EnableClickEventForIndividualAttachment = true;

		/// <summary>
		/// The attachments grid is placed in the child fragment manager under this tag, and
		/// LoadAttachments looks the tag up to learn whether a previous grid is present.
		/// </summary>
		private const string AttachmentTag = "AttachmentsFragmentDynamic";
		
		/// <summary>
		/// Shared by the click handlers that call OnNext and by the interface observables that hand
		/// the subjects out; it is null until OnViewReady assigns it.
		/// </summary>
		private CrewConfirmViewSubjects _confirmViewSubjects;
		private ProgressDialog _progressDialog;
		private Button _clockInButton;
		private TextView _addAttachmentButton;
		private TextView _notesText;
		private TextView _notesEditLabel;
		private TextView _taskText;
		private TextView _jobText;
		private RelativeLayout _attachmentLayout;
		private FrameLayout _attachmentContainer;
		private LinearLayout _jobLayout;
		private LinearLayout _taskLayout;
		private BottomSheetDialog _addAttachmentBottomSheet;
		/// <summary>
		/// The camera output location comes from the capture intent in TakePicture and is read
		/// again in AttachCameraResult when the camera returns, so only one pending capture is
		/// tracked at a time.
		/// </summary>
		private Android.Net.Uri _cameraOutputUri;
		private Java.IO.File _cameraOutputFile;
		private AttachmentsGridViewFragment _attachmentsFrag;

		
		/// <summary>
		/// These explicit interface properties return the subjects themselves, so a subscriber
		/// receives every OnNext raised by the handlers below; they read the field at subscription
		/// time.
		/// </summary>
		IObservable<object> ICrewClockConfirmView.AddNotesTapped => _confirmViewSubjects.EditNotesTapSub;

		IObservable<string> ICrewClockConfirmView.NotesAdded => _confirmViewSubjects.NotesAddedSub;

		IObservable<object> ICrewClockConfirmView.AddAttachmentsTapped => _confirmViewSubjects.AddAttachmentsTapSub;

		IObservable<object> ICrewClockConfirmView.ConfirmTapped => _confirmViewSubjects.ConfirmTapSub;

		IObservable<AttachmentModel> ICrewClockConfirmView.OnAttachmentTapped => _confirmViewSubjects.OnAttachmentTapped;

		IObservable<object> ICrewClockConfirmView.TakePictureTapped => _confirmViewSubjects.TakePictureTapped;

		IObservable<object> ICrewClockConfirmView.AddFilesTapped => _confirmViewSubjects.AddFilesTapped;

		IObservable<object> ICrewClockConfirmView.OpenGalleryTapped => _confirmViewSubjects.OpenGalleryTapped;

		IObservable<System.Collections.Generic.IEnumerable<FileSelectionResult>> ICrewClockConfirmView.OnAttachmentAdded => _confirmViewSubjects.OnAttachmentAdded;

		IObservable<bool> ICrewClockConfirmView.PermissionStatusResult => _confirmViewSubjects.PermissionStatusResult;

		[Inject]
		private IViewFactory ViewFactory { get; set; }

		[Inject]
		private IAndroidNavigationFactory NavigationFactory { get; set; }

		[Inject]
		public ReportingService Reporting { get; set; }
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Fills the [Inject] properties; ViewFactory, NavigationFactory and Reporting stay
			// null until this runs.
			ServiceInjector.InjectProperties(this);
			return inflater.Inflate(Resource.Layout.fragment_crewclock_confirm, container, false);
		}
		
		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			base.OnViewReady(view, savedInstanceState);
			
			// A new instance is made on each OnViewReady call, so subscriptions taken earlier stay
			// attached to the previous instance.
			_confirmViewSubjects = new CrewConfirmViewSubjects();

			_clockInButton = view.FindViewById<Button>(Resource.Id.crewConfirm_clockIn_button);
			_addAttachmentButton = view.FindViewById<TextView>(Resource.Id.crewclock_add_attachment_button);
			_notesEditLabel = view.FindViewById<TextView>(Resource.Id.crewclock_confirm_notes_edit_text);
			_notesText = view.FindViewById<TextView>(Resource.Id.crewclock_confirm_notes_text);
			_taskText = view.FindViewById<TextView>(Resource.Id.crewConfirm_task_data_label);
			_jobText = view.FindViewById<TextView>(Resource.Id.crewConfirm_job_data_label);
			_attachmentLayout = view.FindViewById<RelativeLayout>(Resource.Id.crewclock_confirm_attachment_layout);
			_attachmentContainer = view.FindViewById<FrameLayout>(Resource.Id.crewclock_attachments_container);
			_jobLayout = view.FindViewById<LinearLayout>(Resource.Id.crewclock_confirm_job_section);
			_taskLayout = view.FindViewById<LinearLayout>(Resource.Id.crewclock_confirm_task_section);

			// Confirm and edit-notes emit the clicked view while add-attachment emits the
			// fragment, so listeners treat the payload only as a signal.
			_clockInButton.SetOnClickListener(new OnClickListener(v =>
			{
				_confirmViewSubjects.ConfirmTapSub.OnNext(v);
			}));
			
			_addAttachmentButton.SetOnClickListener(new OnClickListener(v =>
			{
				_confirmViewSubjects.AddAttachmentsTapSub.OnNext(this);
			}));
			
			_notesEditLabel.SetOnClickListener(new OnClickListener(v =>
			{
				_confirmViewSubjects.EditNotesTapSub.OnNext(v);
			}));
			
			// If building the sheet throws, the exception is reported and
			// _addAttachmentBottomSheet stays null; the show and hide helpers need it to be
			// non-null.
			SetupAddAttachmentBottomSheet();
		}

		public override void OnError(string message)
		{
			var dialog = VelraNia.Mobile.Droid.Common.Dialogs.ErrorAlert(Context, message);
			dialog.Show();
		}
		
		/// <summary>
		/// Camera results go to AttachCameraResult, which handles a cancelled capture itself.
		/// Picker and gallery results are read only when the result is Ok, and any other code is
		/// left to the base call.
		/// </summary>
		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == TakePictureRequestCode)
			{
				AttachCameraResult(resultCode);
			}
			else if (requestCode == UploadFileRequestCode || requestCode == OpenGalleryRequestCode)
			{
				if (resultCode == (int) Android.App.Result.Ok)
				{
					// The whole parsed collection goes out as one event, so a multi-select
					// produces a single OnAttachmentAdded notification.
					var result = VelraNia.Mobile.Droid.Common.Utils.GetFilesFromIntent(data);

					_confirmViewSubjects.OnAttachmentAdded.OnNext(result);
				}
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
			[GeneratedEnum] Permission[] grantResults)
		{
			// The add-attachment tap is replayed only when every result is Granted, which restarts
			// the flow the listener began; a denial does nothing. All over an empty grantResults
			// array is true, so an empty array also replays the tap.
			if (requestCode == RequestPermissionRequestCode)
			{
				if (grantResults.All(a => a == Permission.Granted))
				{
					Activity.RunOnUiThread(() =>
					{
						_confirmViewSubjects.AddAttachmentsTapSub.OnNext(this);
					});
				}
			}

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		/// <summary>
		/// Sets the button label, then tints it bright blue for clock in and dark blue otherwise;
		/// nothing happens when Activity is null.
		/// </summary>
		void ICrewClockConfirmView.ActionButton(string actionName, bool isClockIn)
		{
			Activity?.RunOnUiThread(() =>
			{
				_clockInButton.SetText(actionName, TextView.BufferType.Normal);
				if (isClockIn)
				{
					ViewCompat.SetBackgroundTintList(_clockInButton, ColorStateList.ValueOf(
						VelraNia.Mobile.Droid.Common.Utils.GetResourceColor(Context, Resource.Color.bright_blue)));
				}
				else
				{
					ViewCompat.SetBackgroundTintList(_clockInButton, ColorStateList.ValueOf(
						VelraNia.Mobile.Droid.Common.Utils.GetResourceColor(Context, Resource.Color.button_dark_blue)));
				}

				return;
			});
		}

		/// <summary>
		/// Each call creates and stores a new dialog, and HideLoading hides whichever one was
		/// stored last, so ShowLoading must run before HideLoading.
		/// </summary>
		void ICrewClockConfirmView.ShowLoading(string message)
		{
			_progressDialog = Dialogs.IndeterminateProgress(Context, message);
			_progressDialog.Show();
		}

		void ICrewClockConfirmView.HideLoading()
		{
			_progressDialog.Hide();
		}

		/// <summary>
		/// The cast yields null if the factory returns an INotesView that is not a
		/// NotesEditFragment.
		/// </summary>
		void ICrewClockConfirmView.OpenNotesView(NotesParams notesParam)
		{
			var notesFrag = ViewFactory.GetView<INotesView>(notesParam) as NotesEditFragment;
			NavigationFactory.GetNavigation().Push(notesFrag, "notes_edit_view", "Notes");
		}

		void ICrewClockConfirmView.ShowAttachmentSelector(bool show)
		{
			// Gone also removes the layout from the layout pass, unlike Invisible.
			_attachmentLayout.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
		}

		void ICrewClockConfirmView.PopToCrewClockIndexView()
		{
			// The null-conditional skips the pop when no navigation is returned.
			NavigationFactory.GetNavigation()?.PopToRoot();
		}

		void ICrewClockConfirmView.UpdateNotesLabel(string notes)
		{
			Activity.RunOnUiThread(() =>
			{
				// The notes text is hidden for null or empty notes and shown otherwise.
				_notesText.Visibility = string.IsNullOrEmpty(notes) ? ViewStates.Gone : ViewStates.Visible;
				if (!string.IsNullOrEmpty(notes))
				{
					_notesText.Text = notes;
				}
				_notesText.Text = notes;
			});
		}

		void ICrewClockConfirmView.UpdateJobLabel(string jobName)
		{
			Activity.RunOnUiThread(() =>
			{
				// Hides the whole job section, not only the label, when the name is null or empty.
				_jobLayout.Visibility = string.IsNullOrEmpty(jobName) ? ViewStates.Gone : ViewStates.Visible;
				_jobText.Text = jobName;
			});
		}

		void ICrewClockConfirmView.UpdateTaskLabel(string taskName)
		{
			Activity?.RunOnUiThread(() =>
			{
				// Behaves the same as the job label, but is skipped when the fragment has no
				// Activity.
				_taskLayout.Visibility = string.IsNullOrEmpty(taskName) ? ViewStates.Gone : ViewStates.Visible;
				_taskText.Text = taskName;
			});
		}

		void ICrewClockConfirmView.ShowSuccess(string message)
		{
			Activity?.RunOnUiThread(() =>
			{
				var dialog = Dialogs.SimpleAlert(Context, "Success!", message, "Ok");
				dialog.Show();
			});
		}

		void ICrewClockConfirmView.PopToConfirmView()
		{
			// Removes two screens from the navigation stack in one call.
			NavigationFactory.GetNavigation()?.Pop(2);
		}

		private void SetupAddAttachmentBottomSheet()
		{
			try
			{
				// Inflated with a null parent because the BottomSheetDialog hosts the view.
				var addAttachmentView = LayoutInflater.Inflate(Resource.Layout.bottomsheet_attachment_index_add_options, null);

				var takePicture = addAttachmentView.FindViewById<TextView>(Resource.Id.attachment_index_take_picture);
				var openGallery = addAttachmentView.FindViewById<TextView>(Resource.Id.attachment_index_open_gallery);
				var addFiles = addAttachmentView.FindViewById<TextView>(Resource.Id.attachment_index_add_files);

				_addAttachmentBottomSheet = new BottomSheetDialog(Context);
				_addAttachmentBottomSheet.SetContentView(addAttachmentView);
				
				takePicture.SetOnClickListener(new OnClickListener(tv =>
				{
					_confirmViewSubjects.TakePictureTapped.OnNext(this);
				}));
				
				openGallery.SetOnClickListener(new OnClickListener(tv =>
				{
					_confirmViewSubjects.OpenGalleryTapped.OnNext(this);
				}));
				
				addFiles.SetOnClickListener(new OnClickListener(tv =>
				{
					_confirmViewSubjects.AddFilesTapped.OnNext(this);
				}));
			}
			catch (Exception exception)
			{
				Reporting.HandledException(exception);
			}
		}

		private void ShowAttachmentBottomSheet()
		{
			// The IsShowing guard prevents a second Create and Show while the sheet is already
			// open.
			if (!_addAttachmentBottomSheet.IsShowing)
			{
				_addAttachmentBottomSheet.Create();
				_addAttachmentBottomSheet.Show();
			}
		}

		private void HideAttachmentBottomSheet()
		{
			if (_addAttachmentBottomSheet.IsShowing)
			{
				_addAttachmentBottomSheet.Dismiss();
			}
		}

		public void UpdateNotesEditLabel(string editNotesText)
		{
			Activity?.RunOnUiThread(() =>
			{
				_notesEditLabel.Text = editNotesText;
			});
		}

		public void LoadAttachments(IEnumerable<AttachmentModel> attachments)
		{
			Activity?.RunOnUiThread(() =>
			{
				try
				{
					// When no attachments are reported, the container is hidden and any existing
					// grid fragment is left in place.
					if (attachments.IsNullOrEmpty())
					{
						_attachmentContainer.Visibility = ViewStates.Gone;
						return;
					}

					// A grid found under the tag has its tracked reference disposed; the Replace
					// below swaps the container's fragment either way.
					if (ChildFragmentManager.FindFragmentByTag(AttachmentTag) != null)
					{
						_attachmentsFrag?.Dispose();
						_attachmentsFrag = null;
					}

					_attachmentsFrag = AttachmentsGridViewFragment.CreateInstance(attachments, showRemoveIcon: true);
					
					_attachmentContainer.Visibility = ViewStates.Visible;
					// Grid taps flow straight into the subject, so they surface on the
					// OnAttachmentTapped observable.
					_attachmentsFrag.AttachmentTapSub = _confirmViewSubjects.OnAttachmentTapped;

					ChildFragmentManager
						.BeginTransaction()
						.SetTransition((int) FragmentTransit.FragmentOpen)
						.Replace(Resource.Id.crewclock_attachments_container, _attachmentsFrag, AttachmentTag)
						.Commit();
				}
				catch (Exception exception)
				{
					Reporting.HandledException(exception);
				}
			});
		}

		public void OpenAttachmentIndex(int localClockEventId)
		{
			// The local clock event id is the parameter for the resolved index view, and the cast
			// yields null for any other fragment type.
			var attachmentsIndex = ViewFactory.GetView<IAttachmentIndexView>(localClockEventId) as AttachmentIndexFragment;

			NavigationFactory.GetNavigation().Push(attachmentsIndex, "attachment_index", "Attachments");
		}

		/// <summary>
		/// Returns a completed task straight away, because the photo arrives later through
		/// OnActivityResult. The output URI and file are read from the "output" and "output_file"
		/// extras of the intent built by the utility and are stored for AttachCameraResult.
		/// </summary>
		public Task TakePicture()
		{
			try
			{
				HideAttachmentBottomSheet();
				var intent = Utils.GetIntentWithFileForOpenCamera(Context);
				_cameraOutputUri = (Android.Net.Uri) intent.GetParcelableExtra("output");
				_cameraOutputFile = (Java.IO.File) intent.GetSerializableExtra("output_file");
				
				this.StartActivityForResult(intent, TakePictureRequestCode);
			}
			catch (Exception exception)
			{
				Reporting.HandledException(exception);
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Opens a chooser for any openable type with multi-select, and the files return under
		/// UploadFileRequestCode. Unlike TakePicture, this method does not catch exceptions.
		/// </summary>
		public void AddFiles()
		{
			HideAttachmentBottomSheet();
			
			//https://developer.android.com/guide/components/intents-common#GetFiles
			var intent = new Intent(Intent.ActionGetContent);
			intent.SetType("*/*");
			intent.AddCategory(Intent.CategoryOpenable);
			intent.PutExtra(Intent.ExtraAllowMultiple, true);
			
			this.StartActivityForResult(Intent.CreateChooser(intent, "Select a File"), UploadFileRequestCode);
		}
		
		/// <summary>
		/// Posts the work to the UI thread and returns at once; when Activity is null, no picker
		/// opens.
		/// </summary>
		public Task OpenGallery()
		{
			Activity?.RunOnUiThread(() =>
			{
				HideAttachmentBottomSheet();
			
				var galleryIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
				galleryIntent.PutExtra(Intent.ExtraAllowMultiple, true);
			
				StartActivityForResult(galleryIntent, OpenGalleryRequestCode);
			});
			
			return Task.CompletedTask;
		}

		/// <summary>
		/// On a non-Ok result this deletes the output URI reserved for the capture and stops. On
		/// Ok, the URI may be replaced by ScanMediaFromFileIfOldVersion and is then turned into one
		/// FileSelectionResult, which is emitted as a one-item array, the same shape the picker
		/// path sends.
		/// </summary>
		private void AttachCameraResult(int resultCode)
		{
			try
			{
				HideAttachmentBottomSheet();

				if (resultCode != (int) Result.Ok)
				{
					Utils.DeleteUri(Context, _cameraOutputUri);
					return;
				}
			
				_cameraOutputUri = Utils.ScanMediaFromFileIfOldVersion(Context, _cameraOutputFile, _cameraOutputUri);
			
				var fileSelectionResult = Utils.GetFileFromUri(_cameraOutputUri);
			
				_confirmViewSubjects.OnAttachmentAdded.OnNext(new []{fileSelectionResult});
			}
			catch (Exception exception)
			{
				Reporting.HandledException(exception);
			}
		}

		/// <summary>
		/// Emits true only when write storage, read storage and camera are all granted, and false
		/// if any one is missing. It never requests permissions; AskPermissionsRequired does that,
		/// and the answer arrives in OnRequestPermissionsResult.
		/// </summary>
		public void CheckPermissions()
		{
			var check1 = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.WriteExternalStorage);
			var check2 = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.ReadExternalStorage);
			var check3 = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.Camera);

			if (check1 == Permission.Granted && check2 == Permission.Granted && check3 == Permission.Granted)
			{
				_confirmViewSubjects.PermissionStatusResult.OnNext(true);
			}
			else
			{
				_confirmViewSubjects.PermissionStatusResult.OnNext(false);
			}
		}

		public void OpenDialogToChooseAttachmentOption()
		{
			Activity?.RunOnUiThread(() =>
			{
				ShowAttachmentBottomSheet();
			});
		}

		public void AskPermissionsRequired()
		{
			// The grant results come back under RequestPermissionRequestCode, where every one must
			// be granted for the add-attachment tap to be replayed.
			RequestPermissions(
				new[] {Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage},
				RequestPermissionRequestCode
			);
		}
		
		/// <summary>
		/// The delete visibility is set before the push, so the details screen opens with that
		/// state already applied; the null-conditional skips the push when no navigation is
		/// returned.
		/// </summary>
		public void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete)
		{
			var detailsFragment = ViewFactory.GetView<IAttachmentDetailsView>(attachmentDetailsParams) as AttachmentDetailsFragment;

			detailsFragment.SetDeleteVisibility(isDelete);
			
			NavigationFactory.GetNavigation()?.Push(detailsFragment, "attachment_details", "Attachment Details");
		}
	}
}
