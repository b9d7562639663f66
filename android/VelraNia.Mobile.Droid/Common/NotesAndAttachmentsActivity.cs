/*
 * Hosts a notes editor, either alone or beside an attachments list in two swipeable tabs, and
 * returns the saved notes (plus attachments in tabbed mode) to the caller as an Ok result. Callers
 * build the launch Intent with GetIntent, OnCreate reads the same extras back and builds a layout
 * from the stored activity type, and Finish intercepts exits to warn about unsaved note edits
 * before LeaveScreen or LeaveSmallNotesScreen packs the result. The type is kept in _activityType
 * so Finish follows the same branch OnCreate built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.ViewPager.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid;
using VelraNia.Mobile.Droid.Common;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Common
{
    [Activity(Label = "NotesAndAttachmentsActivity", Theme = "@style/VelraNiaTheme",
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class NotesAndAttachmentsActivity : AppCompatActivity
    {
        /// <summary>
        /// NotesKey and AttachmentsKey name the extras in both the launch Intent and the result
        /// Intent.
        /// </summary>
        public const string NotesKey = "notes";
        public const string AttachmentsKey = "attachments";
        public const string ViewPageStart = "view page start";
        public const string ActivityTypeKey = "activity_type";
        public const string DialogTitle = "Unsaved Notes";
        public const string DialogMessage = "You have made changes to your notes, but haven't saved. Would you like to leave and discard any unsaved changes, or stay and continue editing?";
        public const string DialogSave = "Stay";
        public const string DialogDiscard = "Leave and Discard Notes";
        /// <summary>
        /// Page indexes for the tabbed layout; they must match the tab order added in OnCreate and
        /// the adapter's page positions.
        /// </summary>
        public const int NotesView = 0;
        public const int AttachmentsView = 1;
        
        /// <summary>
        /// Set in OnCreate and read by Finish to choose which fragment to check for unsaved
        /// changes.
        /// </summary>
        private ActivityType _activityType;
        private ViewPager _pager;
        private NotesAndAttachmentsViewPagerAdapter _pagerAdapter;
        /// <summary>
        /// Set only in the notes-only (Undefined) layout; the tabbed layout reaches its notes
        /// fragment through _pagerAdapter.
        /// </summary>
        private NotesFragment _notesFragment;

        /// <summary>
        /// Attachments travel as a JSON string, and a null list is sent as an empty JSON array so
        /// OnCreate always has something to deserialize. The activity type goes in as its int value
        /// and is cast back in OnCreate.
        /// </summary>
        public static Intent GetIntent(Context context, string notes, IEnumerable<Attachment> attachments, int startingView = NotesView, ActivityType activityType = ActivityType.NotesAndAttachment)
        {
            var intent = new Intent(context, typeof(NotesAndAttachmentsActivity));
            
            intent.PutExtra(NotesKey, notes);
            intent.PutExtra(AttachmentsKey, JsonConvert.SerializeObject(attachments ?? Enumerable.Empty<Attachment>()));
            intent.PutExtra(ViewPageStart, startingView);
            intent.PutExtra(ActivityTypeKey, (int)activityType);

            return intent;
        }
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            SetContentView(Resource.Layout.activity_notes_attachments);

            _activityType = (ActivityType)Intent.GetIntExtra(ActivityTypeKey, (int)ActivityType.NotesAndAttachment);
            
            var notes = Intent.GetStringExtra(NotesKey);
            
            var tabs = FindViewById<TabLayout>(Resource.Id.na_tabs);
            _pager = FindViewById<ViewPager>(Resource.Id.na_viewpager);
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.na_toolbar);
            
            SetSupportActionBar(toolbar);

            // The Up arrow goes through the overridden Finish, so it gets the same unsaved-changes
            // check as other exits.
            toolbar.SetNavigationOnClickListener(new OnClickListener((v) =>
            {
                Finish();
            }));
            
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            switch (_activityType)
            {
                // Notes-only mode: tabs and pager are hidden and a single NotesFragment is placed
                // in the plain container.
                case ActivityType.Undefined:
                    tabs.Visibility = ViewStates.Gone;
                    _pager.Visibility = ViewStates.Gone;
                    FindViewById<FrameLayout>(Resource.Id.na_container).Visibility = ViewStates.Visible;
                    SupportActionBar.Title = "Notes";
                    _notesFragment = NotesFragment.CreateInstance(notes);
                    SupportFragmentManager.BeginTransaction()
                        .SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
                        .Replace(Resource.Id.na_container, _notesFragment)
                        .Commit();
                    break;
                case ActivityType.NotesAndAttachment:
                    var attachments = JsonConvert.DeserializeObject<IEnumerable<Attachment>>(Intent.GetStringExtra(AttachmentsKey));
                    var startingView = Intent.GetIntExtra(ViewPageStart, NotesView);
                
                    SupportActionBar.Title = "Notes and Attachments";
                    var attachmentsTab = tabs.NewTab().SetText("Attachments");
                    var notesTab = tabs.NewTab().SetText("Notes");

                    // Notes is added first so tab indexes 0 and 1 line up with NotesView and
                    // AttachmentsView and the adapter's positions, even though the Attachments tab
                    // object is created first.
                    tabs.AddTab(notesTab);
                    tabs.AddTab(attachmentsTab);

                    _pager.Adapter = _pagerAdapter = new NotesAndAttachmentsViewPagerAdapter(SupportFragmentManager, notes,
                        attachments); 
                    
                    // These two listeners link pager and tabs both ways: swiping selects the
                    // matching tab and tapping a tab moves the pager.
                    _pager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabs));
                    tabs.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(_pager));
                    // Opens on the requested page without the slide animation, e.g. startingView 1
                    // opens on Attachments.
                    _pager.SetCurrentItem(startingView, false);

                    break;
            }
        }

        /// <summary>
        /// Unsaved note edits open a confirm dialog; the callback's flag is true when the user
        /// chooses to stay, and only the false case leaves.
        /// </summary>
        public override void Finish()
        {
            switch (_activityType)
            {
                case ActivityType.Undefined:
                    
                    if (_notesFragment.HasChanges)
                    {
                        var dialog = Dialogs.Confirm(this, DialogTitle, DialogMessage, DialogSave, doesStay =>
                        {
                            if (!doesStay)
                            {
                                LeaveSmallNotesScreen();
                            }
                        }, DialogDiscard);

                        dialog.Show();
                    }
                    else
                    {
                        LeaveSmallNotesScreen();
                    }

                    break;
                case ActivityType.NotesAndAttachment:

                    // Only the notes fragment is checked; attachments never block leaving.
                    if (_pagerAdapter.NotesFragment.HasChanges)
                    {
                        var dialog = Dialogs.Confirm(this, DialogTitle, DialogMessage, DialogSave, doesStay =>
                        {
                            // Staying also pages back to the Notes tab, where the unsaved text is.
                            if (doesStay)
                            {
                                _pager.SetCurrentItem(NotesView, true);
                            }
                            else
                            {
                                LeaveScreen();
                            }
                        }, DialogDiscard);

                        dialog.Show();
                    }
                    else
                    {
                        LeaveScreen();
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns the adapter's notes, which hold the last saved text rather than discarded edits,
        /// plus the attachment models as JSON. It calls base.Finish because calling Finish here
        /// would re-enter the override and run the unsaved-changes check again.
        /// </summary>
        private void LeaveScreen()
        {
            var resultIntent = new Intent();

            resultIntent.PutExtra(NotesKey, _pagerAdapter.Notes);
            resultIntent.PutExtra(AttachmentsKey, JsonConvert.SerializeObject(_pagerAdapter.Attachments ?? Enumerable.Empty<AttachmentModel>()));

            SetResult(Result.Ok, resultIntent); 

            base.Finish();
        }
        
        /// <summary>
        /// Notes-only counterpart of LeaveScreen: returns just the notes extra, again finishing
        /// through base.Finish to skip the override.
        /// </summary>
        private void LeaveSmallNotesScreen()
        {
            var resultIntent = new Intent();

            resultIntent.PutExtra(NotesKey, _notesFragment.Notes);

            SetResult(Result.Ok, resultIntent);
            
            base.Finish();
        }
    }
}
