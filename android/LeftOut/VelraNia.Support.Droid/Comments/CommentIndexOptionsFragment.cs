/*
 * Shows a modal dialog of comment actions in which each button's label is the option value it
 * emits, paired with the comment id, when the button is clicked. The edit button is visible only
 * when editable is true. The two-argument constructor copies its values into Arguments so they
 * survive recreation through the empty constructor, and OnViewCreated reads them back before
 * wiring the buttons. The dialog cannot be cancelled by the user, so it closes only when code
 * dismisses it.
 */
using System;
using System.Reactive.Subjects;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Comments
{
    public class CommentIndexOptionsFragment : AndroidX.Fragment.App.DialogFragment
    {
        private readonly Subject<(int commentId, string option)>
            _onCommentOptionValueTapped = new Subject<(int commentId, string option)>();
        public IObservable<(int commentId, string option)>
            OnCommentOptionValueTapped => _onCommentOptionValueTapped;

        private ViewGroup _optionsContainer;
        private Button _editButton;
        private bool _editable;
        private int _selectedCommentId;

        /// <summary>
        /// Android uses this constructor when it recreates the fragment; the state then comes from
        /// Arguments.
        /// </summary>
        public CommentIndexOptionsFragment()
        {
        }

        public CommentIndexOptionsFragment(bool editable, int selectedCommentId)
        {
            _editable = editable;
            _selectedCommentId = selectedCommentId;
            var args = new Bundle();
            args.PutBoolean("editable", editable);
            args.PutInt("selectedCommentId", selectedCommentId);
            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_comment_index_options, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            if (Arguments != null)
            {
                _editable = Arguments.GetBoolean("editable");
                _selectedCommentId = Arguments.GetInt("selectedCommentId");
            }

            _optionsContainer = view.FindViewById<ViewGroup>(Resource.Id.comment_index_options);
            // Only direct Button children are wired; btn.Text is read at click time, so the label
            // is what gets sent.
            for (var i = 0; i < _optionsContainer.ChildCount; i++)
            {
                var child = _optionsContainer.GetChildAt(i);
                if (child is Button btn)
                {
                    btn.SetOnClickListener(new OnClickListener(_ =>
                        _onCommentOptionValueTapped.OnNext((_selectedCommentId, btn.Text))));
                }
            }

            _editButton = view.FindViewById<Button>(Resource.Id.comment_index_option_edit);
            _editButton.Visibility = _editable ?
                ViewStates.Visible :
                ViewStates.Gone;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // The fragment flag and the dialog flags are both set, so neither back press nor
            // outside taps close it; HideCommentOption's Dismiss does.
            Cancelable = false;
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);

            // A transparent window background lets the layout's own background and shape show.
            dialog.Window.SetBackgroundDrawableResource(Android.Resource.Color.Transparent);

            return dialog;
        }

        public void OnError(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }
    }
}
