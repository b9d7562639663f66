/*
 * Lists a customer's contacts and reports the contact the user taps. LoadData makes a new adapter
 * on the UI thread and gives it this fragment's subject, so adapter taps reach OnContactTapped
 * directly. When the list is null or empty, an empty-state label replaces the RecyclerView.
 * PushContactView gets the details fragment for a contact from the view factory and pushes it onto
 * the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;

namespace VelraNia.Support.Droid.Customer
{
	public class ContactListFragment : DrivenFragment, IContactsListView
    {
        /// <summary>
        /// Shared with every adapter LoadData creates, so subscribers to OnContactTapped keep
        /// receiving taps across reloads.
        /// </summary>
        private Subject<Contact> _onContactTapped = new Subject<Contact>();

		[Inject]
		private IActivityNavigation Navigation { get; set; }

		[Inject]
		private IViewFactory ViewFactory { get; set; }

		private RecyclerView _contactData;
		private ProgressBar _progressBar;
        private TextView _noComments;

		public IObservable<Contact> OnContactTapped => _onContactTapped;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.fragment_contact_list, container, false);
		}

		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			base.OnViewReady(view, savedInstanceState);
			// Injection happens here, after the view exists, so Navigation and ViewFactory are not
			// set before OnViewReady runs.
			ServiceInjector.InjectProperties(this);

			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.contact_list_progress_bar);
			_contactData = view.FindViewById<RecyclerView>(Resource.Id.contact_list_contacts_recyclerview);
			_noComments = view.FindViewById<TextView>(Resource.Id.contact_list_noAttachmentsLbl);

			_contactData.SetLayoutManager(new LinearLayoutManager(Context));
		}

		/// <summary>
		/// Always returns true; the adapter is swapped in later on the UI thread, so the return
		/// value does not mean the list has been drawn.
		/// </summary>
		public bool LoadData(IEnumerable<Contact> contacts)
		{
			Activity?.RunOnUiThread(() =>
			{
				_contactData.SetAdapter(new ContactListRecyclerAdapter(contacts, _onContactTapped));
				ToggleTextView(contacts.IsNullOrEmpty());
			});
			return true;
		}

		/// <summary>
		/// A true value shows the empty-state label and hides the list; false does the opposite.
		/// Nothing happens until both views have been found.
		/// </summary>
		private void ToggleTextView(bool hide)
		{
			if (_noComments != null && _contactData != null)
			{
				if (hide)
				{
					_noComments.Visibility = ViewStates.Visible;
					_contactData.Visibility = ViewStates.Gone;
				}
				else
				{
					_noComments.Visibility = ViewStates.Gone;
					_contactData.Visibility = ViewStates.Visible;
				}
			}
		}

		public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// Only clears the RecyclerView's pool of recycled views so later rows are made fresh; the
        /// adapter's data stays the same.
        /// </summary>
        public bool RefreshData()
        {
            Activity?.RunOnUiThread(() =>
            {
                _contactData.GetRecycledViewPool().Clear();
            });
            return true;
        }

        public bool SelectElement(object record)
        {
            return true;
        }

        /// <summary>
        /// The contact id is passed to the view factory, and the result is pushed under the tag
        /// "contact_details".
        /// </summary>
        public void PushContactView(int contactId)
        {
            var view = ViewFactory.GetView<IContactDetails>(contactId) as ContactDetailsFragment;
            Navigation.Push(view, "contact_details");
        }

	}
}
