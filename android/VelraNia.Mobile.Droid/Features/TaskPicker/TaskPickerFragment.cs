/*
 * Shows a searchable, pull-to-refresh list of tasks to pick from, with a floating add button. Each
 * user action (row tap, add tap, search keystroke, pull to refresh) is pushed onto a subject and
 * exposed as an observable for whatever drives this view. Calls coming back from that driver, such
 * as SetData, ShowLoading or StopRefreshing, are run on the UI thread through the hosting activity
 * and do nothing when no activity is attached. The injected services must be set in OnCreateView
 * before OnViewReady hands _reportingService to the list adapter.
 */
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

namespace VelraNia.Mobile.Droid.Features.TaskPicker
{
	public class TaskPickerFragment : DrivenFragment, ITaskPickerView, IPickerViewGeneric<TaskPickerItem>, IView, SwipeRefreshLayout.IOnRefreshListener, SearchView.IOnQueryTextListener
	{
		/// <summary>
		/// This class never pushes to it; the adapter receives it and publishes row taps, which
		/// come out as ItemSelected.
		/// </summary>
		private readonly Subject<TaskPickerItem> _taskSelectedSub = new Subject<TaskPickerItem>();

		private readonly Subject<object> _addButtonTapSub = new Subject<object>();

		private readonly Subject<string> _searchTextSub = new Subject<string>();

		private readonly Subject<object> _dataRefreshSub = new Subject<object>();

		[Inject]
		private IReportingService _reportingService { get; set; }

		[Inject]
		private IViewFactory _viewFactory { get; set; }

		private TaskPickerRecyclerAdapter _adapter;

		private SwipeRefreshLayout _refreshLayout;

		private ProgressBar _progressBar;

		private FloatingActionButton _addBtnFab;

		private SearchView _searchView;

		public IObservable<object> AddButtonTapped => _addButtonTapSub;

		public IObservable<string> SearchTextChanged => _searchTextSub;

		public IObservable<object> DataRefreshed => _dataRefreshSub;

		public IObservable<TaskPickerItem> ItemSelected => _taskSelectedSub;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Fills the [Inject] properties; without this, OnViewReady would pass a null reporting
			// service and GetView in PushAddTaskView would fail.
			ServiceInjector.InjectProperties(this);
			return inflater.Inflate(Resource.Layout.task_picker_fragment, container, attachToRoot: false);
		}

		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			RecyclerView recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
			recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
			recyclerView.AddItemDecoration(new global::AndroidX.RecyclerView.Widget.DividerItemDecoration(Context, DividerItemDecoration.Vertical));
			_searchView = view.FindViewById<global::AndroidX.AppCompat.Widget.SearchView>(Resource.Id.search_view);
			_searchView.QueryHint = LocalizedStrings.SearchTasksDotDotDot;
			_searchView.SetOnQueryTextListener(this);
			// The field stays expanded as a search box, and clearing focus afterwards means it
			// starts without focus.
			_searchView.SetIconifiedByDefault(iconified: false);
			_searchView.ClearFocus();
			_adapter = new TaskPickerRecyclerAdapter(_taskSelectedSub, _reportingService);
			recyclerView.SetAdapter(_adapter);
			_refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_layout);
			_refreshLayout.SetOnRefreshListener(this);
			_progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
			_addBtnFab = view.FindViewById<FloatingActionButton>(Resource.Id.add_btn);
			_addBtnFab.SetOnClickListener(new OnClickListener(delegate
			{
				// The fragment itself is the payload; subscribers only react to the event.
				_addButtonTapSub.OnNext(this);
			}));
		}

		public override void OnResume()
		{
			base.OnResume();
		}

		public override void OnPause()
		{
			// Hides the soft keyboard tied to the search field before the fragment leaves the
			// foreground.
			Common.Extensions.DismissKeyboard(_searchView, base.Activity);
			base.OnPause();
		}

		public override void OnError(string message)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				Toast.MakeText(Context, message, ToastLength.Short).Show();
			});
		}

		public void PopView()
		{
			NavigationHelper.Pop(1);
		}

		public void SetData(IEnumerable<TaskPickerItem> tasks, PickerType pickerType)
		{
			// The delegate awaits the adapter's SetData before notifying, so the redraw sees the
			// new items; pickerType is ignored because the adapter is fixed to PickerType.Task.
			base.Activity?.RunOnUiThread(async delegate
			{
				await _adapter.SetData(tasks);
				_adapter.NotifyDataSetChanged();
			});
		}

		public void ShowAddButton(bool show)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				if (show)
				{
					Common.Extensions.FadeIn(_addBtnFab, 1000, 100);
				}
				else
				{
					_addBtnFab.Hide();
				}
			});
		}

		public void ShowLoading(string message)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				// The message argument is not displayed; only the progress bar's visibility
				// changes.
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

		public void ShowWarning(string body, string title, string actionString)
		{
			base.Activity?.RunOnUiThread(delegate
			{
				Dialogs.SimpleAlert(Context, title, body, actionString).Show();
			});
		}

		public void StopRefreshing()
		{
			base.Activity?.RunOnUiThread(delegate
			{
				// Ends the spinner that a user's pull started; the driver is expected to call this
				// after handling DataRefreshed.
				_refreshLayout.Refreshing = false;
			});
		}

		public void OnRefresh()
		{
			_dataRefreshSub.OnNext(this);
		}

		public bool OnQueryTextChange(string newText)
		{
			_searchTextSub.OnNext(newText);
			// Returning true marks the change as handled; every change is forwarded, including
			// empty text when the field is cleared.
			return true;
		}

		public bool OnQueryTextSubmit(string newText)
		{
			// Returning false leaves submission to SearchView's default handling, since filtering
			// already follows each text change.
			return false;
		}

		public void PushAddTaskView()
		{
			// The as-cast yields null if the factory returns some other view type, and that null
			// is then pushed.
			TaskAddFragment page = _viewFactory.GetView<IJobTaskAddView<TaskModel>>() as TaskAddFragment;
			NavigationHelper.Push(page, "add_task", LocalizedStrings.NewTask);
		}

		public void SetSearchResultsLabelText(string text, bool show)
		{
		}
	}

	internal class TaskPickerRecyclerAdapter : PickerAdapterBase<TaskPickerItem>
	{
		/// <summary>
		/// Takes the fragment's own subject so taps in the shared base adapter reach ItemSelected,
		/// and fixes the picker type to Task.
		/// </summary>
		public TaskPickerRecyclerAdapter(Subject<TaskPickerItem> taskTappedSub, IReportingService reporting)
			: base(taskTappedSub, reporting, PickerType.Task)
		{
		}
	}
}
