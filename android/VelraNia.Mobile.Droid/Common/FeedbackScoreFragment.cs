/*
 * Dialog with eleven score buttons. Tapping one marks it selected and clears the rest. Submit
 * parses the selected button's text as the score, posts it, saves it on the stored Feedback record
 * and closes. Scores up to FeedbackDecision then open FeedbackFormFragment, and higher scores show
 * a Google Play review prompt. The buttons and the current choice are static fields shared by
 * every instance and reset each time a view is created.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using  VelraNia.Mobile.Services;
using VelraNia.Support.Droid;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Common 
{
    public class FeedbackScoreFragment : AndroidX.Fragment.App.DialogFragment
    {
        /// <summary>
        /// Null until a button is tapped. It is static, so OnCreateView clears it for each new
        /// view.
        /// </summary>
        public static Button CurrentButton = null;
        /// <summary>
        /// Scores up to and including this value lead to the feedback form, and higher scores lead
        /// to the review prompt.
        /// </summary>
        public const int FeedbackDecision = 8;
        /// <summary>
        /// Passed to FeedbackFormFragment, which updates DatePosted only for type 0.
        /// </summary>
        public const byte FeedbackType = 0;

        [Inject]
        public VelraNia.Mobile.WebApi.IFeedbackApi FeedbackApi { get; set; }

        [Inject]
        public VelraNia.Mobile.WebApi.IFeedbackScoreApi FeedbackScoreApi { get; set; }

        /// <summary>
        /// One listener is shared by all score buttons. FindViewById on a view checks the view
        /// itself first, so button is the tapped view. Tapping a button that is already selected
        /// does nothing.
        /// </summary>
        private readonly OnClickListener _scoreButtonListener = new OnClickListener(v =>
        {

            Context context = v.Context;
            var id = v.Id;
            var button = v.FindViewById<Button>(id);
            if (button.Selected != true)
            {

                SelectButton(button.Id,true);
                CurrentButton = button;
            }
        });

        /// <summary>
        /// The array's length drives the fill loop in OnCreateView, so it must match the eleven ids
        /// listed there.
        /// </summary>
        public static Button[] _button = new Button[11];

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ServiceInjector.InjectProperties(this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            CurrentButton = null;
            View view = inflater.Inflate(Resource.Layout.fragment_feedbackscore, container, false);
            this.Dialog.SetCanceledOnTouchOutside(false);
            TextView feedback_question = view.FindViewById<TextView>(Resource.Id.text_question);
            feedback_question.Text = "How likely are you to recommend VelraNia to a friend or colleague?";

            // The order of the ids sets the order in _button. Selection is matched by id, not by
            // index.
            int[] _buttonId = { Resource.Id.r11, Resource.Id.r12, Resource.Id.r13, Resource.Id.r14, Resource.Id.r15,
                    Resource.Id.r16, Resource.Id.r21, Resource.Id.r22, Resource.Id.r23, Resource.Id.r24, Resource.Id.r25};

            for (int i = 0; i < _button.Length; i++)
            {
                _button[i] = view.FindViewById<Button>(_buttonId[i]);
            }

            foreach (Button button in _button)
            {
                button.SetOnClickListener(_scoreButtonListener);
            }

            ImageButton CloseButton = view.FindViewById<ImageButton>(Resource.Id.closeButton);
            CloseButton.Click += delegate
            {
                this.Dismiss();
            };
            Button SubmitButton = view.FindViewById<Button>(Resource.Id.buttonSubmit);
            SubmitButton.Click += delegate
            {
               
                VelraNia.Mobile.Domain.Feedback feedback = VelraNia.Mobile.Core.App.FeedbackService.GetFeedback();
                // Example: a button showing "7" is at most 8, so after posting, the dialog closes
                // and the feedback form opens. A button showing "9" leads to the review prompt
                // instead. Both branches post and save in the same way.
                if (CurrentButton != null)
                {
                   
                    // Button labels must be integer text for int.Parse.
                    if (int.Parse(CurrentButton.Text) <= FeedbackDecision)
                    {

                        try
                        {
                            FeedbackScoreApi.PostFeedbackScore(int.Parse(CurrentButton.Text));
                            feedback.DatePosted = DateTime.UtcNow; 
                            feedback.Score = int.Parse(CurrentButton.Text);
                            VelraNia.Mobile.Core.App.FeedbackService.SetFeedback(feedback);

                        }
                        catch (Exception ex)
                        {
                            Toast.MakeText(this.Context, "Oops: Somethng Went Wrong ", ToastLength.Short).Show();
                            VelraNia.Mobile.Core.App.Reporting.HandledException(ex);
                        }
                        // The dialog is dismissed and the next one shown whether or not the post
                        // succeeded.
                        this.Dismiss();
                        ShowFeedbackFormDialog();
                    }
                    else
                    {
                        try
                        {
                            FeedbackScoreApi.PostFeedbackScore(int.Parse(CurrentButton.Text));
                            feedback.DatePosted = DateTime.UtcNow; 
                            feedback.Score = int.Parse(CurrentButton.Text);
                            VelraNia.Mobile.Core.App.FeedbackService.SetFeedback(feedback);

                        }
                        catch (Exception ex)
                        {
                            Toast.MakeText(this.Context, "Oops: Somethng Went Wrong ", ToastLength.Short).Show();
                            VelraNia.Mobile.Core.App.Reporting.HandledException(ex);
                        }
                        this.Dismiss();
                        ShowPlayStoreRequestDiaglog();
                    }

                    
                }
                else
                {
                    // With no selection the dialog stays open.
                    Toast.MakeText(this.Context, "Please select the number", ToastLength.Short).Show();
                }
            };
            return view;
        }

       

        /// <summary>
        /// Shows the form with type 0 through this fragment's FragmentManager. Failures are shown
        /// in a toast and reported, not thrown.
        /// </summary>
        public void ShowFeedbackFormDialog()
        {

          

                try
                {
                    var transaction = this.FragmentManager.BeginTransaction();
                    var feedbackFormFragment = new FeedbackFormFragment(FeedbackType);
                    feedbackFormFragment.Show(transaction, "dialog_fragment");

                }
                catch (Exception ex)
                {
                    Toast.MakeText(this.Context, "Oops: Somethng Went Wrong ", ToastLength.Short).Show();
                    VelraNia.Mobile.Core.App.Reporting.HandledException(ex);
                }

         }

        /// <summary>
        /// The positive button opens the app's Play Store page through a market: URI with
        /// ActionView. The negative button dismisses this fragment. Touches outside do not close
        /// the prompt.
        /// </summary>
        public void ShowPlayStoreRequestDiaglog()
        {

            var alert = new AlertDialog.Builder(this.Context);
            alert.SetMessage("Awesome! Would you review us on Google Play? Leaving a review helps us grow and make VelraNia even better!");

            alert.SetPositiveButton("Write a Review", (senderAlert, args) =>
            {
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.phonegap.velrania"));
                alert.Context.StartActivity(intent);
            });
            alert.SetNegativeButton("No Thanks", (senderAlert, args) =>
            {
               
                this.Dismiss();
            });
            Dialog dialog = alert.Create();
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
        }

        /// <summary>
        /// Sets the button with id i to action and every other button to the opposite. Called with
        /// true, only the matching button stays selected.
        /// </summary>
        internal static void SelectButton(int i, bool action)
        {
            foreach (var b in _button)
            {
                if (b.Id == i)
                {
                    b.Selected = action;
                }
                else
                {
                    b.Selected = !action;
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();
        }

    }
}
