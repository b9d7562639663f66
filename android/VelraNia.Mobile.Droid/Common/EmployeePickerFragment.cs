using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.FloatingActionButton;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Common
{
	/// <summary>
	/// Fragment side of the employee picker. User actions are published through the four
	/// observables, and the driving presenter pushes data back through the IEmployeePickerView
	/// setters.
	/// </summary>
	public class EmployeePickerFragment : DrivenFragment, IEmployeePickerView, SwipeRefreshLayout.IOnRefreshListener, SearchView.IOnQueryTextListener
	{
		private readonly Subject<EmployeePickerItem> _employeeSelectedSub = new Subject<EmployeePickerItem>();
		private readonly Subject<object> _addButtonTapSub = new Subject<object>();
		private readonly Subject<string> _searchTextSub = new Subject<string>();
		private readonly Subject<object> _dataRefreshSub = new Subject<object>();

		private PickerAdapterBase<EmployeePickerItem> _recyclerAdapter;
		private SwipeRefreshLayout _refreshLayout;
		private FloatingActionButton _fab;
		private ProgressBar _progressBar;
		private SearchView _searchView;
		private LinearLayout _searchViewContainer;
		private TextView _searchResultsLabel;

		public IObservable<object> AddButtonTapped => _addButtonTapSub;

		public IObservable<EmployeePickerItem> ItemSelected => _employeeSelectedSub;

		public IObservable<string> SearchTextChanged => _searchTextSub;

		public IObservable<object> DataRefreshed => _dataRefreshSub;

		[Inject]
		IReportingService _reportingService { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Injection has to run before OnViewReady, because the adapter built there receives
			// _reportingService.
			ServiceInjector.InjectProperties(this);
			return inflater.Inflate(Resource.Layout.fragment_employee_picker, container, false);
		}

		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			var employeesRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.employeePicker_recyclerView);
			// The adapter writes taps straight into _employeeSelectedSub, so ItemSelected fires
			// from inside the adapter and not from this class.
			_recyclerAdapter = new PickerAdapterBase<EmployeePickerItem>(_employeeSelectedSub, _reportingService, PickerType.Employee);
			employeesRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
			employeesRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
			employeesRecyclerView.SetAdapter(_recyclerAdapter);

			_refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.employeePicker_swipeRefreshLayout);
			_refreshLayout.SetOnRefreshListener(this);
			_fab = view.FindViewById<FloatingActionButton>(Resource.Id.employeePicker_fab);
			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.employeePicker_progressBar);
			_searchResultsLabel = view.FindViewById<TextView>(Resource.Id.employeePicker_searchResultsLabel);
			_searchView = view.FindViewById<SearchView>(Resource.Id.employeePicker_searchView);
			_searchView.QueryHint = LocalizedStrings.SearchEmployees;
			_searchView.SetOnQueryTextListener(this);
			_searchView.SetIconifiedByDefault(false);
			// The search field stays expanded but does not take focus when the view is shown.
			_searchView.ClearFocus();
			_searchViewContainer = view.FindViewById<LinearLayout>(Resource.Id.employeePicker_searchViewContainer);
			// The sender pushed into the subject is the fragment itself; subscribers only get a
			// signal, with no payload.
			_fab.SetOnClickListener(new OnClickListener((v) =>
			{
				_addButtonTapSub.OnNext(this);
			}));
		}

		public override void OnPause()
		{
			// The keyboard is dismissed before base.OnPause, while the search view is still
			// attached.
			_searchView.DismissKeyboard(Activity);
			base.OnPause();
		}

		public void PopView()
		{
			NavigationHelper.Pop(1);
		}

		public void SetData(IEnumerable<EmployeePickerItem> employees, PickerType pickerType)
		{
			// These setters marshal onto the UI thread. If the fragment is no longer attached
			// (Activity is null), the update is dropped.
			Activity?.RunOnUiThread(async () =>
			{
				await _recyclerAdapter.SetData(employees);
				// The refresh is raised only after the adapter has finished taking the new data.
				_recyclerAdapter.NotifyDataSetChanged();
			});
		}

		public void ShowAddButton(bool show)
		{
			Activity?.RunOnUiThread(() =>
			{
				if (show)
				{
					_fab.FadeIn();
				}
				else
				{
					_fab.Hide();
				}
			});
		}

		public void StopRefreshing()
		{
			Activity?.RunOnUiThread(() =>
			{
				_refreshLayout.Refreshing = false;
			});
		}

		public void HideLoading()
		{
			Activity?.RunOnUiThread(() =>
			{
				_progressBar.Visibility = ViewStates.Gone;
			});
		}

		public void ShowLoading(string message)
		{
			// The message argument is ignored here; only the progress bar is shown.
			Activity?.RunOnUiThread(() =>
			{
				_progressBar.Visibility = ViewStates.Visible;
			});
		}

		public override void OnError(string message)
		{
			Activity?.RunOnUiThread(() =>
			{
				Toast.MakeText(Context, message, ToastLength.Short).Show();
			});
		}

		public void OnRefresh() => _dataRefreshSub.OnNext(this);

		public void SetSearchResultsLabelText(string text, bool show)
		{
			Activity?.RunOnUiThread(() =>
			{
				_searchResultsLabel.Text = text;
				_searchResultsLabel.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
			});
		}

		#region SearchView.OnQueryTextListener

		bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
		{
			_searchTextSub.OnNext(newText);
			// Returning true marks the change as handled; filtering is left to whoever subscribes
			// to SearchTextChanged.
			return true;
		}

		/// <summary>
		/// Returning false leaves submit to the SearchView's default handling.
		/// </summary>
		bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText) => false;

		#endregion

		/// <summary>
		/// Unlike the other setters, this one does not marshal to the UI thread, so it must be
		/// called on it.
		/// </summary>
		public void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible = true)
		{
			var visibility = isEmbeddedSearchBarVisible ? ViewStates.Visible : ViewStates.Gone;
			_searchViewContainer.Visibility = visibility;
			_searchView.Visibility = visibility;
		}
	}
}
