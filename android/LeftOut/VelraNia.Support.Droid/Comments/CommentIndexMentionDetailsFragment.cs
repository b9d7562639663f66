/*
 * A dialog that shows one mentioned employee's avatar, name and email, and serves as the view for
 * IMentionDetailsView. It reports its lifecycle through two subjects. ViewReady emits the fragment
 * once the child views are found and completes when the view is destroyed. IsVisible emits true on
 * resume and false on pause. LoadEmployee fills in the fields on the UI thread and needs
 * OnViewCreated to have run first.
 */
using System;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.Views;
using VelraNia.Support.Droid.Common;
using View = Android.Views.View;

namespace VelraNia.Support.Droid.Comments
{
    public class CommentIndexMentionDetailsFragment : DialogFragment, IMentionDetailsView
    {
        private readonly Subject<IView> _viewReady = new Subject<IView>();
        private readonly Subject<bool> _isVisible = new Subject<bool>();
        IObservable<IView> IView.ViewReady => _viewReady;
        IObservable<bool> IView.IsVisible => _isVisible;

        private TextView _avatarText;
        private TextView _nameText;
        private TextView _emailText;

        public override void OnResume()
        {
            base.OnResume();
            _isVisible.OnNext(true);
        }

        public override void OnPause()
        {
            base.OnPause();
            _isVisible.OnNext(false);
        }

        /// <summary>
        /// The key listener is cleared and ViewReady is completed before the base class tears the
        /// view down, so subscribers see the end of this view's lifetime.
        /// </summary>
        public override void OnDestroyView()
        {
            Dialog.SetOnKeyListener(null);
            _viewReady.OnCompleted();
            base.OnDestroyView();
        }
        
        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // The dialog window is set up before inflation: it is pinned to the top centre and
            // stretched to the full width.
            Dialog.Window.SetGravity(Android.Views.GravityFlags.Top | Android.Views.GravityFlags.CenterHorizontal);
            Dialog.Window.Attributes.Width = Android.Views.ViewGroup.LayoutParams.MatchParent;
            return inflater.Inflate(Resource.Layout.fragment_comment_mention_detail_dialog, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _avatarText = View.FindViewById<TextView>(Resource.Id.fragment_comment_mentioned_detail_dialog_cell_avatar);
            _nameText = View.FindViewById<TextView>(Resource.Id.fragment_comment_mentioned_detail_dialog_cell_name);
            _emailText = View.FindViewById<TextView>(Resource.Id.fragment_comment_mentioned_detail_dialog_cell_email);
            View.FindViewById<TextView>(Resource.Id.fragment_comment_mentioned_detail_dialog_close).SetOnClickListener(new OnClickListener(a => Dialog.Dismiss()));
            // Emitted only after the three text views are assigned, so a subscriber can safely
            // respond by calling LoadEmployee.
            _viewReady.OnNext(this);
        }
        
        public void LoadEmployee(Employee employee)
        {
            // The null-conditional skips the update when the fragment has no activity; otherwise
            // the work is posted to the UI thread because the views may only be touched there.
            Activity?.RunOnUiThread(() =>
            {
                _avatarText.Text = employee.AvatarText;
                _avatarText.Background.SetTint((int) Color.ParseColor(employee.Color));
                _nameText.Text = employee.FullName;

                // A deleted employee shows the word Deleted in italics in place of an email
                // address.
                if (employee.DateDeleted.HasValue)
                {
                    _emailText.SetTypeface(_emailText.Typeface, TypefaceStyle.Italic);
                    _emailText.Text = "Deleted";
                }
                else
                   _emailText.Text = employee.Email;
            });
        }
        
        public void OnError(string message) { }
    }
}
