/*
 * Drives the screen for editing one reminder. Once the view is ready, the fragment looks up the
 * name and notes fields, the two type radio buttons and the delete button, then exposes them
 * through properties and three subjects that subscribers read. Save comes from the options menu,
 * while type changes and delete come from the shared OnClick handler. Each tap is pushed into its
 * subject, with the fragment or the chosen type as the payload. Values flow back in through Name,
 * Notes, ViewTitle, SetInitialReminderType and ShowDelete, so OnViewReady must run before any of
 * those, since they dereference the looked-up views.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.Droid.Features.Reminders
{
    public class ReminderEditFragment : DrivenFragment, IReminderEditView, ITaggedView, IView, IContainingView, View.IOnClickListener
    {
        #region Private Variables

        /// <summary>
        /// Both save and delete emit the fragment itself as the value, so the payload carries no
        /// detail beyond the fact of the tap.
        /// </summary>
        private readonly Subject<object> _saveTapped = new Subject<object>();
        private readonly Subject<object> _deleteTapped = new Subject<object>();
        private readonly Subject<ReminderType> _reminderTypeChanged = new Subject<ReminderType>();

        private EditText _reminderName;
        private EditText _reminderNotes;
        private RadioButton _actionBased;
        private RadioButton _calendarBased;
        private Button _deleteButton;
        private View _parent;
        private ScrollView _scrollView;
        /// <summary>
        /// Held so ShowDeleteButton can edit the scroll view's margins in place and assign them
        /// back; the cast in OnViewReady requires the scroll view's params to be RelativeLayout
        /// params, or it throws InvalidCastException.
        /// </summary>
        private RelativeLayout.LayoutParams _layoutParams;

        #endregion

        #region Properties

        public IObservable<object> SaveTapped => _saveTapped;

        public IObservable<object> DeleteTapped => _deleteTapped;

        public IObservable<ReminderType> ReminderTypeChanged => _reminderTypeChanged;

        public string Name
        {
            get => _reminderName.Text;
            set => _reminderName.Text = value;
        }

        public string Notes
        {
            get => _reminderNotes.Text;
            set => _reminderNotes.Text = value;
        }

        public string ViewTitle
        {
            // Needs the fragment to be attached to a ReminderActivity; otherwise _reminderActivity
            // is null and both getter and setter throw NullReferenceException.
            get => _reminderActivity.SupportActionBar.Title;
            set => _reminderActivity.SupportActionBar.Title = value;
        }

        string ITaggedView.Tag => Tag;

        /// <summary>
        /// Null when detached, and also null when the host is some other Context type, because the
        /// as operator yields null on a type mismatch.
        /// </summary>
        private ReminderActivity _reminderActivity => Context != null ? Context as ReminderActivity : null;

        #endregion

        #region Public Methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_reminder_edit, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            // Without this flag Android does not call OnCreateOptionsMenu for this fragment, so
            // the Save item would not appear.
            HasOptionsMenu = true;

            _scrollView = view.FindViewById<ScrollView>(Resource.Id.scroll_view);
            _reminderName = view.FindViewById<EditText>(Resource.Id.reminder_name);
            _reminderNotes = view.FindViewById<EditText>(Resource.Id.reminder_notes);
            _calendarBased = view.FindViewById<RadioButton>(Resource.Id.calendar_type);
            _actionBased = view.FindViewById<RadioButton>(Resource.Id.action_type);
            _deleteButton = view.FindViewById<Button>(Resource.Id.delete_button);
            _parent = view;
            _layoutParams = (RelativeLayout.LayoutParams)_scrollView.LayoutParameters;

            // The delete button starts hidden; only ShowDelete makes it visible.
            _deleteButton.Visibility = ViewStates.Gone;

            // All three buttons share this fragment's OnClick, which tells them apart by view id.
            _actionBased.SetOnClickListener(this);
            _calendarBased.SetOnClickListener(this);
            _deleteButton.SetOnClickListener(this);
            _reminderName.Hint = LocalizedStrings.Title;
            _reminderNotes.Hint = LocalizedStrings.Notes;
            _calendarBased.Text = LocalizedStrings.CalendarBased;
            _actionBased.Text = LocalizedStrings.ActionBased;
            _deleteButton.Text = LocalizedStrings.DeleteReminder;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.EditReminder, menu);
            var saveMenuItem = menu.FindItem(Resource.Id.save);
            saveMenuItem.SetTitle(LocalizedStrings.Save);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.save:
                    // Emits first, then still hands the item to the base handler and returns its
                    // result.
                    _saveTapped.OnNext(this);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        void ShowDeleteButton(bool isShow)
        {
            if (isShow)
            {
                _deleteButton.Visibility = ViewStates.Visible;
                // While the delete button is shown, the scroll view gets a 56 dp bottom margin,
                // converted to pixels for this device; SetMargins also sets the other three
                // margins to 0. Hiding the button puts the bottom margin back to 0.
                var height = Utils.DpToPx(Context, 56);
                _layoutParams.SetMargins(0, 0, 0, height);
                // Assigning the params back is what makes the scroll view apply the changed
                // margin.
                _scrollView.LayoutParameters = _layoutParams;
            }
            else
            {
                _deleteButton.Visibility = ViewStates.Gone;
                _layoutParams.BottomMargin = 0;
                _scrollView.LayoutParameters = _layoutParams;
            }
        }

        public override void OnPause()
        {
            // Hides the soft keyboard before the fragment leaves the foreground.
            _parent.DismissKeyboard(Activity);
            base.OnPause();
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        #endregion

        #region View.IOnClickListener implementation

        /// <summary>
        /// Clicks from any other view id fall through the switch and emit nothing.
        /// </summary>
        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.action_type:
                    _reminderTypeChanged.OnNext(ReminderType.ActionBased);
                    break;
                case Resource.Id.calendar_type:
                    _reminderTypeChanged.OnNext(ReminderType.CalendarBased);
                    break;
                case Resource.Id.delete_button:
                    _deleteTapped.OnNext(this);
                    break;
            }
        }

        #endregion

        #region IView implementation

        public void Pop()
        {
            Navigation.NavigationHelper.Pop(1, true, null);
        }

        public void Alert(string title, string message)
        {
            Dialogs.SimpleAlert(Context, title, message).Show();
        }

        public Task<bool> Confirm(string title, string message, string confirmTitle, string cancelTitle)
        {
            // Turns the callback-based dialog into an awaitable task: the task completes with the
            // bool the dialog reports, and it stays pending until the dialog calls back.
            var tsc = new TaskCompletionSource<bool>();
            Dialogs.Confirm(Context, title, message, confirmTitle, didConfirm =>
            {
                tsc.SetResult(didConfirm);
            }, cancelTitle).Show();
            return tsc.Task;
        }

        public void ShowDelete()
        {
            ShowDeleteButton(true);
        }

        #endregion

        #region ITaggedView Implementation

        public void SetView(ITaggedView injectee, string containerTag)
        {
            // Swaps the given fragment into reminder_container_view under containerTag, replacing
            // whatever that container held. The cast throws if injectee is not a Fragment, and
            // Commit schedules the change rather than running it at once.
            ChildFragmentManager.BeginTransaction()
                           .SetTransition(FragmentTransaction.TransitFragmentOpen)
                           .Replace(Resource.Id.reminder_container_view, (Fragment)injectee, containerTag)
                           .Commit();

        }

        public ITaggedView GetView(string containerTag)
        {
            // Returns null for every tag.
            return null;
        }

        public void SetInitialReminderType(ReminderType type)
        {
            // Sets both buttons explicitly so that exactly one ends up checked; any other type
            // value leaves both buttons as they were.
            switch (type)
            {
                case ReminderType.ActionBased:
                    _actionBased.Checked = true;
                    _calendarBased.Checked = false;
                    break;
                case ReminderType.CalendarBased:
                    _actionBased.Checked = false;
                    _calendarBased.Checked = true;
                    break;
            }
        }

        #endregion
    }
}
