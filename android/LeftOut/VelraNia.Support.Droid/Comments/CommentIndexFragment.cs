/*
 * Shows a list of comments and turns user actions into Rx streams that the code driving this
 * fragment through ICommentIndexView subscribes to, while that code pushes data and dialogs back
 * in through the interface methods. LoadData builds the adapter and hands it most of the subjects,
 * so row taps flow out without passing through the fragment's own code. _comments and
 * _selectedRecord are shared state: LoadData fills the first and replays the second, and
 * SelectElement and ShowCommentOption read _comments. View updates are queued with RunOnUiThread,
 * so the interface methods can be called off the UI thread once OnViewReady has found the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.FeatureFlags;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attachments;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Views;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Common.Attachments;
using VelraNia.Support.Droid.Customer;
using VelraNia.Support.Droid.Features.JobDetails;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;

namespace VelraNia.Support.Droid.Comments
{
    public class CommentIndexFragment : DrivenFragment, ICommentIndexView
    {
        /// <summary>
        /// Each subject is written only from UI callbacks here or in the adapter and dialogs, and
        /// is exposed only as a read-only IObservable through an explicit interface member.
        /// </summary>
        private readonly Subject<object> 
            _onAddCommentTapped = new Subject<object>();
        IObservable<object> ICommentIndexView.OnAddCommentTapped => _onAddCommentTapped;

        private readonly Subject<int> 
            _onAvatarTapped = new Subject<int>();
        IObservable<int> ICommentIndexView.OnAvatarTapped => _onAvatarTapped;

        private readonly Subject<int> 
            _onCommentOptionTapped = new Subject<int>();
        IObservable<int> ICommentIndexView.OnCommentOptionTapped => _onCommentOptionTapped;

        /// <summary>
        /// Fed from two places: the adapter built in LoadData and each options dialog opened by
        /// ShowCommentOption, so both sources arrive on one stream.
        /// </summary>
        private readonly Subject<(int commentId, string option)> 
            _onCommentOptionValueTapped =
                new Subject<(int commentId, string option)>();
        IObservable<(int commentId, string option)> 
            ICommentIndexView.OnCommentOptionValueTapped => _onCommentOptionValueTapped;

        private readonly Subject<(int commentId, int mentionId)>
            _onMentionTapped = new Subject<(int commentId, int mentionId)>();
        IObservable<(int commentId, int mentionId)> ICommentIndexView.OnMentionTapped
            => _onMentionTapped;

        private readonly Subject<Guid>
            _onAttachmentTapped = new Subject<Guid>();
        IObservable<Guid> ICommentIndexView.OnAttachmentTapped
            => _onAttachmentTapped;

        /// <summary>
        /// Emits the comment id only after the user presses "Yes" in the dialog from
        /// ShowDeleteDialog.
        /// </summary>
        private readonly Subject<int>
            _onDeleteConfirm = new Subject<int>();
        IObservable<int> ICommentIndexView.OnDeleteConfirm
            => _onDeleteConfirm;

        [Inject]
        private IAndroidNavigationFactory _navigationFactory { get; set; }

        [Inject]
        private IViewFactory _viewFactory { get; set; }

        private TextView _addACommentControl;
        private RecyclerView _commentData;
        private ProgressBar _progressBar;

        /// <summary>
        /// Snapshot of the last list passed to LoadData; null until the first load, and
        /// ShowCommentOption expects it to be set.
        /// </summary>
        private List<Comment> _comments;
        /// <summary>
        /// Holds a selection that could not be applied yet; LoadData replays it once and then
        /// clears it.
        /// </summary>
        private object _selectedRecord;

        private CommentIndexOptionsFragment _optionsDialog;
        private CommentIndexMentionDetailsFragment _mentionDetailsDialog;

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Properties are filled before base.OnCreate, so they are already set when the base
            // lifecycle continues.
            ServiceInjector.InjectProperties(this);

            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(
            LayoutInflater inflater, 
            ViewGroup container, 
            Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            return inflater.Inflate(
                Resource.Layout.fragment_comment_index, 
                container, 
                false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _addACommentControl = view.FindViewById<TextView>(Resource.Id.comment_index_add_text);
            // The value true carries no meaning; subscribers only learn that a tap happened.
            _addACommentControl.SetOnClickListener(new OnClickListener(_ 
                => _onAddCommentTapped.OnNext(true)));

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.comment_index_progress_bar);

            _commentData = view.FindViewById<RecyclerView>(Resource.Id.comment_index_comments);
            _commentData.SetLayoutManager(new LinearLayoutManager(Context));
        }

        public override void OnError(string message)
        {
            // If the fragment is detached, Activity is null and the message is silently dropped.
            base.Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        bool ICommentIndexView.SetAddACommentText(string text)
        {
            base.Activity?.RunOnUiThread(() =>
            {
                _addACommentControl.Text = text;
            });

            // Returns true even though the text change is only queued on the UI thread, not yet
            // applied.
            return true;
        }

        bool ICommunicationChildView.RefreshData()
        {
            Activity?.RunOnUiThread(() =>
            {
                // Clearing the pool forces row views to be recreated rather than reused; the
                // adapter and data are left as they are, and false is returned.
                _commentData.GetRecycledViewPool().Clear();
            });

            return false;
        }

        /// <summary>
        /// An int record is treated as a comment id once comments are loaded; otherwise it is
        /// stored for LoadData to replay. Example: id 42 at list position 3 makes the host scroll
        /// to the Y of child 3 after 1.5 s; an unknown id gives index -1, GetChildAt returns null
        /// and the host scrolls to 0.
        /// </summary>
        public bool SelectElement(object record)
        {
            if (record is int commentId &&
                _comments != null)
            {
                Activity?.RunOnUiThread(() =>
                {
                    var selectedRecordIndex = _comments.FindIndex(a => a.CommentId == commentId);

                    // The grandparent fragment decides who scrolls; under any other host the
                    // lookup runs but nothing scrolls.
                    var frag = ParentFragment?.ParentFragment;
                    if (frag is JobDetailsIndexFragment jobDetailsFrag)
                    {
                        // The 1500 ms delay gives the RecyclerView time to lay out rows after a
                        // new adapter is set, so the child's Y is meaningful.
                        _commentData.PostDelayed(
                            () =>
                            {
                                float selectedRecordY = 
                                    _commentData.GetChildAt(selectedRecordIndex)?.GetY() ?? 0;

                                jobDetailsFrag.ScrollToY(selectedRecordY);
                            },
                            1500);
                    }
                    else if (frag is CustomerDetailsFragment customerFrag)
                    {
                        _commentData.PostDelayed(
                            () =>
                            {
                                float selectedRecordY = 
                                    _commentData.GetChildAt(selectedRecordIndex)?.GetY() ?? 0;

                                customerFrag.ScrollToY(selectedRecordY);
                            },
                            1500);
                    }
                });

                return true;
            }
            else
            {
                _selectedRecord = record;
            }

            return false;
        }

        bool ICommentIndexView.ShowCommentOption(int commentId, List<string> options)
        {
            // An unknown id gives a null comment, so IsOwner falls back to false and the edit
            // option is hidden.
            var comment = _comments.Where(a => a.CommentId == commentId).FirstOrDefault();

            _optionsDialog = new CommentIndexOptionsFragment(comment?.IsOwner ?? false, commentId);
            // Subscribing the subject as an observer forwards every option the dialog emits into
            // this fragment's stream.
            _optionsDialog.OnCommentOptionValueTapped.Subscribe(_onCommentOptionValueTapped);
            _optionsDialog.Show(ChildFragmentManager, "Comment Options");

            return false;
        }

        bool ICommentIndexView.HideCommentOption(int commentId)
        {
            // Only the most recently shown options dialog is dismissed; nothing happens if none
            // was shown.
            _optionsDialog?.Dismiss();

            return false;
        }

        public void ShowLoading(string message = null)
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        bool ICommentIndexView.LoadData(
            IEnumerable<Comment> comments, 
            Employee employee, 
            int? commentId, 
            bool isFollowing)
        {
            // ToList keeps a snapshot for id lookups; the adapter receives the original
            // enumerable.
            _comments = comments.ToList();

            Activity?.RunOnUiThread(() =>
            {
                _commentData.SetAdapter(
                    new CommentIndexCommentRecycleAdapter(
                        Context, 
                        comments, 
                        employee, 
                        commentId, 
                        isFollowing, 
                        _onAvatarTapped, 
                        _onCommentOptionTapped, 
                        _onCommentOptionValueTapped,
                        _onMentionTapped,
                        _onAttachmentTapped));
            });

            // An explicit comment id replaces any selection left pending from an earlier
            // SelectElement call.
            if (commentId != null)
            {
                _selectedRecord = commentId.Value;
            }

            if (_selectedRecord != null)
            {
                // Runs with the freshly loaded _comments; clearing afterwards means a deferred
                // selection is applied at most once.
                this.SelectElement(_selectedRecord);
                _selectedRecord = null;
            }

            return true;
        }

        public void NavigateToView(IView view, string tag, string title)
        {
            // GetNavigation may return null, in which case nothing is pushed.
            _navigationFactory
                .GetNavigation()
                ?.Push(view as Fragments.DrivenFragment, tag, title);
        }

        public bool ShowDeleteDialog(int commentId)
        {
            // Only the "Yes" button gets a callback; "No" just closes the dialog.
            var confirmDialog = Dialogs.SimpleConfirm(
                Context,
                "Delete Comment",
                "Are you sure you want to delete this comment?",
                "Yes",
                () => _onDeleteConfirm.OnNext(commentId),
                "No");

            if (confirmDialog != null)
            {
                // Returns false when SimpleConfirm gives no dialog, so the caller can tell nothing
                // was shown.
                Activity?.RunOnUiThread(() => confirmDialog.Show());

                return true;
            }

            return false;
        }

        public void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete)
        {
            var fragment = _viewFactory
                .GetView<IAttachmentDetailsView>(attachmentDetailsParams)
                as AttachmentDetailsFragment;

            // Delete visibility is set before the fragment is pushed, so it is in place when the
            // view is shown.
            fragment.SetDeleteVisibility(isDelete);


            _navigationFactory
                .GetNavigation()
                ?.Push(fragment, "attachment_details", "Attachment Details");
        }

        /// <summary>
        /// Mention details open as a dialog in the child fragment manager instead of being pushed
        /// onto the navigation stack.
        /// </summary>
        public void ShowMentionDetails(MentionDetailsParam mentionDetailsParams)
        {
            (_viewFactory
                .GetView<IMentionDetailsView>(mentionDetailsParams)
                as CommentIndexMentionDetailsFragment)
                .Show(ChildFragmentManager, "Mention Details");
        }
    }
}
