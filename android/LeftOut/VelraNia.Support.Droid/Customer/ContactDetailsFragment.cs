/*
 * Shows one contact's details in a list and passes the user's choices on through observables.
 * Buttons in the list (call, text, email) only raise the fragment's own subjects with the fragment
 * itself as the value, leaving the action to whoever subscribes; tapping a phone number or an
 * email row instead opens the dialer or an email chooser directly. Subscriptions to the adapter
 * are made in OnViewCreated and disposed in OnDestroy. A bottom sheet built once per view lists
 * several phone numbers, and picking one is reported through OnPhoneNumberPressed. While the
 * fragment is resumed, its own toolbar replaces the activity's main toolbar, and OnStop puts the
 * main toolbar back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.BottomSheet;
using Android.Net;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Support.Droid.Customer
{
	public class ContactDetailsFragment : DrivenFragment, IContactDetails
	{
		/// <summary>
		/// Each subject is exposed below only as an IObservable, so outside code can subscribe but
		/// cannot push values.
		/// </summary>
		private readonly Subject<object> _onCallPressed = new Subject<object>();
		private readonly Subject<string> _onPhoneNumberPressed = new Subject<string>();
		private readonly Subject<object> _onTextTapped = new Subject<object>();
		private readonly Subject<object> _onEmailTapped = new Subject<object>();
		private readonly Subject<object> _onBackTapped = new Subject<object>();

		public IObservable<object> OnCallPressed => _onCallPressed;
		public IObservable<string> OnPhoneNumberPressed => _onPhoneNumberPressed;
		public IObservable<object> OnTextTapped => _onTextTapped;
		public IObservable<object> OnEmailTapped => _onEmailTapped;
		public IObservable<object> OnBackTapped => _onBackTapped;

		/// <summary>
		/// Filled by ServiceInjector in OnCreate; OnResume, OnStop and PopView all rely on it being
		/// set by then.
		/// </summary>
		[Inject]
		private IActivityNavigation Navigation { get; set; }

		private RecyclerView _recyclerView;
		private RecyclerView _bottomSheetRecyclerView;
		private ContactDetailsAdapter _contactDetailsAdapter;
		private BottomSheetDialog _bottomSheetDialog;
		private Toolbar _toolbar;

		private IDisposable _onCallButtonPressedSub;
		private IDisposable _onTexButtontPressedSub;
		private IDisposable _onEmailButtonPressedSub;
		private IDisposable _onPhoneTappedSub;
		private IDisposable _onEmailTappedSub;
		/// <summary>
		/// Set by ShowContactPhoneListBottomSheet rather than OnViewCreated, so it stays null until
		/// the phone list is first shown; the null-conditional dispose in OnDestroy covers that.
		/// </summary>
		private IDisposable _onBottomSheetPhoneTappedSub;

		/// <summary>
		/// Replaces the adapter's rows and asks for a full redraw; unlike the Navigate methods, it
		/// does not move itself onto the UI thread.
		/// </summary>
		public void LoadData(List<ContactDetailsItem> dataItems)
		{
			_contactDetailsAdapter.SetData(dataItems);
			_contactDetailsAdapter.NotifyDataSetChanged();
		}

		/// <summary>
		/// ACTION_SENDTO with a mailto URI limits the chooser to email apps; if the fragment is
		/// detached, Activity is null and nothing happens.
		/// </summary>
		public void NavigateToEmailOptions(string email)
		{
			Activity?.RunOnUiThread(() =>
			{
				var emailIntent = new Intent(Intent.ActionSendto);
				emailIntent.SetData(Android.Net.Uri.Parse("mailto:" + email));
				Activity.StartActivity(Intent.CreateChooser(emailIntent, "Send Email"));
			});
		}

		/// <summary>
		/// ACTION_DIAL only opens the dialer with the number filled in; the user still has to place
		/// the call.
		/// </summary>
		public void NavigateToPhoneCall(string phoneNumber)
		{
			Activity?.RunOnUiThread(() =>
			{
				var intent = new Intent(Intent.ActionDial);
				intent.SetData(Android.Net.Uri.Parse("tel:" + phoneNumber));
				// ResolveActivity returns null when no installed app handles the tel URI, so the
				// user sees a toast instead of an exception from StartActivity.
				if (intent.ResolveActivity(Activity.PackageManager) != null)
				{
					Activity.StartActivity(intent);
				}
				else
				{
					Toast.MakeText(Context, "Invalid phone number", ToastLength.Short).Show();
				}
			});
		}

		public void NavigateToText(string phoneNumber)
		{
			Activity?.RunOnUiThread(() =>
			{
				var uri = Android.Net.Uri.Parse("smsto:" + phoneNumber);
				var it = new Intent(Intent.ActionSendto, uri);
				// If no app handles smsto, the exception is caught and ignored, so the tap does
				// nothing and shows no message.
				try
				{
					Activity.StartActivity(it);
				}
				catch (ActivityNotFoundException)
				{
				}
			});
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			// Injection runs before base.OnCreate so Navigation is already set for any lifecycle
			// code that runs afterwards.
			ServiceInjector.InjectProperties(this);
			base.OnCreate(savedInstanceState);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_contact_details, container, attachToRoot: false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_recyclerView = view.FindViewById<RecyclerView>(Resource.Id.contact_details_recycler);
			_recyclerView.SetLayoutManager(new LinearLayoutManager(Context));

			_contactDetailsAdapter = new ContactDetailsAdapter();
			_recyclerView.SetAdapter(_contactDetailsAdapter);

			_toolbar = view.FindViewById<Toolbar>(Resource.Id.contact_details_toolbar);
			// The adapter's button events are turned into the fragment's own events, and the
			// fragment is the value sent.
			_onCallButtonPressedSub = _contactDetailsAdapter.OnCallButtonPressed.Subscribe(_ => { _onCallPressed.OnNext(this);});

			_onTexButtontPressedSub = _contactDetailsAdapter.OnTextButtonTapped.Subscribe(_ => { _onTextTapped.OnNext(this); });

			_onEmailButtonPressedSub = _contactDetailsAdapter.OnEmailButtonTapped.Subscribe(__ => { _onEmailTapped.OnNext(this); });

			// Phone and email row taps skip the subjects and open the intents right here.
			_onPhoneTappedSub = _contactDetailsAdapter.OnPhoneNumberPressed.Subscribe(phone => { NavigateToPhoneCall(phone); });

			_onEmailTappedSub = _contactDetailsAdapter.OnEmailPressed.Subscribe(email => { NavigateToEmailOptions(email); });

			// Inflated with a null parent because the view goes into the dialog, not into the
			// fragment's layout.
			var bottomSheetView = LayoutInflater.Inflate(Resource.Layout.bottomsheet_contact_details_list, null);
			_bottomSheetRecyclerView = bottomSheetView.FindViewById<RecyclerView>(Resource.Id.contact_details_bottom_sheet_recycler);

			var close = bottomSheetView.FindViewById<ImageView>(Resource.Id.contact_details_bottom_sheet_close);

			_bottomSheetRecyclerView.SetLayoutManager(new LinearLayoutManager(this.Context));
			_bottomSheetDialog = new BottomSheetDialog(Context);
			_bottomSheetDialog.SetContentView(bottomSheetView);

			// The close icon only dismisses the dialog; the dialog and its adapter are kept for
			// the next ShowContactPhoneListBottomSheet call.
			close.SetOnClickListener(new OnClickListener((_) =>
				{
					_bottomSheetDialog.Dismiss();
				}));
		}

		public override void OnDestroy()
		{
			_onCallButtonPressedSub?.Dispose();
			_onTexButtontPressedSub?.Dispose();
			_onEmailButtonPressedSub?.Dispose();
			_onPhoneTappedSub?.Dispose();
			_onEmailTappedSub?.Dispose();
			_onBottomSheetPhoneTappedSub?.Dispose();
			base.OnDestroy();
		}

		/// <summary>
		/// Puts back the activity's main toolbar that OnResume hid, so the next screen gets the
		/// usual action bar.
		/// </summary>
		public override void OnStop()
		{
			(Activity as AppCompatActivity).SetSupportActionBar(Navigation.MainToolbar);
			Navigation.MainToolbar.Visibility = ViewStates.Visible;
			base.OnStop();
		}

		/// <summary>
		/// Hides the main toolbar and makes this fragment's toolbar the support action bar; its
		/// navigation icon pops this fragment off the stack.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			Navigation.MainToolbar.Visibility = ViewStates.Gone;
			(Activity as AppCompatActivity).SetSupportActionBar(_toolbar);
			_toolbar.SetNavigationOnClickListener(new OnClickListener((v) =>
				{
					Navigation.Pop();
				}));
		}

		public override void OnError(string message)
		{
			Activity?.RunOnUiThread(() =>
			{
				Toast.MakeText(Context, message, ToastLength.Short).Show();
			});
        }

		/// <summary>
		/// A new adapter and subscription are created on each call; choosing a number raises
		/// OnPhoneNumberPressed and closes the sheet.
		/// </summary>
		public void ShowContactPhoneListBottomSheet(IEnumerable<ContactPhone> contactPhoneList)
		{
			var contactDetailsBottomSheetAdapter = new ContactDetailsBottomSheetRecyclerAdapter(contactPhoneList.ToList());
			_onBottomSheetPhoneTappedSub = contactDetailsBottomSheetAdapter.OnPhoneNumberPressed.Subscribe(phone =>
			{
				_onPhoneNumberPressed.OnNext(phone);
				_bottomSheetDialog.Dismiss();
			});
			_bottomSheetRecyclerView.SetAdapter(contactDetailsBottomSheetAdapter);
			// If the sheet is already open, this call closes it instead of showing it again, so
			// two calls in a row open it and then close it.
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
			Activity?.RunOnUiThread(() =>
			{
				Navigation.Pop();
			});
		}
	}
}
