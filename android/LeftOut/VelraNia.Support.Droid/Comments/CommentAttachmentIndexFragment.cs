/*
 * Android fragment that lists a comment's attachments in a vertical RecyclerView under a search
 * box, and reports each tap outward as an attachment id through OnAttachmentTapped. OnViewReady
 * finds the views and wires up the adapter, so SetAttachments and SetSearchHint depend on it
 * having run first. Navigation to other views, including the attachment details screen, goes
 * through the injected navigation factory. When CalledFromAddEdit receives true, the action bar is
 * tinted while the fragment is shown and set back to the standard blue on pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Views;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Common.Attachments;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using IView = VelraNia.Mobile.Views.IView;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Support.Droid.Comments
{
	public class CommentAttachmentIndexFragment : DrivenFragment, ICommentAttachmentIndexView, SearchView.IOnQueryTextListener, SearchView.IOnCloseListener
	{
		private SearchView _searchView;
		private RecyclerView _attachments;
		private TextView _noAttachmentsText;
		private LinearLayout _attachmentsContainer;

		/// <summary>
		/// Relays the adapter's click events as plain attachment ids, so subscribers get only the
		/// id and never the model.
		/// </summary>
		private readonly Subject<Guid> _onAttachmentTapped = new Subject<Guid>();

		private AttachmentIndexAdapter _attachmentsAdapter;

		/// <summary>
		/// Set by CalledFromAddEdit and read in OnPause to decide whether the action bar colour has
		/// to be restored.
		/// </summary>
		private bool _isFromAddEditComment;

		public IObservable<Guid> OnAttachmentTapped => _onAttachmentTapped;

		[Inject] private IAndroidNavigationFactory _navigationFactory { get; set; }
		[Inject] private IViewFactory _viewFactory { get; set; }

		public override void OnCreate(Bundle savedInstanceState)
		{
			// Properties are injected before the base call, so they are already set when
			// base.OnCreate runs.
			ServiceInjector.InjectProperties(this);

			base.OnCreate(savedInstanceState);			
		}
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_comment_attachment_index, container, false);
		}

		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			base.OnViewReady(view, savedInstanceState);

			_searchView = view.FindViewById<SearchView>(Resource.Id.comment_attachment_index_search);
			// Keeps the search field expanded instead of collapsed to an icon, and ClearFocus
			// stops it from holding focus when the view appears.
			_searchView.SetIconifiedByDefault(false);
			_searchView.ClearFocus();
			_searchView.SetOnQueryTextListener(this);
			_searchView.SetOnCloseListener(this);

			_attachmentsAdapter = new AttachmentIndexAdapter();
			// Only the AttachmentId of the clicked model is forwarded.
			_attachmentsAdapter.ClickAttachmentSubject.Subscribe(a => _onAttachmentTapped.OnNext(a.AttachmentId));
			_attachmentsContainer = view.FindViewById<LinearLayout>(Resource.Id.comment_attachment_container);
			_noAttachmentsText = view.FindViewById<TextView>(Resource.Id.comment_attachment_no_attachments);
			_attachments = view.FindViewById<RecyclerView>(Resource.Id.comment_attachment_index_attachments_recycler);
			_attachments.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
			_attachments.SetAdapter(_attachmentsAdapter);
		}

		public override void OnPause()
		{
			base.OnPause();

			if (_isFromAddEditComment)
			{
				(Activity as AppCompatActivity).SupportActionBar
					.SetBackgroundDrawable(new ColorDrawable(Utils.GetResourceColor(Context, Resource.Color.velrania_blue)));
			}
		}

		public bool SetAttachments(IEnumerable<AttachmentModel> attachmentList)
		{
			// The UI work is posted to the UI thread, and the method returns true before that work
			// has run; if the fragment has no Activity, nothing is shown, yet it still returns
			// true.
			Activity?.RunOnUiThread(() =>
			{
				// A null or empty list hides the list container and shows the empty-state text
				// instead.
				if (attachmentList.IsNullOrEmpty())
				{
					_attachmentsContainer.Visibility = ViewStates.Gone;
					_noAttachmentsText.Visibility = ViewStates.Visible;

					return;
				}

				_attachmentsContainer.Visibility = ViewStates.Visible;
				_noAttachmentsText.Visibility = ViewStates.Gone;

				// Keys are consecutive positions over the non-null items only, so the keys stay
				// dense. For example, [a, null, b] gives {0: a, 1: b}.
				var i = 0;
				_attachmentsAdapter.Attachments = attachmentList.Where(a => a != null).ToDictionary(_ => i++);
				_attachmentsAdapter.NotifyDataSetChanged();
			});

			return true;
		}

		public bool SetSearchHint(string text)
		{
			// Sets the view directly, so it must be called on the UI thread after OnViewReady.
			_searchView.QueryHint = text;

			return true;
		}

		public override void OnError(string message)
		{
			Toast.MakeText(Context, message, ToastLength.Short).Show();
		}

		public bool OnQueryTextChange(string newText)
		{
			// Returning true marks text changes as handled; no filtering happens here.
			return true;
		}

		public bool OnQueryTextSubmit(string newText)
		{
			// Returning false lets the SearchView run its default submit handling.
			return false;
		}

		public bool OnClose()
		{
			// Returning true tells the SearchView the close was handled, which overrides its
			// default clear-and-collapse behaviour.
			return true;
		}

		public void NavigateToView(IView view, string tag, string title)
		{
			// Only views that are DrivenFragment instances are pushed as themselves; any other
			// IView reaches Push as null. If no navigation is available, the call is skipped.
			_navigationFactory.GetNavigation()?.Push(view as DrivenFragment, tag, title);
		}

		public void CalledFromAddEdit(bool isFromAddEditComment)
		{
			_isFromAddEditComment = isFromAddEditComment;

			// Tints the action bar with the dark primary colour; OnPause switches it back to the
			// blue, so this tint lasts only while this fragment is active. Requires the fragment
			// to be attached to an AppCompatActivity.
			if (_isFromAddEditComment)
			{
				(Activity as AppCompatActivity).SupportActionBar
					.SetBackgroundDrawable(new ColorDrawable(Utils.GetResourceColor(Context, Resource.Color.primary_dark)));
			}
		}

		public void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete)
		{
			// The factory builds the details view from the params. The delete flag is stored in
			// the fragment's Arguments before the push, so its options menu can read the flag when
			// the menu is prepared.
			var detailsFragment = _viewFactory.GetView<IAttachmentDetailsView>(attachmentDetailsParams) as AttachmentDetailsFragment;

			detailsFragment.SetDeleteVisibility(isDelete);
			_navigationFactory.GetNavigation()?.Push(detailsFragment, "attachment_details", "Attachment Details");
		}

		public bool SelectElement(object record)
		{
			return true;
		}

		public bool RefreshData()
		{
			return true;
		}
	}
}
