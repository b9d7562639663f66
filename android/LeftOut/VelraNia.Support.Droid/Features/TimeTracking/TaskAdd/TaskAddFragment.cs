/*
 * Collects a new task's name and code and hands them to a presenter through
 * IJobTaskAddView<TaskModel>, working like the job form but without an address. Edits to the name
 * feed NameTextChanged, and the toolbar save item publishes a trimmed TaskModel on SaveTapped. The
 * save item starts hidden and appears only when the presenter calls ShowSaveButton, which needs
 * the menu to exist first. Presenter-facing methods post their UI changes to the UI thread.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;

namespace VelraNia.Support.Droid.Features.TimeTracking.TaskAdd
{
    public class TaskAddFragment : DrivenFragment, IJobTaskAddView<TaskModel>
    {
        /// <summary>
        /// Subjects feed the public read-only observables the presenter subscribes to.
        /// </summary>
        private readonly Subject<object> _cancelTapSub = new Subject<object>();
        private readonly Subject<TaskModel> _saveTapSub = new Subject<TaskModel>();
        private readonly Subject<string> _taskNameChangeSub = new Subject<string>();

        private EditText _name;
        private EditText _code;
        private IMenuItem _saveButton;
        private ProgressBar _progressBar;

        public IObservable<object> CancelTapped => _cancelTapSub;
        public IObservable<TaskModel> SaveTapped => _saveTapSub;
        public IObservable<string> NameTextChanged => _taskNameChangeSub;

        [Inject]
        private IActivityNavigation Navigation { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injected at view creation so Navigation is set before PopView can run.
            ServiceInjector.InjectProperties(this);

            // Needed for OnCreateOptionsMenu to be called, which creates the save item.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_task_add, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _name = view.FindViewById<EditText>(Resource.Id.taskadd_task_name);
            _code = view.FindViewById<EditText>(Resource.Id.taskadd_task_code);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.taskadd_progress_bar);

            // Tapping anywhere on a row focuses its field and opens the keyboard.
            view.FindViewById<LinearLayout>(Resource.Id.taskadd_name_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_name, Activity));
            view.FindViewById<LinearLayout>(Resource.Id.taskadd_code_layout).SetOnClickListener(
                new JobAndTask.JobTaskAddOnClickListener(_code, Activity));

            // Each change, clearing included, emits the current name text.
            _name.TextChanged += delegate(object sender, TextChangedEventArgs args)
            {
                _taskNameChangeSub.OnNext($"{args.Text}");
            };
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_save, menu);

            _saveButton = menu.FindItem(Resource.Id.action_save);
            // Stays hidden until ShowSaveButton(true) is called.
            _saveButton.SetVisible(false);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                // A null or empty field becomes an empty string; otherwise surrounding whitespace
                // is trimmed, so "  Paint " is sent as "Paint" and a field of spaces as an empty
                // string.
                var taskModel = new TaskModel
                {
                    Name = string.IsNullOrEmpty(_name?.Text) ? string.Empty : _name.Text.Trim(),
                    Code = string.IsNullOrEmpty(_code?.Text) ? string.Empty : _code.Text.Trim()
                };

                // Only publishes the model; any saving and navigation come from SaveTapped
                // subscribers.
                _saveTapSub.OnNext(taskModel);

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() => { Dialogs.SimpleAlert(Context, "Error", message, "Ok").Show(); });
        }

        public void PopView()
        {
            Activity.RunOnUiThread(() => { Navigation.Pop(1); });
        }

        public void ShowMessage(string message)
        {
            Activity.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Short).Show(); });
        }

        public void ShowSaveButton(bool show)
        {
            // Relies on _saveButton from OnCreateOptionsMenu, so it must not be called before the
            // menu exists.
            Activity.RunOnUiThread(() => { _saveButton.SetVisible(show); });
        }

        public void ShowLoading(string message = null)
        {
            Activity.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Visible; });
        }

        public void HideLoading()
        {
            Activity.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Gone; });
        }

        public override void OnResume()
        {
            base.OnResume();

            // On each resume the name field is focused and the soft keyboard requested so typing
            // can start at once.
            _name.RequestFocus();
            var inputMethodManager = Activity?.Application?.GetSystemService(Context.InputMethodService) as
                InputMethodManager;
            inputMethodManager.ShowSoftInput(_name, ShowFlags.Implicit);
        }
    }
}
