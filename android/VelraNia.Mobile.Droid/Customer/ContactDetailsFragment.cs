/*
 * Shows one contact's details in a list and turns user actions into observables for a controller,
 * while carrying out the navigation that controller requests. In OnViewCreated, call, text and
 * email button taps from ContactDetailsAdapter are re-emitted through the fragment's own subjects,
 * while tapped phone numbers and emails open the dialer or mail chooser directly. A bottom sheet
 * built once in OnViewCreated is refilled by ShowContactPhoneListBottomSheet, and a pick there is
 * re-emitted on OnPhoneNumberPressed. Menu items can be added only after OnCreateOptionsMenu
 * signals OptionsMenuReady. OnResume and OnStop swap the activity's main toolbar for this
 * fragment's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.Customer;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using Google.Android.Material.BottomSheet;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Customer
{
    public class ContactDetailsFragment : DrivenFragment, IContactDetails
    {
        private RecyclerView _bottomSheetRecyclerView;
        private ContactDetailsAdapter _contactDetailsAdapter;
        private BottomSheetDialog _bottomSheetDialog;
        /// <summary>
        /// Signal-only subjects here emit the fragment itself as their value; only the phone
        /// subject carries data.
        /// </summary>
        private readonly Subject<object> _onCallPressed = new Subject<object>();
        private readonly Subject<string> _onPhoneNumberPressed = new Subject<string>();
        private readonly Subject<object> _onTextTapped = new Subject<object>();
        private readonly Subject<object> _onEmailTapped = new Subject<object>();
        private readonly Subject<object> _onBackTapped = new Subject<object>();
        private readonly Subject<object> _onEditContactTapped = new Subject<object>();
        /// <summary>
        /// Emits true on each OnCreateOptionsMenu call; ShowHideMenuOptions relies on the menu and
        /// inflater that call stores.
        /// </summary>
        private readonly Subject<bool> _optionsMenuReadySub = new Subject<bool>();
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;
        private IMenu _menu;
        private MenuInflater _menuInflater;

        /// <summary>
        /// Held so OnViewCreated can drop old subscriptions when the view is rebuilt, and so
        /// OnDestroy can release them all.
        /// </summary>
        private IDisposable _onCallButtonPressedSub, _onTexButtontPressedSub,
            _onEmailButtonPressedSub, _onPhoneTappedSub, _onEmailTappedSub, _onBottomSheetPhoneTappedSub;

        public IObservable<object> OnCallPressed => _onCallPressed;
        public IObservable<string> OnPhoneNumberPressed => _onPhoneNumberPressed;
        public IObservable<object> OnTextTapped => _onTextTapped;
        public IObservable<object> OnEmailTapped => _onEmailTapped;
        public IObservable<object> OnBackTapped => _onBackTapped;
        public IObservable<object> OnEditContactTapped => _onEditContactTapped;

        public IObservable<bool> OptionsMenuReady => _optionsMenuReadySub;

        [Inject] private IViewFactory _viewFactory { get; set; }

        /// <summary>
        /// Replaces the whole list and redraws every row, so it must run after OnViewCreated has
        /// created the adapter.
        /// </summary>
        public void LoadData(List<ContactDetailsItem> dataItems)
        {
            _contactDetailsAdapter.SetData(dataItems);
            _contactDetailsAdapter.NotifyDataSetChanged();
        }

        public void NavigateToEmailOptions(string email)
        {
            // The intent is built and started on the UI thread so callers on any thread can use
            // this; when the fragment is detached, Activity is null and nothing happens.
            Activity?.RunOnUiThread(() =>
            {
                // ACTION_SENDTO with a mailto: URI limits handlers to email apps, and the chooser
                // lets the user pick one each time.
                var intent = new Intent(Intent.ActionSendto);
                intent.SetData(Uri.Parse($"mailto:{email}"));

                Activity.StartActivity(Intent.CreateChooser(intent, LocalizedStrings.SendEmail));
            });
        }

        public void NavigateToPhoneCall(string phoneNumber)
        {
            Activity?.RunOnUiThread(() =>
            {
                // ACTION_DIAL opens the dialer with the number filled in but does not place the
                // call.
                var callIntent = new Intent(Intent.ActionDial);
                callIntent.SetData(Uri.Parse($"tel:{phoneNumber}"));

                // ResolveActivity returns null when no installed app handles the intent, such as
                // on a device without a dialer; a toast is shown instead.
                if (callIntent.ResolveActivity(Activity.PackageManager) != null)
                    Activity.StartActivity(callIntent);
                else
                {
                    Toast.MakeText(Context, LocalizedStrings.InvalidPhoneNumber, ToastLength.Short).Show();
                }
            });
        }

        public void NavigateToText(string phoneNumber)
        {
            Activity?.RunOnUiThread(() =>
            {
                var uri = Uri.Parse($"smsto:{phoneNumber}");
                var intent = new Intent(Intent.ActionSendto, uri);
                // Unlike the call path, a missing SMS handler is caught and ignored, so the tap
                // has no visible effect.
                try
                {
                    Activity.StartActivity(intent);
                }
                catch (ActivityNotFoundException)
                {
                }
            });
        }
        

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Injection runs before anything else so _viewFactory is set before ShowEditContact
            // can use it.
            this.InjectProperties();
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_contact_details, container, false);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            _toolbar.Title = string.Empty;

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.infoRecyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this.Context));

            _contactDetailsAdapter = new ContactDetailsAdapter();
            recyclerView.SetAdapter(_contactDetailsAdapter);

            // OnViewCreated can run again for the same fragment when its view is recreated, and
            // each run builds a new adapter. Disposing first stops subscriptions to the previous
            // adapter from lingering alongside the new ones.
            _onCallButtonPressedSub?.Dispose();
            _onCallButtonPressedSub = _contactDetailsAdapter.OnCallButtonPressed.Subscribe(_ => { _onCallPressed.OnNext(this); });

            _onTexButtontPressedSub?.Dispose();
            _onTexButtontPressedSub = _contactDetailsAdapter.OnTextButtonTapped.Subscribe(_ => { _onTextTapped.OnNext(this); });

            _onEmailButtonPressedSub?.Dispose();
            _onEmailButtonPressedSub = _contactDetailsAdapter.OnEmailButtonTapped.Subscribe(_ => { _onEmailTapped.OnNext(this); });

            _onPhoneTappedSub?.Dispose();
            // Phone and email taps inside the list are handled here directly rather than passed to
            // a controller.
            _onPhoneTappedSub = _contactDetailsAdapter.OnPhoneNumberPressed.Subscribe(phone => { NavigateToPhoneCall(phone); });

            _onEmailTappedSub?.Dispose();
            _onEmailTappedSub = _contactDetailsAdapter.OnEmailPressed.Subscribe(email => { NavigateToEmailOptions(email); });

            // The sheet is inflated without a parent because the BottomSheetDialog hosts it; its
            // recycler gets an adapter only in ShowContactPhoneListBottomSheet.
            var sheetView = LayoutInflater.Inflate(Resource.Layout.bottom_dialog_sheet_email_phone, null);
            _bottomSheetRecyclerView = sheetView.FindViewById<RecyclerView>(Resource.Id.memberOptionsRecyclerView);
            var closeBottomSheetBtn = sheetView.FindViewById<ImageView>(Resource.Id.closeBottomSheetButton);
            _bottomSheetRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            _bottomSheetDialog = new BottomSheetDialog(Context);
            _bottomSheetDialog.SetContentView(sheetView);

            closeBottomSheetBtn.SetOnClickListener(new OnClickListener(_ => { _bottomSheetDialog.Dismiss(); }));

            // Needed for the framework to call OnCreateOptionsMenu and OnOptionsItemSelected on
            // this fragment.
            HasOptionsMenu = true;
        }

        public override void OnDestroy()
        {
            // Also releases the bottom sheet subscription that ShowContactPhoneListBottomSheet
            // creates.
            _onCallButtonPressedSub?.Dispose();
            _onCallButtonPressedSub = null;

            _onTexButtontPressedSub?.Dispose();
            _onTexButtontPressedSub = null;

            _onEmailButtonPressedSub?.Dispose();
            _onEmailButtonPressedSub = null;

            _onPhoneTappedSub?.Dispose();
            _onPhoneTappedSub = null;

            _onEmailTappedSub?.Dispose();
            _onEmailTappedSub = null;

            _onBottomSheetPhoneTappedSub?.Dispose();
            _onBottomSheetPhoneTappedSub = null;

            base.OnDestroy();
        }

        public override void OnStop()
        {
            // Puts the activity's main toolbar back as the action bar when this screen leaves
            // view, undoing OnResume.
            var appCompatActivity = Activity as AndroidX.AppCompat.App.AppCompatActivity;
            var mainActivity = Activity as MainActivity;
            appCompatActivity.SetSupportActionBar(mainActivity.MainToolbar);
            mainActivity.MainToolbar.Visibility = ViewStates.Visible;

            base.OnStop();
        }

        public override void OnResume()
        {
            base.OnResume();
            var mainActivity = Activity as MainActivity;
            // Hides the shared toolbar and makes this fragment's toolbar the action bar; its
            // navigation button pops this screen.
            mainActivity.MainToolbar.Visibility = ViewStates.Gone;
            var appCompatActivity = Activity as AndroidX.AppCompat.App.AppCompatActivity;
            appCompatActivity.SetSupportActionBar(_toolbar);
            _toolbar.SetNavigationOnClickListener(new OnClickListener(v => { NavigationHelper.Pop(); }));
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Short).Show(); });
        }

        public void ShowContactPhoneListBottomSheet(IEnumerable<Domain.ContactPhone> contactPhoneList)
        {
            // A fresh adapter is built on every call, so the sheet shows exactly the list just
            // passed in.
            var adapter = new ContactDetailsBottomSheetRecyclerAdapter(contactPhoneList.ToList());

            _onBottomSheetPhoneTappedSub?.Dispose();
            // The previous adapter's subscription is dropped first. Picking a number forwards it
            // and closes the sheet.
            _onBottomSheetPhoneTappedSub = adapter.OnPhoneNumberPressed.Subscribe(phone =>
            {
                _onPhoneNumberPressed.OnNext(phone);
                _bottomSheetDialog.Dismiss();
            });

            _bottomSheetRecyclerView.SetAdapter(adapter);

            // Acts as a toggle: calling while the sheet is open closes it, leaving the new adapter
            // set but not shown.
            if (_bottomSheetDialog.IsShowing)
            {
                _bottomSheetDialog.Dismiss();
            }
            else
            {
                _bottomSheetDialog.Create();
                _bottomSheetDialog.Show();
            }
        }

        public void PopView()
        {
            NavigationHelper.Pop();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Stored for ShowHideMenuOptions, which inflates items later, once the controller
            // decides whether editing is allowed.
            _menu = menu;
            _menuInflater = inflater;
            _optionsMenuReadySub.OnNext(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Returning false leaves the event unconsumed, so normal menu handling continues,
            // including for the edit item.
            if (item.ItemId == Resource.Id.action_edit_contact)
            {
                _onEditContactTapped.OnNext(this);
            }

            return false;
        }

        public void ShowEditContact(int customerId, int contactId)
        {
            Activity?.RunOnUiThread(() =>
            {
                var param = new AddEditContactViewParam(customerId, contactId);
                // The edit screen is resolved through the injected factory with the customer and
                // contact ids, then pushed with its own tag and localized title.
                var fragment = _viewFactory.GetView<IAddEditContact>(param) as AddEditContactFragment;

                NavigationHelper.Push(fragment, "add_edit_contact", LocalizedStrings.EditContact);
            });
        }

        public void ShowHideMenuOptions(bool showEditContact)
        {
            Activity?.RunOnUiThread(() =>
            {
                // With false nothing changes. The edit item is added only when true, and its title
                // then comes from the localized strings.
                if (showEditContact)
                {
                    _menuInflater.Inflate(Resource.Menu.menu_contact_details, _menu);
                    var editContactMenuItem = _menu.FindItem(Resource.Id.action_edit_contact);
                    editContactMenuItem.SetTitle(LocalizedStrings.EditContact);
                }
            });
        }
    }
}
