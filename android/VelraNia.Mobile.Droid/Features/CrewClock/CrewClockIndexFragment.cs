/*
 * Hosts the crew clock list screen: a search field above a RecyclerView of section headers and
 * employee rows, plus menu actions for clocking and syncing. User input flows into the subjects
 * held in _crewClockSubjects: search text, row and header taps from the adapter, and menu taps.
 * The ICrewClockIndexView members expose those subjects as observables for whatever drives this
 * view. Data and commands come back through the interface methods, which replace the adapter's
 * rows, show dialogs and progress, or push the confirm, job and task picker screens. OnCreateView
 * must run first, since it fills the injected _viewFactory that the push methods use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.CrewClock;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using static VelraNia.Mobile.Droid.Common.Dialogs;
using static VelraNia.Mobile.Droid.Common.Extensions;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
	public class CrewClockIndexFragment : DrivenFragment, ICrewClockIndexView, SearchView.IOnQueryTextListener
	{
		/// <summary>
		/// Created in OnViewReady; SetCrewObservables later swaps its rows and refreshes it.
		/// </summary>
		private CrewClockViewAdapter _recyclerAdapter;
		[Inject]
		private IViewFactory _viewFactory { get; set; }
		private SearchView _searchView;
		/// <summary>
		/// Single source of every user event this screen emits; the adapter receives two of these
		/// subjects, so row and header taps land here too.
		/// </summary>
		private readonly CrewIndexViewSubjects _crewClockSubjects = new CrewIndexViewSubjects();

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Fills [Inject] members such as _viewFactory; the Push methods dereference it later,
			// so this must happen before any of them is called.
			ServiceInjector.InjectProperties(this);
			// Without this flag OnCreateOptionsMenu is not called, and the save and sync items
			// never appear.
			HasOptionsMenu = true;
			return inflater.Inflate(Resource.Layout.fragment_create_crewclock, container, false);
		}

		protected override void OnViewReady(View view, Bundle savedInstanceState)
		{
			_searchView = view.FindViewById<SearchView>(Resource.Id.searchView);
			_searchView.QueryHint = LocalizedStrings.SearchEmployees;
			_searchView.SetOnQueryTextListener(this);
			// Keeps the field expanded, and ClearFocus below stops it taking focus when the screen
			// opens.
			_searchView.SetIconifiedByDefault(false);
			_searchView.ClearFocus();
			_recyclerAdapter = new CrewClockViewAdapter(_crewClockSubjects.EmployeeTapSub,_crewClockSubjects.SectionTapSub);
			var crewClockRecView = view.FindViewById<AndroidX.RecyclerView.Widget.RecyclerView>(Resource.Id.crewClockRecView);
			crewClockRecView.SetLayoutManager(new AndroidX.RecyclerView.Widget.LinearLayoutManager(Context));
			crewClockRecView.AddItemDecoration(new AndroidX.RecyclerView.Widget.DividerItemDecoration(Context, AndroidX.RecyclerView.Widget.DividerItemDecoration.Vertical));
			crewClockRecView.SetAdapter(_recyclerAdapter);
			// Hides the keyboard as soon as the list is scrolled vertically.
			crewClockRecView.AddOnScrollListener(new CrewClockScrollRecyclerView(Activity,_searchView));
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			inflater.Inflate(Resource.Menu.crewassignments_index, menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Both handled items emit the fragment itself as the event value and return true to
			// consume the tap; any other item falls through to the base class.
			if(item.ItemId == Resource.Id.action_save)
			{
				_crewClockSubjects.ClockActionTappedSub.OnNext(this);
				return true;
			}
			else if (item.ItemId == Resource.Id.action_syncSelection)
            {
				_crewClockSubjects.SyncBtnTap.OnNext(this);
				return true;
            }

			return base.OnOptionsItemSelected(item);
		}

		public override void OnError(string message)
		{
			// Activity is null once the fragment is detached, and then no alert is shown.
			Activity?.RunOnUiThread(() => ErrorAlert(Context, message).Show());
		}

		public override void OnStop()
		{
			_searchView.DismissKeyboard(Activity);
			base.OnStop();
		}

		#region Implementation of ICrewClockIndexView

		/// <summary>
		/// The subjects are handed out typed as IObservable, so subscribers see them as event
		/// streams.
		/// </summary>
		IObservable<object> ICrewClockIndexView.ClockActionTapped => _crewClockSubjects.ClockActionTappedSub;
		IObservable<string> ICrewClockIndexView.EmployeeSearchText => _crewClockSubjects.EmployeeSearchTextSub;
		IObservable<int> ICrewClockIndexView.EmployeeTap => _crewClockSubjects.EmployeeTapSub;
		IObservable<int> ICrewClockIndexView.SectionTap => _crewClockSubjects.SectionTapSub;
		IObservable<object> ICrewClockIndexView.SyncActionTap => _crewClockSubjects.SyncBtnTap;


        void ICrewClockIndexView.OnActionButtonTapped(string title, SortedDictionary<CrewClockOptionType, string> actions, Action<CrewClockOptionType, Exception> callback)
		{
			try
			{
				// Builds one sheet item per entry, in the dictionary's sorted key order. For
				// entries {A: "In", B: "Out"}, the sheet shows those two texts, and tapping "Out"
				// calls callback(B, null).
				List<ActionSheetItem> actionItems = new List<ActionSheetItem>(actions.Count);
				foreach (KeyValuePair<CrewClockOptionType, string> action in actions)
				{
					ActionSheetItem sheetItem = new ActionSheetItem()
					{
						Callback = () => callback(action.Key, null),
						Text = action.Value
					};
					actionItems.Add(sheetItem);
				}
				Activity?.RunOnUiThread(() => IconActionSheet(Context, title, actionItems).Show());
			}
			catch (Exception e)
			{
				// If building or posting the sheet throws, the callback still runs once, with
				// SelectEmployees and the exception, so the caller can detect failure by the
				// non-null exception.
				callback(CrewClockOptionType.SelectEmployees, e);
			}
		}

		void ICrewClockIndexView.PushCrewClockConfirmView(CrewClockConfirmParams paramz)
		{
			// The factory builds the view from paramz, and the result is cast to the concrete
			// fragment that NavigationHelper pushes under the tag crew_clock.
			var confirmFragment = _viewFactory.GetView<ICrewClockConfirmView>(paramz) as CrewClockConfirmFragment;
			NavigationHelper.Push(confirmFragment, "crew_clock", LocalizedStrings.CrewClock);
		}

        void ICrewClockIndexView.SetCrewObservables(List<object> crewModel)
		{
			// Replaces the rows and refreshes on the UI thread; the adapter reads rows by
			// position, so the new dictionary must be keyed 0 to Count-1.
			Activity?.RunOnUiThread(() =>
			{
				_recyclerAdapter.CrewList = crewModel.IndexedByRow();
				_recyclerAdapter.NotifyDataSetChanged();
			});

		}

        void ICrewClockIndexView.ShowConfirmationAlertAsync(string body, string title, string confirmAction, string cancelAction, Action<bool, Exception> callback)
		{
			try
			{
				// Runs on the calling thread rather than through RunOnUiThread. The callback gets
				// the user's choice with a null exception, or false and the exception if the
				// dialog cannot be built.
				Confirm(Context, title, body,
					confirmAction, (t) => callback(t, null), cancelAction).Show();
			}
			catch (Exception e)
			{
				callback(false, e);
			}
		}

		/// <summary>
		/// Holds the most recent dialog from ShowLoading; each call replaces it, so HideLoading
		/// reaches only the last one shown.
		/// </summary>
		private Android.App.AlertDialog _progressDialog;
		void ICrewClockIndexView.ShowLoading(string message)
		{
			Activity?.RunOnUiThread(() =>
			{
				_progressDialog = Dialogs.IndeterminateProgress(Context, message, null);
				_progressDialog.Show();
			});
		}

		void ICrewClockIndexView.HideLoading()
		{
			Activity?.RunOnUiThread(() =>
			{
				_progressDialog?.Hide();
			});
		}
		void ICrewClockIndexView.ShowSuccess(string message)
		{
			Activity?.RunOnUiThread(() =>
			{
				SimpleAlert(Context, LocalizedStrings.Success, message, null).Show();
			});
		}
				void ICrewClockIndexView.ShowWarningAlert(string body, string title, string actionString)
		{
			Activity?.RunOnUiThread(() =>
			{
				SimpleAlert(Context, title, body, actionString).Show();
			});
		}

		void ICrewClockIndexView.ShowWarningAlertWithCallBack(string body, string title, string action, Action<bool, Exception> callback)
		{
			try
			{
				// An exception raised inside this lambda surfaces later on the UI thread, so the
				// catch below only covers failures while posting it.
				Activity?.RunOnUiThread(() =>
				{
					Confirm(Context, title, body,
				action, (t) => callback(t, null)).Show();
				});

			}
			catch (Exception e)
			{
				callback(false, e);
			}
		}
		void ICrewClockIndexView.PushTaskPickerView(TaskPickerParams paramz)
		{
			// Same pattern as the confirm push: the factory result is cast to the concrete picker
			// fragment and pushed with its own tag and title.
			var taskPicker = _viewFactory.GetPickerView<ITaskPickerView, UI.TimeTracking.Models.TaskPickerItem>(paramz) as VelraNia.Mobile.Droid.Features.TaskPicker.TaskPickerFragment;
			NavigationHelper.Push(taskPicker, "task_picker", LocalizedStrings.SelectATask);
		}
		void ICrewClockIndexView.PushJobPicker(JobPickerParams param)
		{
			var jobPicker = _viewFactory.GetPickerView<IJobPickerView, UI.TimeTracking.Models.JobPickerItem>(param) as VelraNia.Mobile.Droid.Features.JobPicker.JobPickerFragment;
			NavigationHelper.Push(jobPicker, "job_picker", LocalizedStrings.SelectAJob);
		}
		#endregion

		bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
		{
			// Every keystroke is pushed to the search stream, including clearing the field to an
			// empty string; returning true marks the change handled.
			_crewClockSubjects.EmployeeSearchTextSub.OnNext(newText);
			return true;
		}

		bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText)
		{
			// Returning false lets SearchView apply its default submit behaviour; filtering
			// already happens as the text changes.
			return false;
		}
	}

}
