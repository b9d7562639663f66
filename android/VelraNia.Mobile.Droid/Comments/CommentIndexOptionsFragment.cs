/*
 * Shows a non-cancellable options dialog for one comment and reports each button tap as (comment
 * id, button text) through OnCommentOptionValueTapped. The edit button appears only when the
 * comment is editable. Both values are stored in Arguments, so they survive when the framework
 * recreates the fragment through the parameterless constructor; OnCreate reads them back.
 */
using AndroidX.Fragment.App;
using Android.Views;
using System.Reactive.Subjects;
using Android.Widget;
using Android.OS;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using System;
using Android.Graphics.Drawables;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexOptionsFragment : DialogFragment
    {
        private const string EditableKey = "editable";
        private const string SelectedCommentIdKey = "selectedCommentId";

        private bool _editable;
        private int _selectedCommentId;

        /// <summary>
        /// Used when the framework recreates the fragment; the values then come from Arguments in
        /// OnCreate.
        /// </summary>
        public CommentIndexOptionsFragment()
        {
        }

        public CommentIndexOptionsFragment(bool editable, int selectedCommentId)
        {
            _editable = editable;
            _selectedCommentId = selectedCommentId;
            var args = new Bundle();
            args.PutBoolean(EditableKey, editable);
            args.PutInt(SelectedCommentIdKey, selectedCommentId);
            Arguments = args;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Arguments != null)
            {
                // The current field values serve as defaults when a key is missing.
                _editable = Arguments.GetBoolean(EditableKey, _editable);
                _selectedCommentId = Arguments.GetInt(SelectedCommentIdKey, _selectedCommentId);
            }
        }

        private readonly Subject<(int, string)> _onCommentOptionValueTapped = new Subject<(int, string)>();
        public IObservable<(int, string)> OnCommentOptionValueTapped => _onCommentOptionValueTapped;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.CommentIndexOptions, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
            // Set click events
            ViewGroup buttonContainer = view.FindViewById<ViewGroup>(Resource.Id.CommentIndexOptions_ButtonContainer);

            // Every direct Button child of the container gets a listener, including the edit
            // button even while it is hidden.
            for (var i = 0; i < buttonContainer.ChildCount; i++)
            {
                var childView = buttonContainer.GetChildAt(i);
                if (childView is Button btn)
                {
                    btn.SetOnClickListener(new OnClickListener(_ =>
                    {
                        // Text is read at tap time, so subscribers receive the localised label set
                        // further down, not the layout's initial text.
                        _onCommentOptionValueTapped.OnNext((_selectedCommentId, btn.Text));
                    }));
                }
            }
            
            // Show the edit option only if the current user can edit the comment.
            Button commentEditButton = view.FindViewById<Button>(Resource.Id.CommentIndexOptions_Edit_Button);
            // Gone rather than Invisible, so a hidden edit button takes no space in the list.
            commentEditButton.Visibility = _editable ? ViewStates.Visible : ViewStates.Gone;
            
            // Set text from translations
            TextView commentOptionsTitleField = view.FindViewById<TextView>(Resource.Id.CommentIndexOptions_Title_TextView);
            commentOptionsTitleField.Text = LocalizedStrings.Options;
            commentEditButton.Text = LocalizedStrings.Edit;
            TextView commentEditField = view.FindViewById<TextView>(Resource.Id.CommentIndexOptions_Edit_TextView);
            commentEditField.Text = LocalizedStrings.Edit;
            TextView commentAssignField = view.FindViewById<TextView>(Resource.Id.CommentIndexOptions_Assign_TextView);
            commentAssignField.Text = LocalizedStrings.Edit;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            // Both the fragment flag and the dialog flags are turned off, so back presses and
            // outside touches do not close it. It closes only when dismissed from code, as
            // HideCommentOption does.
            Cancelable = false;
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Window.SetBackgroundDrawableResource(Utils.GetResourceColor(dialog.Context, Resource.Color.colorWhite));
            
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
