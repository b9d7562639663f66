/*
 * Android fragment that shows one attachment. Images load into a full image view; other file types
 * show a type icon with the file name, date and size. The options menu offers open and delete, and
 * taps on them are reported as events through OpenTapped and DeleteTapped. The delete item is
 * hidden when SetDeleteVisibility(false) was called before the menu is prepared. Views are looked
 * up in OnViewCreated, so LoadAttachment works only after that, and UI updates and toasts are
 * posted to the UI thread.
 */
using System;
using System.Reactive.Subjects;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.UI.Attachments;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using Square.Picasso;
using VelraNia.Mobile.Services;

namespace VelraNia.Mobile.Droid.Common.Attachments
{
	public class AttachmentDetailsFragment : DrivenFragment, IAttachmentDetailsView
	{
		/// <summary>
		/// Arguments key read by OnPrepareOptionsMenu; if the key is missing, the delete item is
		/// shown.
		/// </summary>
		public const string ShowDeleteOptionFlag = "show_delete";

		private readonly Subject<object> _deleteTapped = new Subject<object>();
		private readonly Subject<object> _backButtonTapped = new Subject<object>();
		private readonly Subject<object> _openTapped = new Subject<object>();

		private ImageView _attchmentImage;
		private ImageView _thumbnailImage;
		private RelativeLayout _imageContainer;
		private RelativeLayout _thumbnailContainer;
		private TextView _thumbnailName;
		private TextView _thumbnailSize;


		/// <summary>
		/// Receives exceptions caught while loading an attachment, so they are reported instead of
		/// escaping on the UI thread.
		/// </summary>
		[Inject] private ReportingService Reporting { get; set; }

		public IObservable<object> DeleteTapped => _deleteTapped;
		
		public IObservable<object> BackButtonTapped => _backButtonTapped;
		
		public IObservable<object> OpenTapped => _openTapped;

		public void CloseAttachmentsDetails()
		{
			// Leaves this screen by popping the navigation stack.
			NavigationHelper.Pop();
		}

		public void LoadAttachment(AttachmentModel attachment)
		{
			Activity.RunOnUiThread(() =>
			{
				try
				{
					// Image files are loaded from their blob URL by Picasso; every other type
					// switches to the thumbnail layout.
					if (attachment.FileType == FileContentType.FileType.Image)
					{
						_imageContainer.Visibility = ViewStates.Visible;
						_thumbnailContainer.Visibility = ViewStates.Gone;

						Picasso.With(Context).Load(attachment.BlobUrl).Into(_attchmentImage);
					}
					else
					{
						_imageContainer.Visibility = ViewStates.Gone;
						_thumbnailContainer.Visibility = ViewStates.Visible;

						var thumbnailImageResource = Utils.GetThumbnailImageResource(attachment.FileType);

						// DateCreated values of MinValue and MaxValue are treated as having no
						// date, and only then is the date prefix left out.
						var sizeLabel =
							attachment.DateCreated == DateTime.MinValue || attachment.DateCreated == DateTime.MaxValue
								? ""
								: $"{attachment.DateCreated.ToShortDateString()},";

						_thumbnailImage.SetImageResource(thumbnailImageResource);
						// Trim drops the leading space when no date is shown, so a size of 12
						// gives "12 kb" rather than " 12 kb".
						_thumbnailSize.Text = $"{sizeLabel} {attachment.SizeBytes} kb".Trim();
						_thumbnailName.Text = attachment.FileName;
					}
				}
				catch (Exception e)
				{
					Reporting.HandledException(e);
				}
			});
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Injection runs here, before the view exists, so Reporting is already set by the time
			// LoadAttachment can run.
			ServiceInjector.InjectProperties(this);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Without this flag, the fragment's options menu callbacks are not called.
			HasOptionsMenu = true;

			var view = inflater.Inflate(Resource.Layout.fragment_attachment_details, container, false);

			return view;
		}

		public override void OnError(string message)
		{
			Activity.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			(Activity as AppCompatActivity).SupportActionBar.Show();

			// LoadAttachment uses these fields, so it has to be called after this method has run.
			_attchmentImage = view.FindViewById<ImageView>(Resource.Id.attachment_details_image_view);
			_thumbnailImage = view.FindViewById<ImageView>(Resource.Id.attachment_details_thumbnail_image);
			_imageContainer = view.FindViewById<RelativeLayout>(Resource.Id.attachment_details_image_container);
			_thumbnailContainer = view.FindViewById<RelativeLayout>(Resource.Id.attachment_details_thumbnail_container);
			_thumbnailName = view.FindViewById<TextView>(Resource.Id.attachment_details_thumbnail_name_label);
			_thumbnailSize = view.FindViewById<TextView>(Resource.Id.attachment_details_thumbnail_size_label);

			base.OnViewCreated(view, savedInstanceState);
		}

		public void SetDeleteVisibility(bool showDelete = true)
		{
			// Replaces any existing Arguments with a bundle holding only this flag. It must be
			// called before the menu is prepared for the setting to take effect.
			var bundle = new Bundle();
			bundle.PutBoolean(ShowDeleteOptionFlag, showDelete);

			Arguments = bundle;
		}

		public override void OnPrepareOptionsMenu(IMenu menu)
		{
			// Null Arguments or a missing flag both default to true, so delete is removed only
			// when false was stored explicitly.
			if (!(Arguments?.GetBoolean(ShowDeleteOptionFlag, true) ?? true))
			{
				menu.RemoveItem(Resource.Id.action_attachment_details_delete);
			}

			base.OnPrepareOptionsMenu(menu);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.toolbar_attachment_details, menu);

			base.OnCreateOptionsMenu(menu, inflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Both handlers emit this fragment as the event value, and the two ids are checked
			// independently.
			if (item.ItemId == Resource.Id.action_attachment_details_open)
			{
				_openTapped.OnNext(this);
			}

			if (item.ItemId == Resource.Id.action_attachment_details_delete)
			{
				_deleteTapped.OnNext(this);
			}

			// Every item, including ones not listed here, is reported as handled.
			return true;
		}

		public void ShowStatusMessage(string message)
		{
			Activity.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
		}
		
		public void ShowDeleteConfirmation(string title, string message, Action<bool, Exception> callback)
		{
			Activity.RunOnUiThread(() =>
			{
				Dialogs
					.Confirm(
						context: Context,
						title: title,
						message: message,
						positiveAction: (result) =>
						{
							// The callback runs only when the user confirms, with true and no
							// error; choosing Cancel invokes nothing.
							if (result)
							{
								callback?.Invoke(true, null);
							}
						}, 
						positiveText: "Remove Attachments",
						negativeText: "Cancel")
					.Show();
			});
		}
	}
}
