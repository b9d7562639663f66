using System;
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using Newtonsoft.Json;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Attestation
{
    /// <summary>
    /// An Android activity designed to host a survey.
    /// </summary>
    [Activity(Label = "AttestationActivity", Theme = "@style/VelraNiaTheme", WindowSoftInputMode = SoftInput.AdjustResize, LaunchMode = LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.Portrait)]
    public class AttestationActivity : AppCompatActivity
    {
        /// <summary>
        /// Returns a bare intent. The caller must add the QuestionsKey extra, because OnCreate
        /// reads and deserializes it unconditionally.
        /// </summary>
        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(AttestationActivity));
        }

        // Only do this because we can create multiple instances of the activity (should only be one!)
        public static ITargetBlock<IEnumerable<UserResponse>> Target { get; set; }

        private IEnumerable<UIQuestion> _questions { get; set; }

        public static AttestationActivity Instance { get; private set; }

        [Inject] private IViewFactory _viewFactory { get; set; }

        private QuestionContainerFragment _containerFrag;
        public const string SwitchingKey = "switching";
        public const string QuestionsKey = "questions";

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // This is a single static slot. It is cleared again in OnDestroy.
            Instance = this;
            // This is the android activity - it doesn't have an automatic connection into the services we want, so we need to manually inject the dependencies
            ServiceInjector.InjectProperties(this);

            // Style the actvity
            Window.RequestFeature(WindowFeatures.NoTitle);
            // RequestFeature above must run before SetContentView, or Android rejects it.
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            SetContentView(Resource.Layout.activity_attestation);

            // Resolve the container (our fragment)
            bool switching = Intent.GetBooleanExtra(SwitchingKey, false);

            // A JSON list of UIQuestion written by the launcher under QuestionsKey.
            var questionsJson = Intent.GetStringExtra(QuestionsKey);
            _questions = JsonConvert.DeserializeObject<IEnumerable<UIQuestion>>(questionsJson);
            // Target is static and read only here, so it must be set before the activity is
            // started.
            var containerParams = new QuestionContainerParams(Target, _questions, switching);
            // The factory must produce a QuestionContainerFragment. The as-cast otherwise leaves
            // _containerFrag null.
            _containerFrag = _viewFactory.GetView<IQuestionContainerView>(containerParams) as QuestionContainerFragment;

            // Start with the container, it will transition to the first question view
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.attestation_frag_container, _containerFrag).Commit();
        }

        /// <summary>
        /// base is not called, so back never finishes the activity directly; the container fragment
        /// decides.
        /// </summary>
        public override void OnBackPressed()
        {
            _containerFrag.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the static stops it from holding on to a destroyed activity.
            Instance = null;
        }
    }
}
