/*
 * Shows a comment's attachments in a vertical RecyclerView and reports row taps as attachment ids
 * through an observable. Callers supply the data through SetAttachments, which switches between
 * the list container and a "no attachments" label. CalledFromAddEdit tints the support action bar
 * with lime_green_60 while the screen is open, and OnPause sets lime_green again only on that
 * path. The search view listeners return fixed values and do not read the query text. Navigation
 * requests are pushed through NavigationHelper.
 */
using System;
using Android.OS;
using Android.Views;
using System.Collections.Generic;
using VelraNia.Mobile.UI.Comments;
using System.Reactive;
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Fragments;
using System.Linq;
using VelraNia.Mobile.Droid.Navigation;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.UI.Attachments;
using VelraNia.Mobile.Views;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentAttachmentIndexFragment : DrivenFragment, ICommentAttachmentIndexView, ICommunicationChildView, SearchView.IOnQueryTextListener, SearchView.IOnCloseListener
    {
        SearchView _searchView;
        TextView _noAttachmentsText;
        LinearLayout _attachmentsContainer;

        /// <summary>
        /// Fed only by the adapter's click subscription in OnViewReady. Callers see it as an
        /// IObservable.
        /// </summary>
        private readonly Subject<Guid> _onAttachmentTapped = new Subject<Guid>();
        public IObservable<Guid> OnAttachmentTapped { get { return _onAttachmentTapped; } }

        private AttachmentIndexAdapter _attachmentsAdapter;

        [Inject] private IViewFactory _viewFactory { get; set; }

        /// <summary>
        /// Set by CalledFromAddEdit and read in OnPause to decide whether to set the action bar
        /// colour back.
        /// </summary>
        bool _isFromAddEditComment = false;

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Injection runs before base.OnCreate, so the [Inject] properties such as _viewFactory
            // are filled before any base lifecycle code runs.
            ServiceInjector.InjectProperties(this);
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_comment_attachment_index, container, false);
            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _searchView = view.FindViewById<SearchView>(Resource.Id.searchView);
            // Keeps the search field expanded instead of collapsed to an icon, and removes its
            // initial focus.
            _searchView.SetIconifiedByDefault(false);
            _searchView.ClearFocus();
            _searchView.SetOnQueryTextListener(this);
            _searchView.SetOnCloseListener(this);
            _attachmentsAdapter = new AttachmentIndexAdapter();
            // Each adapter click is reduced to its AttachmentId before being republished to
            // OnAttachmentTapped subscribers.
            _attachmentsAdapter.ClickAttachmentSubject.Subscribe(a =>
            {
                _onAttachmentTapped.OnNext(a.AttachmentId);
            });

            _attachmentsContainer = view.FindViewById<LinearLayout>(Resource.Id.attachment_index_attachments_container);
            _noAttachmentsText = view.FindViewById<TextView>(Resource.Id.attachment_index_no_attachments_text);

            var attachmentsView = view.FindViewById<RecyclerView>(Resource.Id.attachment_index_container_attachment_recyclerview);
            attachmentsView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            attachmentsView.SetAdapter(_attachmentsAdapter);
            _noAttachmentsText.Text = LocalizedStrings.NoAttachments;
        }

        public override void OnPause()
        {
            base.OnPause();

            // Only screens opened from add/edit changed the bar to lime_green_60, so only they set
            // lime_green on pause.
            if (_isFromAddEditComment)
            {
                AppCompatActivity activity = Activity as AppCompatActivity;
                activity.SupportActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Common.Utils.GetResourceColor(Context, Resource.Color.lime_green)));
            }
        }

        /// <summary>
        /// Uses views found in OnViewReady, so it needs the view to be ready first. If Activity is
        /// null nothing is updated, but it still returns true. Null entries are dropped before
        /// indexing: [a, null, b] gives the adapter two items. A list that holds only nulls is not
        /// empty, so it shows the container with zero rows rather than the label.
        /// </summary>
        public bool SetAttachments(IEnumerable<AttachmentModel> attachmentList)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Covers both a null list and an empty one.
                if (attachmentList.IsNullOrEmpty())
                {
                    _attachmentsContainer.Visibility = ViewStates.Gone;
                    _noAttachmentsText.Visibility = ViewStates.Visible;
                }
                else
                {
                    _attachmentsContainer.Visibility = ViewStates.Visible;
                    _noAttachmentsText.Visibility = ViewStates.Gone;
                    _attachmentsAdapter.Attachments = attachmentList.Where(a => a != null).IndexedByRow();
                    _attachmentsAdapter.NotifyDataSetChanged();
                }
            });
            return true;
        }

        public bool SetSearchHint(string text)
        {
            // Not marshalled to the UI thread like SetAttachments, so it must be called on the UI
            // thread after OnViewReady.
            _searchView.QueryHint = text;
            return true;
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        /// <summary>
        /// Returning true tells SearchView the text change is handled here.
        /// </summary>
        public bool OnQueryTextChange(string newText)
        {
            return true;
        }

        public bool OnQueryTextSubmit(string newText)
        {
            // Returning false leaves the submit to SearchView's default handling.
            return false;
        }

        public bool OnClose()
        {
            // Returning true overrides SearchView's default clearing and collapsing on close.
            return true;
        }

        public void NavigateToView(IView view, string tag, string title)
        {
            NavigationHelper.Push(view as DrivenFragment, tag, title);
        }

        /// <summary>
        /// Requires the fragment to be attached to an AppCompatActivity, because the cast result is
        /// used without a null check.
        /// </summary>
        public void CalledFromAddEdit(bool isFromAddEditComment)
        {
            _isFromAddEditComment = isFromAddEditComment;

            if (_isFromAddEditComment)
            {
                AppCompatActivity activity = Activity as AppCompatActivity;
                activity.SupportActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Common.Utils.GetResourceColor(Context, Resource.Color.lime_green_60)));
            }
        }

        public void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool canDelete)
        {
            // The factory result is cast to the concrete fragment so that delete visibility can be
            // set before the view is pushed.
            var view = _viewFactory.GetView<IAttachmentDetailsView>(attachmentDetailsParams) as Common.Attachments.AttachmentDetailsFragment;
            view.SetDeleteVisibility(canDelete);
            NavigationHelper.Push(view, "attachment_details", LocalizedStrings.AttachmentDetails);
        }

        /// <summary>
        /// These interface members do no work here and report success.
        /// </summary>
        public bool SelectElement(object record)
        {
            return true;
        }

        public bool RefreshData()
        {
            return true;
        }

        public void DismissKeyboard()
        {

        }
    }
}
