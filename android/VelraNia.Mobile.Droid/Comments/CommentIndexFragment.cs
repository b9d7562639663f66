/*
 * Shows a comment list in a RecyclerView and serves as the Android side of ICommentIndexView. Taps
 * on the add label, avatars, options, mentions, attachments and delete confirmations are pushed
 * into Subjects that the interface exposes as observables. Calls coming the other way, such as
 * LoadData, ShowLoading and the dialogs, are moved onto the UI thread. LoadData keeps a list copy
 * and hands the same subjects to CommentIndexCommentRecycleAdapter, so taps on a row flow out
 * through this fragment. A selection requested before data arrives is kept and replayed by the
 * next LoadData, which scrolls an enclosing JobDetailsIndexFragment or CustomerDetailsFragment to
 * that comment.
 */
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android;
using VelraNia.Mobile.UI.Comments;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using System;
using VelraNia.Mobile.Domain;
using System.Linq;
using VelraNia.Mobile.Droid.Common;
using Java.Lang;
using VelraNia.Mobile.Droid.Features.JobDetails;
using AlertDialog = Android.App.AlertDialog;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Customer;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attachments;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Droid.Common.Attachments;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexFragment : DrivenFragment, ICommentIndexView, ICommunicationChildView
    {
        #region SubjectFields


        /// <summary>
        /// Each subject below feeds one ICommentIndexView observable. The explicit interface
        /// properties expose only the IObservable side, so outside code can subscribe but cannot
        /// emit.
        /// </summary>
        private readonly
            Subject<object>
            _onAddCommentTapped =
                new Subject<object> ();
        IObservable<object> ICommentIndexView.OnAddCommentTapped => _onAddCommentTapped;

        private readonly
            Subject<int>
            _onAvatarTapped =
                new Subject<int> ();
        IObservable<int> ICommentIndexView.OnAvatarTapped => _onAvatarTapped;

        private readonly
            Subject<int>
            _onCommentOptionTapped =
                new Subject<int> ();
        IObservable<int> ICommentIndexView.OnCommentOptionTapped => _onCommentOptionTapped;

        /// <summary>
        /// Carries (comment id, option button text). It is fed both by the row adapter and by each
        /// CommentIndexOptionsFragment opened in ShowCommentOption.
        /// </summary>
        private readonly
            Subject<(int, string)>
            _onCommentOptionValueTapped =
                new Subject<(int, string)> ();
        IObservable<(int, string)> ICommentIndexView.OnCommentOptionValueTapped => _onCommentOptionValueTapped;

        private readonly
            Subject<(int, int)>
            _onMentionTapped =
                new Subject<(int, int)> ();
        IObservable<(int, int)> ICommentIndexView.OnMentionTapped => _onMentionTapped;

        private readonly
            Subject<Guid>
            _onAttachmentTapped =
                new Subject<Guid>();
        IObservable<Guid> ICommentIndexView.OnAttachmentTapped => _onAttachmentTapped;

        /// <summary>
        /// Emits the comment id only when the user picks Yes in the dialog from ShowDeleteDialog.
        /// </summary>
        private readonly
            Subject<int>
            _onDeleteConfirm =
                new Subject<int>();
        IObservable<int> ICommentIndexView.OnDeleteConfirm => _onDeleteConfirm;

        #endregion

        #region Injected

        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnCreate and used to build the attachment
        /// and mention detail views.
        /// </summary>
        [Inject]
        private IViewFactory _viewFactory { get; set; }

        #endregion

        #region Values

        TextView _addACommentControl;
        RecyclerView _commentData;
        ProgressBar _progressBar;

        /// <summary>
        /// Copy of the last LoadData input. It stays null until the first load, and SelectElement
        /// uses that to decide whether it can scroll now or must defer.
        /// </summary>
        List<Comment> _comments;
        /// <summary>
        /// Holds a selection requested before data was loaded; LoadData replays it and then clears
        /// it.
        /// </summary>
        private object _selectedRecord;
        /// <summary>
        /// The most recently shown options dialog, kept so HideCommentOption can dismiss it.
        /// </summary>
        private CommentIndexOptionsFragment _optionsDialog;

        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Injection runs before base.OnCreate, so _viewFactory is already set for the rest of
            // the lifecycle.
            ServiceInjector.InjectProperties(this);

            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.CommentIndexView, container, false);

        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _addACommentControl = view.FindViewById<TextView>(Resource.Id.noCommentsLabel);
            // The label doubles as the add button. It emits a boxed true because the subject's
            // type is object.
            _addACommentControl.SetOnClickListener(new OnClickListener(_ =>
            {
                _onAddCommentTapped.OnNext(true);
            }));

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar_cyclic);
            
            _commentData = view.FindViewById<RecyclerView>(Resource.Id.jobs_listView);
            // Rows stack vertically; LoadData attaches the adapter later.
            _commentData.SetLayoutManager(new LinearLayoutManager(Context));
        }

        #region Methods

        
        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        #endregion

        #region ICommunicationChildView Methods

        /// <summary>
        /// Clears cached row views so rows are rebuilt on the next layout, and always reports
        /// false.
        /// </summary>
        bool ICommunicationChildView.RefreshData()
        {
            Activity?.RunOnUiThread(() =>
            {
                _commentData.GetRecycledViewPool().Clear();
            });

            return false;
        }
        #endregion

        #region ICommentIndexView

        public bool SelectElement(object record)
        {
            // Only int ids can be scrolled to. Any other record, or an id that arrives before data
            // is loaded, is stored in _selectedRecord and false is returned.
            if (record is int selectedCommentId)
            {
                // If the data is already loaded then just select it directly.
                if (_comments != null)
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        // FindIndex gives -1 when the id is absent. GetChildAt then returns no
                        // view, so Y falls back to 0 and the parent scrolls to its top.
                        var commentIndex = _comments.FindIndex(a => a.CommentId == selectedCommentId);

                        // The list sits two fragment levels inside the details screen, which does
                        // the scrolling. With any other grandparent, nothing scrolls.
                        var parent = ParentFragment?.ParentFragment;
                        if (parent is JobDetailsIndexFragment jobDetailsFrag)
                        {
                            // The 1500 ms delay lets the adapter set in LoadData lay out rows
                            // before a child's Y offset, relative to the list, is read.
                            _commentData.PostDelayed(() =>
                            {
                                var y = (_commentData.GetChildAt(commentIndex)?.GetY() ?? 0);
                                jobDetailsFrag.ScrollToY(y);

                            }, 1500);
                        }
                        else if (parent is CustomerDetailsFragment customerFrag)
                        {
                            _commentData.PostDelayed(() =>
                            {
                                var y = (_commentData.GetChildAt(commentIndex)?.GetY() ?? 0);
                                customerFrag.ScrollToY(y);

                            }, 1500);
                        }
                    });
                    // True means a scroll was scheduled, not that it has already happened.
                    return true;
                }
            }

            _selectedRecord = record;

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

        bool ICommentIndexView.SetAddACommentText(string text)
        {
            Activity?.RunOnUiThread(() =>
            {
                _addACommentControl.Text = text;
            });

            return true;
        }

        bool ICommentIndexView.ShowCommentOption(int commentId, List<string> options)
        {
            // A missing comment gives null, and the IsOwner == true test then hides the edit
            // option instead of throwing.
            var selectedComment = _comments.Where(a => a.CommentId == commentId).FirstOrDefault();
            _optionsDialog = new CommentIndexOptionsFragment(selectedComment?.IsOwner == true, commentId);
            // Forwards the dialog's option taps into this fragment's subject. Each call opens a
            // fresh dialog with its own subscription.
            _optionsDialog.OnCommentOptionValueTapped.Subscribe(_onCommentOptionValueTapped);
            _optionsDialog.Show(ChildFragmentManager, "Comment Options");

            return false;
        }

        bool ICommentIndexView.HideCommentOption(int commentId)
        {
            _optionsDialog?.Dismiss();
            return false;
        }
            
        bool ICommentIndexView.LoadData(IEnumerable<Comment> comments, Employee employee, int? commentId, bool isFollowing)
        {
            // ToList takes a snapshot that SelectElement and ShowCommentOption search. It is
            // assigned before any selection below, so a replayed selection already sees data.
            _comments = comments.ToList();

            Activity?.RunOnUiThread(() =>
            {
                _commentData.SetAdapter(new CommentIndexCommentRecycleAdapter(Context,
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

            // An explicit commentId replaces any earlier deferred selection.
            if (commentId.HasValue)
            {
                _selectedRecord = commentId.Value;
            }

            // Replaying through SelectElement scrolls now that _comments is set. Clearing the
            // field stops the same selection firing again on the next load.
            if (_selectedRecord != null)
            {
                SelectElement(_selectedRecord);
                _selectedRecord = null;
            }

            return true;
        }

        #endregion

        public void NavigateToView(IView view, string tag, string title)
        {
            var frag = view as DrivenFragment;
            NavigationHelper.Push(frag, tag, title, null, true);
        }

        public bool ShowDeleteDialog(int commentId)
        {
            // Picking Yes emits commentId on _onDeleteConfirm; picking No has no callback here.
            var confirmDialog = Dialogs.SimpleConfirm(
                Context,
                LocalizedStrings.DeleteComment,
                LocalizedStrings.AreYouSureYouWantToDeleteThisComment,
                LocalizedStrings.Yes,
                () => 
                    _onDeleteConfirm.OnNext(commentId),
                LocalizedStrings.No
            );

            // Returns false without showing anything when no dialog could be built.
            if (confirmDialog != null)
            {
                Activity?.RunOnUiThread(() => confirmDialog.Show());

                return true;
            }

            return false;
        }

        public void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete)
        {
            var fragment = _viewFactory.GetView<IAttachmentDetailsView>(attachmentDetailsParams) as AttachmentDetailsFragment;
            // The detail screen shows its delete control only when isDelete is true.
            fragment.SetDeleteVisibility(isDelete);
            NavigationHelper.Push(fragment, "attachment_details", LocalizedStrings.AttachmentDetails, null, true);
        }

        public void ShowMentionDetails(MentionDetailsParam mentionDetailsParams)
        {
            var fragment = _viewFactory.GetView<IMentionDetailsView>(mentionDetailsParams) as CommentIndexMentionDetailsFragment;
            // Opened as a child dialog of this fragment; its fields fill in once LoadEmployee is
            // called.
            fragment.Show(ChildFragmentManager, "Mention Details");
        }

        public void DismissKeyboard()
        {
        }
    }
}
