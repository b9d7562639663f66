/*
 * Dialog that collects free-text feedback, posts it through the feedback API with a feedback type,
 * and records the message in the app's stored Feedback record. The type is kept in the fragment's
 * arguments. OnCreate reads the type back and runs property injection, then OnCreateView wires the
 * Submit and Close buttons.
 */
using System;

using Android.App;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using  VelraNia.Mobile.Services;
using VelraNia.Support.Droid;

namespace VelraNia.Mobile.Droid.Common
{
    public class FeedbackFormFragment : AndroidX.Fragment.App.DialogFragment
    {
        /// <summary>
        /// Stays 0 when the fragment is built without arguments.
        /// </summary>
        public byte FeedbackType = 0;

        [Inject]
        public VelraNia.Mobile.WebApi.IFeedbackApi FeedbackApi { get; set; }

        public FeedbackFormFragment()
        {
        }

        /// <summary>
        /// A Bundle stores a signed byte, so the value is cast to sbyte here and back to byte in
        /// OnCreate. For example, 200 is stored as -56 and read back as 200.
        /// </summary>
        public FeedbackFormFragment(byte feedbackType)
        {
            FeedbackType = feedbackType;
            var args = new Bundle();
            args.PutByte("feedbackType", (sbyte)feedbackType);
            Arguments = args;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The type is read again here because the framework rebuilds fragments through the
            // parameterless constructor and restores only Arguments.
            if (Arguments != null && Arguments.ContainsKey("feedbackType"))
            {
                FeedbackType = (byte)Arguments.GetByte("feedbackType");
            }
            // Runs in OnCreate, before OnCreateView wires the Submit handler that calls
            // FeedbackApi.
            ServiceInjector.InjectProperties(this);
           
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_feedbackform, container, false);
            TextView Feedback = view.FindViewById<TextView>(Resource.Id.FeedbackQuestion);
            EditText edittext = view.FindViewById<EditText>(Resource.Id.EditText);
            // Touches outside the dialog do not dismiss it.
            this.Dialog.SetCanceledOnTouchOutside(false);
            Feedback.Text = "How can we make VelraNia better? Don't be shy! Tell us what you really think.";

            Button SubmitButton = view.FindViewById<Button>(Resource.Id.SubmitButton);
            SubmitButton.Click += delegate
            {
                // If no record is stored, one is created with Score -1 and Counter 0 and saved
                // before anything is posted. Later reads then find a record even if the post
                // fails.
                var feedback = VelraNia.Mobile.Core.App.FeedbackService.GetFeedback();
                if (feedback == null)
                {
                    feedback = new VelraNia.Mobile.Domain.Feedback();
                    feedback.FirstRequirement = false;
                    feedback.DateCreated = DateTime.UtcNow;
                    feedback.DatePosted = DateTime.UtcNow;
                    feedback.LastChecked = DateTime.UtcNow;
                    feedback.Counter = 0;
                    feedback.Message = "";
                    feedback.Score = -1;
                    VelraNia.Mobile.Core.App.FeedbackService.SetFeedback(feedback);
                }

                // Only an exactly empty string is rejected, and the dialog stays open.
                // Whitespace-only text is sent as is.
                if(edittext.Text  != "")
                {
                    try
                    {
                        
                        FeedbackApi.PostFeedback(edittext.Text, FeedbackType);
                        // DatePosted moves only for type 0. Other types still store the message.
                        if (FeedbackType == 0)
                        {
                            feedback.DatePosted = DateTime.UtcNow;
                        }

                        feedback.Message = edittext.Text;
                        VelraNia.Mobile.Core.App.FeedbackService.SetFeedback(feedback);

                        Toast.MakeText(this.Context, "Thanks! We appreciate your input!", ToastLength.Short).Show();
                    }
                    catch (Exception ex)
                    {
                        // After a failed post the error is reported and the dialog still closes,
                        // but the message is not saved.
                        Toast.MakeText(this.Context, "Oops: Somethng Went Wrong ", ToastLength.Short).Show();
                        VelraNia.Mobile.Core.App.Reporting.HandledException(ex);
                    }
                    
                    this.Dismiss();
                }
                else
                {
                    Toast.MakeText(this.Context, "Please enter your Feedback", ToastLength.Short).Show();
                }
            };
            ImageButton CloseButton = view.FindViewById<ImageButton>(Resource.Id.closeButton);
            CloseButton.Click += delegate
            {
                this.Dismiss();
            };
            return view;
        }
    }
}
