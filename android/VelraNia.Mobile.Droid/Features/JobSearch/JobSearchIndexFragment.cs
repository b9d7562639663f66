using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.JobDetails;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Features.TimeTracking.JobAdd;
using VelraNia.Mobile.Droid.Features.TimeTracking.TaskAdd;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.Views;
using Google.Android.Material.FloatingActionButton;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Features.JobSearch
{
	/// <summary>
	/// Job picker screen. User actions reach the presenter through the observables below, and the
	/// display methods can be called from any thread because they post to the UI thread. When
	/// Activity is null (fragment detached), those calls do nothing.
	/// </summary>
	public class JobSearchIndexFragment : DrivenFragment, IJobSearchIndexView, IPickerViewGeneric<JobPickerItem>, IView, ICommunicationChildView, SearchView.IOnQueryTextListener, SwipeRefreshLayout.IOnRefreshListener
	{
		public string SearchText { get; set; } = string.Empty;


		private readonly Subject<string> _searchTextSub = new Subject<string>();

		private readonly Subject<object> _cancelTapSub = new Subject<object>();

		private readonly Subject<JobPickerItem> _jobSelectedSub = new Subject<JobPickerItem>();

		private readonly Subject<object> _jobsRefreshedSub = new Subject<object>();

		private ProgressBar _progressBar;

		private JobSearchRecyclerAdapter _recyclerAdapter;

		private SwipeRefreshLayout _refreshLayout;

		private LinearLayout _embeddedSearchViewContainer;

		private SearchView _embeddedSearchView;

		private TextView _searchResultsLabel;

		private SearchView _searchView;

		private RecyclerView _recyclerView;

		private RecyclerView _recyclerViewWithoutRefreshControl;

		public IObservable<string> SearchTextChanged => _searchTextSub;

		public IObservable<object> CancelTapped => _cancelTapSub;

		public IObservable<JobPickerItem> ItemSelected => _jobSelectedSub;

		public IObservable<object> DataRefreshed => _jobsRefreshedSub;

		[Inject]
		private IReportingService _reportingService { get; set; }

		[Inject]
		private IViewFactory _viewFactory { get; set; }

		[Inject]
		private INetworkStatus _networkStatus { get; set; }

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Injection has to happen here because OnViewReady reads _reportingService and
			// _networkStatus when it builds the adapter.
			ServiceInjector.InjectProperties(this);
			return inflater.Inflate(Resource.Layout.job_picker_fragment, container, attachToRoot: false);
		}

		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			_embeddedSearchView = view.FindViewById<global::AndroidX.AppCompat.Widget.SearchView>(Resource.Id.embedded_search_view);
			_embeddedSearchViewContainer = view.FindViewById<LinearLayout>(Resource.Id.embedded_search_view_container);
			_searchResultsLabel = view.FindViewById<TextView>(Resource.Id.search_results_message_txt);
			_recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view_with_refresh_control);
			_recyclerViewWithoutRefreshControl = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
			// Both recycler views share this one adapter, so whichever list IsSwipeRefreshLayout
			// shows has the same items. Tapping a row pushes straight into _jobSelectedSub.
			_recyclerAdapter = new JobSearchRecyclerAdapter(_jobSelectedSub, _reportingService)
			{
				AddJobTapped = delegate
				{
					// Adding a job needs connectivity. When offline, the tap only shows a toast.
					if (!_networkStatus.GetInternetReachability())
					{
						OnError(LocalizedStrings.CannotAddJobWhileOffline);
					}
					else
					{
						PushAddJobView();
					}
				}
			};
			_recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
			_recyclerView.SetAdapter(_recyclerAdapter);
			_recyclerViewWithoutRefreshControl.SetLayoutManager(new LinearLayoutManager(Context));
			_recyclerViewWithoutRefreshControl.SetAdapter(_recyclerAdapter);
			_refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_layout);
			_refreshLayout.SetOnRefreshListener(this);
			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
			// Only the default text is set here. Visibility is decided by SetData and
			// SetSearchResultsLabelText.
			_searchResultsLabel.Text = LocalizedStrings.NoJobs;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// This menu exists only while HasOptionsMenu is true, which means the embedded bar is
			// hidden. Otherwise _searchView stays null, and ToggleSearchViewCloseButton and
			// DismissKeyboard do nothing.
			if (menu.FindItem(Resource.Id.action_search)?.ActionView is global::AndroidX.AppCompat.Widget.SearchView searchView)
			{
				_searchView = searchView;
				EditText searchEditText = searchView.FindViewById<EditText>(Resource.Id.search_src_text);
				searchEditText.Text = SearchText;
				// When restored text is present, focus is cleared so the keyboard does not open
				// over the results.
				if (!string.IsNullOrWhiteSpace(SearchText))
				{
					searchView.ClearFocus();
				}
				searchView.SetOnQueryTextListener(this);
				// The scroll listener is attached only to the list with the refresh control.
				_recyclerView.AddOnScrollListener(new SearchViewScrollListener(base.Activity, searchView));
			}
		}

		public override void OnStop()
		{
			DismissKeyboard();
			base.OnStop();
		}

		public override void OnError(string message)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				Toast.MakeText(Context, message, ToastLength.Short).Show();
			});
		}

		private void ToggleSearchViewCloseButton(ViewStates viewStates)
		{
			if (_searchView != null)
			{
				ImageView imageView = _searchView.FindViewById<ImageView>(Resource.Id.search_close_btn);
				imageView.Visibility = viewStates;
			}
		}

		bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
		{
			// Every change, including clearing to empty, goes to the presenter first. This handler
			// only resets SearchText and never copies typed text into it.
			_searchTextSub.OnNext(newText);
			if (string.IsNullOrWhiteSpace(newText))
			{
				SearchText = string.Empty;
			}
			// This checks IsNullOrEmpty, so whitespace-only text still shows the close button,
			// while the check above already treated it as empty.
			ToggleSearchViewCloseButton(string.IsNullOrEmpty(newText) ? ViewStates.Gone : ViewStates.Visible);
			return true;
		}

		bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText)
		{
			// Returning false leaves submit to the SearchView's default handling. Results are
			// driven by text changes only.
			return false;
		}

		public void SetupSearchText(string text)
		{
		}

		public void SetData(IEnumerable<JobPickerItem> data, PickerType pickerType)
		{
			base.Activity?.RunOnUiThread(async delegate
			{
				// This only reveals the label. Hiding it again is left to
				// SetSearchResultsLabelText.
				if (data.IsNullOrEmpty())
				{
					_searchResultsLabel.Visibility = ViewStates.Visible;
					_searchResultsLabel.Text = LocalizedStrings.NoJobs;
				}
				// The adapter is awaited before notifying, so the redraw sees the new items.
				await _recyclerAdapter.SetData(data);
				_recyclerAdapter.NotifyDataSetChanged();
			});
		}

		public void PushJobDetailsView(JobDetailsViewParams paramz)
		{
			JobDetailsIndexFragment page = _viewFactory.GetView<IJobDetailsIndexView>(paramz) as JobDetailsIndexFragment;
			NavigationHelper.Push(page, "job_details", string.Empty);
		}

		public void ShowLoading(string message)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				_progressBar.Visibility = ViewStates.Visible;
			});
		}

		public void HideLoading()
		{
			base.Activity?.RunOnUiThread(delegate
			{
				_progressBar.Visibility = ViewStates.Gone;
			});
		}

		public void StopRefreshing()
		{
			base.Activity?.RunOnUiThread(delegate
			{
				_refreshLayout.Refreshing = false;
			});
		}

		public void ShowWarning(string body, string title, string actionString)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				Dialogs.SimpleAlert(Context, title, body, actionString).Show();
			});
		}

		public void PopView()
		{
			NavigationHelper.PopToRoot(false);
		}

		public void SetSearchResultsLabelText(string text, bool show)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				_searchResultsLabel.Text = text;
				_searchResultsLabel.Visibility = (show ? ViewStates.Visible : ViewStates.Gone);
			});
		}

		public bool SelectElement(object record)
		{
			return true;
		}

		public bool RefreshData()
		{
			return true;
		}

		public void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible = false)
		{
			// The embedded bar and the toolbar search are mutually exclusive. Toggling
			// HasOptionsMenu decides whether OnCreateOptionsMenu adds the toolbar one. Both use
			// this fragment as the query listener.
			if (isEmbeddedSearchBarVisible)
			{
				_embeddedSearchViewContainer.Visibility = ViewStates.Visible;
				_embeddedSearchView.Visibility = ViewStates.Visible;
				_embeddedSearchView.QueryHint = LocalizedStrings.SearchJobsDotDotDot;
				_embeddedSearchView.SetIconifiedByDefault(iconified: false);
				_embeddedSearchView.SetOnQueryTextListener(this);
				base.HasOptionsMenu = false;
			}
			else
			{
				_embeddedSearchViewContainer.Visibility = ViewStates.Gone;
				_embeddedSearchView.Visibility = ViewStates.Gone;
				base.HasOptionsMenu = true;
			}
		}

		public void IsSwipeRefreshLayout(bool isSwipeRefreshLayout = true)
		{
			// The refresh layout is shown or hidden together with its list, so a pull-to-refresh
			// cannot start on the plain list.
			if (isSwipeRefreshLayout)
			{
				_recyclerViewWithoutRefreshControl.Visibility = ViewStates.Gone;
				_refreshLayout.Visibility = ViewStates.Visible;
				_recyclerView.Visibility = ViewStates.Visible;
			}
			else
			{
				_recyclerViewWithoutRefreshControl.Visibility = ViewStates.Visible;
				_refreshLayout.Visibility = ViewStates.Gone;
				_recyclerView.Visibility = ViewStates.Gone;
			}
		}

		public void PushAddJobView()
		{
			JobAddFragment page = _viewFactory.GetView<IJobAddView>(new JobTaskAddViewParam()) as JobAddFragment;
			NavigationHelper.Push(page, "add_job", LocalizedStrings.NewJob);
		}

		public void DismissKeyboard()
		{
			SearchView searchView = _searchView;
			if (searchView != null)
			{
				Common.Extensions.DismissKeyboard(searchView, base.Activity);
			}
		}

		void SwipeRefreshLayout.IOnRefreshListener.OnRefresh()
		{
			// The fragment itself is sent only as a signal. The spinner keeps running until the
			// presenter calls StopRefreshing.
			_jobsRefreshedSub.OnNext(this);
		}
	}

	internal class JobSearchRecyclerAdapter : PickerAdapterBase<JobPickerItem>
	{
		public JobSearchRecyclerAdapter(Subject<JobPickerItem> jobTappedSub, IReportingService reporting)
			: base(jobTappedSub, reporting, PickerType.Job)
		{
		}
	}
}
