/*
 * Shows a dialog pinned to the top of the screen with a mentioned employee's avatar, name and
 * email, and implements IMentionDetailsView. ViewReady fires only after the text views are found,
 * so LoadEmployee must come after it. IsVisible follows resume and pause, and ViewReady completes
 * when the view is destroyed.
 */
using Android.Annotation;
using AndroidX.Fragment.App;
using Android.Widget;
using Android.Views;
using VelraNia.Mobile.UI;
using Android.OS;
using System.Reactive.Subjects;
using Android.Graphics;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.Views;
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Comments
{
    public class CommentIndexMentionDetailsFragment : DialogFragment, IMentionDetailsView
    {
        private readonly
            Subject<IView>
            _viewReady =
                new Subject<IView>();
        IObservable<IView> IView.ViewReady => _viewReady;

        private readonly
            Subject<bool>
            _isVisible =
                new Subject<bool>();
        IObservable<bool> IView.IsVisible => _isVisible;

        private TextView _avatarText;
        private TextView _nameText;
        private TextView _emailText;

        public override void OnResume()
        {
            base.OnResume();

            // Emits true on each resume and false on each pause, so subscribers see every
            // visibility change.
            _isVisible.OnNext(true);
        }

        public override void OnPause()
        {
            base.OnPause();

            _isVisible.OnNext(false);
        }
        
        public override void OnDestroyView()
        {
            Dialog.SetOnKeyListener(null);

            // Completing ViewReady tells subscribers this instance will emit no further view.
            _viewReady.OnCompleted();

            base.OnDestroyView();
        }

        /// <summary>
        /// Required to implement IView interface, but not used
        /// </summary>
        public void OnError(string message) { }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The dialog already exists here, so its window is placed at the top and stretched to
            // full width before the content is inflated.
            Dialog.Window.SetGravity(GravityFlags.Top | GravityFlags.CenterHorizontal);
            Dialog.Window.Attributes.Width = ViewGroup.LayoutParams.MatchParent;

            return inflater.Inflate(Resource.Layout.CommentIndexMentionDetailView, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _avatarText = View.FindViewById<TextView>(Resource.Id.AvatarTextView_Avatar);
            _nameText = View.FindViewById<TextView>(Resource.Id.TextView_EmployeeName);
            _emailText = View.FindViewById<TextView>(Resource.Id.TextView_EmployeeEmail);
            var closeButton = View.FindViewById<TextView>(Resource.Id.CommentDetailView_imageView_close);
            closeButton.SetOnClickListener(new OnClickListener(_ =>
            {
                Dialog.Dismiss();
            }));

            // Readiness is signalled only after the fields are assigned, because LoadEmployee
            // writes to them.
            _viewReady.OnNext(this);
        }

        public void LoadEmployee(Employee employee)
        {
            Activity?.RunOnUiThread(() =>
            {
                _avatarText.Text = employee.AvatarText;
                // Color.ParseColor throws if employee.Color is not a colour string it recognises.
                _avatarText.Background.SetTint(Color.ParseColor(employee.Color));
                _nameText.Text = employee.FullName;
                // A deleted employee shows an italic Deleted label in place of the email.
                if (employee.DateDeleted.HasValue)
                {
                    _emailText.SetTypeface(_emailText.Typeface, TypefaceStyle.Italic);
                    _emailText.Text = LocalizedStrings.Deleted;
                }
                else
                {
                    _emailText.Text = employee.Email;
                }

            });
           
        }
    }
}
