/*
 * Shows a list of attachments in a RecyclerView, or a localized "no attachments" text when the
 * list is empty, and opens a tapped attachment through the attachment service. The adapter is
 * created by whichever runs first, the Attachments property or OnCreate, so attachments can be
 * assigned before any view exists; ToggleTextView waits for both views, and OnViewCreated applies
 * it again. A tap while external file permissions are missing stores the attachment and launches a
 * permission request. The callback opens the stored attachment only if every permission was
 * granted, and otherwise shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.UI;
using Java.Lang;
using Exception = System.Exception;
using String = System.String;

namespace VelraNia.Mobile.Droid.Common
{
    public class AttachmentsCardFragment : Fragment, IAttachmentTappedListener
    {
        private RecyclerView _attachments;
        private TextView _noAttachments;

        private AttachmentsAdapter _attachmentsAdapter;

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                }
            }
        }

        public IEnumerable<AttachmentModel> Attachments
        {
            get
            {
                // Created here if needed, so the list can be read or set before OnCreate has run.
                _attachmentsAdapter ??= new AttachmentsAdapter();

                return _attachmentsAdapter.Attachments;
            }
            set
            {
                _attachmentsAdapter ??= new AttachmentsAdapter();

                _attachmentsAdapter.Attachments = value;

                // Does nothing until OnCreateView has found both views.
                ToggleTextView();
            }
        }

        [Inject]
        private IAttachmentServiceV2 _attachmentService { get; set; }

        /// <summary>
        /// Holds the tapped attachment across the permission request. Only one is kept, so a second
        /// tap before the result replaces the first.
        /// </summary>
        private AttachmentModel _pendingAttachmentToView;

        private AndroidX.Activity.Result.ActivityResultLauncher _multiplePermissionActivityResultLauncher;
        bool _isEditable;

        private void ToggleTextView()
        {
            // Both views are null before OnCreateView, so calls made earlier change nothing.
            if (_noAttachments != null
                && _attachments != null)
            {
                if (Attachments.IsNullOrEmpty())
                {
                    _noAttachments.Visibility = ViewStates.Visible;
                    _attachments.Visibility = ViewStates.Gone;
                }
                else
                {
                    _noAttachments.Visibility = ViewStates.Gone;
                    _attachments.Visibility = ViewStates.Visible;
                }
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            

            // Properties are injected only while the service is still unset.
            if (_attachmentService == null)
            {
                ServiceInjector.InjectProperties(this);
            }

            _attachmentsAdapter ??= new AttachmentsAdapter();

            // Taps in the list come back to this fragment through OnAttachmentTapped.
            _attachmentsAdapter.SetOnAttachmentTappedListener(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // OnAttachmentTapped uses this launcher to ask for missing permissions, and the result
            // arrives in OnMultiplePermissionCallback.
            _multiplePermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnMultiplePermissionCallback);

            var view = inflater.Inflate(Resource.Layout.attachments_fragment_layout, container, false);

            _attachments = view.FindViewById<RecyclerView>(Resource.Id.attachments);

            _noAttachments = view.FindViewById<TextView>(Resource.Id.no_attachments);

            _noAttachments.Text = LocalizedStrings.NoAttachmentsAvailable;

            var attachmentHeader = view.FindViewById<TextView>(Resource.Id.attachments_header);

            attachmentHeader.Text = LocalizedStrings.Attachments;

            return view;
        }

        private void OnMultiplePermissionCallback(object sender, Dictionary<string, bool> results)
        {
            // Every permission must be granted. For example, {read: true, write: false} goes to
            // the alert, and an empty result also goes to the alert.
            if (!results.IsNullOrEmpty() &&
                results.All(a => a.Value))
            {
                if (_pendingAttachmentToView != null)
                {
                    _attachmentService.OpenAttachment(_pendingAttachmentToView.FileName, _pendingAttachmentToView.BlobUrl, _pendingAttachmentToView.LocalPath);

                    // Cleared so a later granted result does not open the same file again.
                    _pendingAttachmentToView = null;
                }

                return;
            }

            // On a denial the pending attachment is kept, so a later result that grants everything
            // still opens it.
            Dialogs.SimpleAlert(Context, LocalizedStrings.AttachmentPermission, LocalizedStrings.NeedsYourPermissionForStorageAccessToViewAttachments)
                   .Show();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The list gets its layout manager and the adapter from OnCreate only now, after
            // OnCreateView has found it.
            _attachments.SetLayoutManager(new LinearLayoutManager(Context));

            _attachments.SetAdapter(_attachmentsAdapter);

            ToggleTextView();
        }

        public override void OnInflate(Android.Content.Context context, Android.Util.IAttributeSet attrs, Bundle savedInstanceState)
        {
            base.OnInflate(context, attrs, savedInstanceState);

            // Runs when the fragment is declared in layout XML. It reads is_editable, defaulting
            // to false, and writes the field directly instead of going through the setter.
            var attributes = Context.ObtainStyledAttributes(attrs, Resource.Styleable.AttachmentsFragment);

            _isEditable = attributes.GetBoolean(Resource.Styleable.AttachmentsFragment_is_editable, false);

            attributes.Recycle();
        }

        public void OnAttachmentTapped(AttachmentModel attachmentModel)
        {
            var missingPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context);

            // With nothing missing, the attachment opens at once without a request.
            if (!missingPermissions.IsNullOrEmpty())
            {
                _pendingAttachmentToView = attachmentModel;

                _multiplePermissionActivityResultLauncher.Launch(missingPermissions.ToArray());
                return;
            }

            _attachmentService.OpenAttachment(attachmentModel.FileName, attachmentModel.BlobUrl, attachmentModel.LocalPath);
        }
    }
}
