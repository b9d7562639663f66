/*
 * Shows one customer's details screen: logo, name, address, phone, website, notes, a map link, a
 * follow menu item, and a child communication view. Outside code fills it through setter methods;
 * each one runs on the UI thread and does nothing once the fragment has no Activity. Most setters
 * also make their hidden field visible, so a field appears only after it is set. Map-link and
 * follow taps go out through subjects with the fragment as the value. While the fragment is
 * resumed, its toolbar replaces the main one, and a back-press subscription resets the
 * communication tab to 0 before back navigation goes on.
 */
using System;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Widget;
using AndroidX.CoordinatorLayout.Widget;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Support.Droid.Comments;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.FloatingActionButton;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Support.Droid.Customer
{
	public class CustomerDetailsFragment : DrivenFragment, ICustomerDetails
    {
        private readonly Subject<object> _onViewMapTapped = new Subject<object>();
        private readonly Subject<object> _onFollowTapped = new Subject<object>();
        /// <summary>
        /// Holds the back-press subscription. OnResume replaces it and OnStop disposes it, so only
        /// one subscription is active while the screen is resumed.
        /// </summary>
        private IDisposable _backNavObs;

		[Inject]
		private IActivityNavigation Navigation { get; set; }

		[Inject]
		private IViewFactory ViewFactory { get; set; }

		[Inject]
		private IDialogsFactory DialogsFactory { get; set; }

		[Inject]
		private ICommunicationTabService TabService { get; set; }

		private Toolbar _toolbar;
        private TextView _customerLogo;
        private TextView _customerBusinessName;
        private TextView _customerAddress;
        private TextView _customerViewMapLink;
        private TextView _customerPhone;
        private TextView _customerWebsite;
        private TextView _customerNotes;
        private ViewGroup _buttonsViewGroup;
        private RelativeLayout _actionButtonsContainer;
        private NestedScrollView _nestedScrollView;

        private IMenu _menu;

        public IObservable<object> OnViewMapTapped => _onViewMapTapped;
        public IObservable<object> OnBackTapped => new Subject<object>();
        public IObservable<object> OnFollowTapped => _onFollowTapped;

        /// <summary>
        /// Undoes OnResume: the main toolbar comes back as the action bar with its own navigation
        /// handler, and back presses stop going through this fragment.
        /// </summary>
        public override void OnStop()
        {
			(Activity as AppCompatActivity).SetSupportActionBar(Navigation.MainToolbar);
			Navigation.RestoreMainToolbarNavHandler();
			Navigation.MainToolbar.Visibility = ViewStates.Visible;

			_backNavObs?.Dispose();
            base.OnStop();
        }

        public override void OnResume()
        {
			base.OnResume();

			Navigation.MainToolbar.Visibility = ViewStates.Gone;
			(Activity as AppCompatActivity).SetSupportActionBar(_toolbar);

			// The old subscription is disposed first so that repeated resumes do not stack
			// handlers that would reset the tab and run the interceptor more than once.
			_backNavObs?.Dispose();
			_backNavObs = Navigation.BackPressListener.Subscribe(continueBack =>
			{
				// Values that are not a bool are ignored. For a bool, the tab is set to 0 before
				// the interceptor is called with that value.
				if (continueBack is bool)
				{
					TabService.SetCurrentTab(0);
					Navigation.BackNavInterceptor.Invoke((bool)continueBack);
				}
			});

			// The toolbar's up button does the same tab reset as a back press, then pops this
			// fragment.
			_toolbar.SetNavigationOnClickListener(new OnClickListener((v) =>
			{
				TabService.SetCurrentTab(0);
				Navigation.Pop();
			}));
		}

        public override void OnCreate(Bundle savedInstanceState)
        {
            // Injection runs before base.OnCreate so all four injected services are set before any
            // later lifecycle method uses them.
            ServiceInjector.InjectProperties(this);
            base.OnCreate(savedInstanceState);
        }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_customer_details, container, false);
		}

		protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _toolbar = view.FindViewById<Toolbar>(Resource.Id.customer_toolbar);
		    _customerLogo = view.FindViewById<TextView>(Resource.Id.customer_logo);
			_customerBusinessName = view.FindViewById<TextView>(Resource.Id.customer_business_name);
			_customerAddress = view.FindViewById<TextView>(Resource.Id.customer_address);
            _customerViewMapLink = view.FindViewById<TextView>(Resource.Id.customer_view_map_link);
            _customerPhone = view.FindViewById<TextView>(Resource.Id.customer_phone);
            _customerWebsite = view.FindViewById<TextView>(Resource.Id.customer_website);
            _customerNotes = view.FindViewById<TextView>(Resource.Id.customer_notes);
            _buttonsViewGroup = view.FindViewById<ViewGroup>(Resource.Id.customer_buttons_container);
            _actionButtonsContainer = view.FindViewById<RelativeLayout>(Resource.Id.customer_actionbutton_container);
            _nestedScrollView = view.FindViewById<NestedScrollView>(Resource.Id.customer_nested_scrollview);

            _customerViewMapLink.SetOnClickListener(new OnClickListener((v) =>
            {
                _onViewMapTapped.OnNext(this);
            }));

            // Needed for OnCreateOptionsMenu to be called, which inflates the follow item and
            // stores the menu.
            this.HasOptionsMenu = true;
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_customer_details, menu);
            // Stored so UpdateFollowText can change the follow item's title later.
            _menu = menu;
        }

        /// <summary>
        /// Always returns false even after raising OnFollowTapped, so the selection is not marked
        /// as handled here.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.customer_details_follow_menu_item)
            {
                _onFollowTapped.OnNext(this);
            }
            return false;
        }

        public void SetAddress(string address)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerAddress.Visibility = ViewStates.Visible;
                _customerAddress.Text = address;
            });
        }

		public void SetLogo(CustomerType customerType)
		{
			Activity?.RunOnUiThread(() =>
			{
				// Only CustomerType.Business gets the business icon; every other value, including
				// any added later, gets the person icon.
				if (CustomerType.Business.Equals(customerType))
				{
					_customerLogo.Text = Resources.GetString(Resource.String.icon_material_business);
				}
				else
				{
					_customerLogo.Text = Resources.GetString(Resource.String.icon_material_person);
				}
			});
		}

		public void SetNameTitle(string name)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerBusinessName.Text = name;
            });
        }

        public void SetNotes(string notes)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerNotes.Visibility = ViewStates.Visible;
                _customerNotes.Text = notes;
            });
        }

        public void SetOnViewMapEnabled(bool isEnabled)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerViewMapLink.Visibility = ViewStates.Visible;
                _customerViewMapLink.Enabled = isEnabled;
            });
        }

        public void SetPhoneNumber(string phoneNumber)
        {
            Activity?.RunOnUiThread(() =>
            {
                _customerPhone.Visibility = ViewStates.Visible;
                _customerPhone.Text = phoneNumber;
            });
        }

        /// <summary>
        /// A null or empty website leaves the field as it was, so it stays hidden unless an earlier
        /// call showed it.
        /// </summary>
        public void SetWebsite(string website)
        {
            Activity?.RunOnUiThread(() =>
            {
				if (!string.IsNullOrEmpty(website))
				{
					_customerWebsite.Visibility = ViewStates.Visible;
					_customerWebsite.Text = website;
				}
            });
        }

        public void PopView()
        {
        }

        public void ShowMessage(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// The comment parameters and the button container are passed together as a tuple to the
        /// view factory, so the communication view can use this screen's button area.
        /// CommitAllowingStateLoss lets the replace go through even after the fragment's state has
        /// been saved.
        /// </summary>
        public void ShowCommunicationView(int customerID, int? commentID)
        {
            Activity?.RunOnUiThread(() =>
            {
                var communicationParam = new Tuple<CommentEntityParams, object>(new CommentEntityParams(CommentAssociationType.Customer, customerID, commentID), _buttonsViewGroup);
                var communicationView = ViewFactory.GetView<ICommunicationIndexView>(communicationParam);
                ChildFragmentManager.BeginTransaction().Replace(Resource.Id.customer_communication_frame, communicationView as CommunicationIndexFragment, "customerdetails_tabs").CommitAllowingStateLoss();

            });
        }

        /// <summary>
        /// If the options menu has not been created yet, _menu is null and the title change is
        /// skipped.
        /// </summary>
        public void UpdateFollowText(string text)
        {
            Activity?.RunOnUiThread(() =>
            {
                _menu?.FindItem(Resource.Id.customer_details_follow_menu_item)?.SetTitle(text);
            });
        }

        /// <summary>
        /// When the buttons are shown, the scroll view gets a bottom margin of 80 units converted
        /// with Utils.DpToPx, so its last content is not covered by the buttons. Hiding them sets
        /// the margin back to 0. The layout parameters are assigned back so the new margin takes
        /// effect.
        /// </summary>
        public void ShowButtonContainer(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                var layoutParams = (CoordinatorLayout.LayoutParams)_nestedScrollView.LayoutParameters;
                if (show)
                {
                    _actionButtonsContainer.Visibility = ViewStates.Visible;
                    layoutParams.SetMargins(left: 0, top: 0, right: 0, bottom: Utils.DpToPx(Context, 80));
                }
                else
                {
                    _actionButtonsContainer.Visibility = ViewStates.Gone;
                    layoutParams.SetMargins(0, 0, 0, 0);
                }
                _nestedScrollView.LayoutParameters = layoutParams;
            });
        }

        public void ShowLoadingDialog(string message)
        {
			Activity?.RunOnUiThread(() =>
			{
				DialogsFactory.GetDialogs().ShowLoading(message);
			});
		}

        public void HideLoadingDialog()
        {
			Activity?.RunOnUiThread(() =>
			{
				DialogsFactory.GetDialogs().HideLoading();
			});
		}

		/// <summary>
		/// The float is cast to int, which drops the fraction, so 120.9 scrolls to y = 120. The x
		/// position always stays 0.
		/// </summary>
		public void ScrollToY(float value)
		{
			Activity?.RunOnUiThread(() =>
			{
				_nestedScrollView.SmoothScrollTo(0, (int)value);
			});
		}
    }
}
