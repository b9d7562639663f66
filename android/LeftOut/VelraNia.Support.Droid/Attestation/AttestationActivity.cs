/*
 * Hosts the attestation question flow in a full-screen, portrait, single-instance activity. A
 * caller builds the launch intent with CreateIntent and adds the questions as a JSON string under
 * QuestionsKey, plus an optional switching flag. OnCreate deserializes the questions and bundles
 * them with the static Target block and the flag into container parameters. It then gets the
 * question container fragment from the injected view factory and places it in the layout. The
 * static Instance refers to the running activity from OnCreate until OnDestroy.
 */
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using Newtonsoft.Json;

namespace VelraNia.Support.Droid.Attestation
{
    [Activity(
        Label = "AttestationActivity",
        LaunchMode = LaunchMode.SingleInstance,
        WindowSoftInputMode = SoftInput.AdjustResize,
        ScreenOrientation = ScreenOrientation.Portrait,
        Theme = "@style/VelraNiaTheme")]
    public class AttestationActivity : AppCompatActivity
    {
        /// <summary>
        /// Intent extra keys read in OnCreate; an absent switching extra counts as false.
        /// </summary>
        public const string SwitchingKey = "switching";
        public const string QuestionsKey = "questions";

        private QuestionContainerFragment _containerFrag;
        [Inject] public IViewFactory ViewFactory { get; set; }

        /// <summary>
        /// Read once in OnCreate and handed to the container parameters, so it must be set before
        /// the activity starts; assigning it later does not reach a fragment that already exists.
        /// </summary>
        public static ITargetBlock<IEnumerable<UserResponse>> Target { get; set; }
        private IEnumerable<UIQuestion> _questions { get; set; }
        public static AttestationActivity Instance { get; private set; }

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(AttestationActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set first so other code can reach the live activity; OnDestroy clears it again.
            Instance = this;

            // ViewFactory carries [Inject] and is used a few lines below, so injection has to
            // happen before the fragment is built.
            ServiceInjector.InjectProperties(this);

            // === FULL SCREEN HACK ===
            // Remove title bar
            Window.RequestFeature(WindowFeatures.NoTitle);

            // Remove notification bar
            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            // Comes after the window feature request above on purpose, because Android rejects
            // RequestFeature once content has been set.
            SetContentView(Resource.Layout.activity_attestation);
            var isSwitching = Intent.GetBooleanExtra(SwitchingKey, false);
            var json = Intent.GetStringExtra(QuestionsKey);
            _questions = JsonConvert.DeserializeObject<IEnumerable<UIQuestion>>(json);
            var containerParams = new QuestionContainerParams(Target, _questions, isSwitching);
            // The factory resolves the view by its interface; the cast to the concrete fragment
            // type is what the fragment transaction and OnBackPressed work with.
            _containerFrag = ViewFactory.GetView<IQuestionContainerView>(containerParams) as QuestionContainerFragment;
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.container, _containerFrag).Commit();
        }

        public override void OnBackPressed()
        {
            // Back presses go to the question container fragment rather than the activity's
            // default back handling.
            _containerFrag.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clears the static reference so it does not keep pointing at a destroyed activity.
            Instance = null;
        }
    }
}
