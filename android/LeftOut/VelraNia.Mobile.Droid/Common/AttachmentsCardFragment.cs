/*
 * Shows a card that lists attachments and switches between the list and a "no attachments" label.
 * It opens a tapped attachment through the app's attachment service. The adapter is created lazily
 * by whichever of Attachments or OnCreate runs first, so data set before the view exists is kept
 * and shown once OnViewCreated attaches the adapter. Opening needs storage permission: without it,
 * the tapped attachment is parked in _pendingAttachmentToView, permission is requested, and
 * OnRequestPermissionsResult finishes the open.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Core.Attachments;
using VelraNia.Mobile.FileResolution;
using VelraNia.Support.Droid;
using Square.Picasso;

namespace VelraNia.Mobile.Droid.Common
{
    public class AttachmentsCardFragment : AndroidX.Fragment.App.Fragment, IAttachmentTappedListener
    {
        /// <summary>
        /// Request code for the storage permission asked for in OnAttachmentTapped and matched in
        /// OnRequestPermissionsResult.
        /// </summary>
        const int RequestPermissionStorage = 1;
        RecyclerView _attachments;
        TextView _noAttachments;
        AttachmentsAdapter _attachmentsAdapter;
        /// <summary>
        /// Attachment waiting on the storage permission result; set to null once it has been
        /// opened.
        /// </summary>
        AttachmentModel _pendingAttachmentToView;

        private bool _isEditable;
        /// <summary>
        /// Set from the isEditable XML attribute in OnInflate, false when the attribute is absent.
        /// </summary>
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                }
            }
        }

        /// <summary>
        /// Both accessors create the adapter if needed, so the list can be assigned before
        /// OnCreate; the setter also updates whether the list or the label is visible.
        /// </summary>
        public IEnumerable<AttachmentModel> Attachments
        {
            get
            {
                if (_attachmentsAdapter == null)
                {
                    _attachmentsAdapter = new AttachmentsAdapter();
                }

                return _attachmentsAdapter.Attachments;
            }
            set
            {
                if (_attachmentsAdapter == null)
                {
                    _attachmentsAdapter = new AttachmentsAdapter();
                }

                _attachmentsAdapter.Attachments = value;

                ToggleTextView();
            }
        }

        /// <summary>
        /// Does nothing until OnCreateView has found both views; OnViewCreated calls it again so a
        /// list assigned earlier gets the right visibility. An empty list shows the label and hides
        /// the list.
        /// </summary>
        private void ToggleTextView()
        {
            if (_noAttachments != null && _attachments != null)
            {
                if ((Attachments == null) || (!Attachments.Any()))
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
        
        /// <summary>
        /// Registers this fragment as the tap listener on the same adapter that the Attachments
        /// property may already have filled.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (_attachmentsAdapter == null)
            {
                _attachmentsAdapter = new AttachmentsAdapter();
            }
            _attachmentsAdapter.SetOnAttachmentTappedListener(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var root = inflater.Inflate(Resource.Layout.fragment_attachments, container, false);

            _attachments = root.FindViewById<RecyclerView>(Resource.Id.attachments_fragment_list);
            _noAttachments = root.FindViewById<TextView>(Resource.Id.attachments_fragment_noAttachmentsLbl);

            return root;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _attachments.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(Context));
            _attachments.SetAdapter(_attachmentsAdapter);

            ToggleTextView();
        }

        /// <summary>
        /// Reads the styled attributes from the layout tag, then recycles the TypedArray as Android
        /// requires.
        /// </summary>
        public override void OnInflate(Context context, IAttributeSet attrs, Bundle savedInstanceState)
        {
            base.OnInflate(context, attrs, savedInstanceState);

            var attr = context.ObtainStyledAttributes(attrs, Resource.Styleable.AttachmentsFragment);
            IsEditable = attr.GetBoolean(Resource.Styleable.AttachmentsFragment_isEditable, false);
            attr.Recycle();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, 
            [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            switch (requestCode)
            {
                case RequestPermissionStorage:
                    // Opens the pending attachment only if every requested permission was granted,
                    // then clears it so it is opened once.
                    if (grantResults.All(x => x == Permission.Granted))
                    {
                        if (_pendingAttachmentToView != null)
                        {
                            App.CreateAttachmentService().OpenAttachment(_pendingAttachmentToView.FileName,
                                _pendingAttachmentToView.BlobUrl,
                                _pendingAttachmentToView.LocalPath);
                            
                            _pendingAttachmentToView = null;
                        }
                    }
                    else
                    {
                        // After a denial the pending attachment stays set; the next tap that finds
                        // permission already granted opens it.
                        Dialogs.SimpleAlert(Context, "Attachment Permission", "VelraNia needs your permission for storage access to view attachments.", "Ok").Show();
                        
                    }
                    break;
            }
        }

        /// <summary>
        /// Opening requires WriteExternalStorage; when it is missing, both write and read access
        /// are requested together.
        /// </summary>
        public void OnAttachmentTapped(AttachmentModel attachment)
        {
            var perms = ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.WriteExternalStorage);
            if (perms != Permission.Granted)
            {
                _pendingAttachmentToView = attachment;
                RequestPermissions(new[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage }, RequestPermissionStorage);
            }
            else
            {
                // With permission already granted, an attachment still pending from an earlier
                // denied request is opened in place of the one just tapped, and then cleared.
                if (_pendingAttachmentToView != null)
                {
                    App.CreateAttachmentService().OpenAttachment(_pendingAttachmentToView.FileName,
                        _pendingAttachmentToView.BlobUrl,
                        _pendingAttachmentToView.LocalPath);
                
                    _pendingAttachmentToView = null;
                }
                else
                {
                    App.CreateAttachmentService().OpenAttachment(attachment.FileName, attachment.BlobUrl, attachment.LocalPath);
                }
            }
        }
    }
}
