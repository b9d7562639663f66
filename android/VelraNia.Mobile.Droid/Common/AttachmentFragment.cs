/*
 * Lists a screen's attachments and keeps the list in step with AttachmentService. Created
 * attachments are appended and deleted ones are filtered out by id. After each change, the full
 * list is passed as domain attachments to attachmentSelectedListener when one is set. New
 * attachments come through the inherited camera, picker and gallery flows. Tapping a row opens an
 * action sheet that deletes the attachment after confirmation or opens it, and a label replaces
 * the list whenever it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Core.Attachments;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Services;
using Square.Picasso;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Storage;
using VelraNia.Support.Droid;
using AttachmentCreatedEventArgs = VelraNia.Mobile.Services.Attachments.AttachmentCreatedEventArgs;
using AttachmentDeletedEventArgs = VelraNia.Mobile.Services.Attachments.AttachmentDeletedEventArgs;

namespace VelraNia.Mobile.Droid.Common
{
    [Obsolete]
    public class AttachmentsFragment : AttachmentBaseFragment, IAttachmentTappedListener
    {
        /// <summary>
        /// Receives the whole current list after each create or delete; when it is null, nothing is
        /// notified.
        /// </summary>
        IOnAttachmentSelectedListener attachmentSelectedListener;

        RecyclerView _attachmentsView;
        TextView attachmentText;

        const string AS_TAKE_PHOTO = "Take a Photo";
        const string AS_PICK_PHOTO = "Pick a Photo";
        const string AS_PICK_FILE = "Attach a File";
        const string AS_DELETE_ATT = "Remove Attachment";
        const string AS_VIEW_IMAGE = "View Image";
        const string AS_OPEN_FILE = "Open File";

        AttachmentsAdapter _attachmentsAdapter;

        /// <summary>
        /// Creates the adapter lazily, as OnCreate does, so the list can be assigned before the
        /// fragment is created; the setter also refreshes visibility.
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

                ToggleVisibility();

                _attachmentsAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Does nothing until OnViewCreated has found both views; it is called again there and in
        /// OnResume so visibility matches a list assigned earlier.
        /// </summary>
        void ToggleVisibility()
        {
            if (attachmentText != null && _attachmentsView != null)
            {
                if ((Attachments == null) || (!(Attachments.Any())))
                {
                    attachmentText.Visibility = ViewStates.Visible;
                    _attachmentsView.Visibility = ViewStates.Gone;
                }
                else
                {
                    attachmentText.Visibility = ViewStates.Gone;
                    _attachmentsView.Visibility = ViewStates.Visible;
                }
            }
        }

        public static AttachmentsFragment CreateInstance()
        {
            return new AttachmentsFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (_attachmentsAdapter == null)
            {
                _attachmentsAdapter = new AttachmentsAdapter();
            }
            // Registers this fragment for row taps, which OnAttachmentTapped answers with the
            // action sheet.
            _attachmentsAdapter.SetOnAttachmentTappedListener(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_timeclock_attachment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The label text is set in code, replacing whatever the layout holds.
            attachmentText = view.FindViewById<TextView>(Resource.Id.attachment_text);
            attachmentText.Text = "No attachments available";
            _attachmentsView = view.FindViewById<RecyclerView>(Resource.Id.attachment_recyclerview);

            ToggleVisibility();

            _attachmentsView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(Context));
            _attachmentsView.SetAdapter(_attachmentsAdapter);
        }

        public override void OnResume()
        {
            base.OnResume();

            ToggleVisibility();
        }


        protected override void OnAttachmentsCreated(object sender, AttachmentCreatedEventArgs args)
        {
            base.OnAttachmentsCreated(sender, args);

            try
            {
                // Built lazily: the current rows followed by the new entities, converted with the
                // user's date format. The adapter setter materializes it, so two existing rows
                // plus one created attachment give three rows keyed 0 to 2.
                IEnumerable<AttachmentModel> attachments =
                    _attachmentsAdapter.Attachments.Concat(
                        args.Attachments.Select(a => AttachmentModel.FromEntity(a, App.User.DateTimeFormat)));

                _attachmentsAdapter.Attachments = attachments;
                Attachments = attachments;

                // Also lazy: the listener gets a sequence that converts each model back to a
                // domain attachment as it is enumerated.
                var attachmentEntities = Attachments.Select(x => x.AsAttachment());

                attachmentSelectedListener?.OnAttachmentSelected(attachmentEntities);
            }
            catch (Exception ex)
            {
                App.Reporting.HandledException(ex);
                Toast.MakeText(Context, "Sorry, there was an error when creating the attachment.",
                        ToastLength.Long)
                    .Show();
            }
            }

        /// <summary>
        /// Applies the update through RunOnUiThread, since it changes views and the adapter.
        /// </summary>
        protected override void OnAttachmentDelete(object sender, VelraNia.Mobile.Services.Attachments.AttachmentDeletedEventArgs args)
        {
            base.OnAttachmentDelete(sender, args);

            Activity.RunOnUiThread(() =>
            {
                try
                {
                    DismissAttachmentProgress();

                    // Removes every row whose AttachmentId matches, so three rows with one match
                    // leave two, re-keyed 0 and 1.
                    var attachments = _attachmentsAdapter.Attachments
                        .Where(x => x.AttachmentId != args.AttachmentId);

                    _attachmentsAdapter.Attachments = attachments;
                    Attachments = attachments;

                    var attachmentEntities = Attachments.Select(x => x.AsAttachment());
                    attachmentSelectedListener?.OnAttachmentSelected(attachmentEntities);
                }
                catch (Exception ex)
                {
                    App.Reporting.HandledException(ex);
                    Toast.MakeText(Context, "Sorry, there was an error when removing the attachment.",
                        ToastLength.Long)
                        .Show();
                }
            });
        }

        /// <summary>
        /// Shows an action sheet titled with the file name; the delete item asks for confirmation
        /// first, and Cancel leaves everything unchanged.
        /// </summary>
        public void OnAttachmentTapped(AttachmentModel attachmentModel)
        {
            Dialogs.IconActionSheet(Context, attachmentModel.FileName, new[] { new Dialogs.ActionSheetItem
            {
                Icon = Resource.Drawable.ic_delete_grey_700_24dp,
                Text = AS_DELETE_ATT,
                Callback = () =>
                {
                    Dialogs.SimpleConfirm(Context, AS_DELETE_ATT, "Are you sure you wish to remove this attachments?",
                        AS_DELETE_ATT, () =>
                        {
                            // Rebuilds a domain attachment from the row's fields for the service;
                            // the list itself changes only in OnAttachmentDelete, when the service
                            // raises its deleted event.
                            AttachmentService.DeletedAttachment(new Domain.Attachment
                            {
                                AttachmentId = attachmentModel.AttachmentId,
                                BlobName = attachmentModel.BlobName,
                                BlobUrl = attachmentModel.BlobUrl,
                                DateCreated = attachmentModel.DateCreated,
                                FileName = attachmentModel.FileName,
                                LocalPath = attachmentModel.LocalPath,
                                SizeBytes = attachmentModel.SizeBytes,
                                Type = attachmentModel.FileType
                            });
                        }, "Cancel").Show();
                }
            }, new Dialogs.ActionSheetItem
            {
                Icon = Resource.Drawable.ic_open_in_new_grey_700_24dp,
                Text = AS_VIEW_IMAGE,
                Callback = () => { AttachmentService.OpenAttachment(attachmentModel.FileName, attachmentModel.BlobUrl, attachmentModel.LocalPath); }
            } }).Show();
        }
    }
}
