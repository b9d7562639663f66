/*
 * Builds the rows of a RecyclerView that lists jobs or task codes, either as one flat list or
 * split into sections with headers. SetData flattens the input on a thread-pool thread into a
 * dictionary of header and item cells keyed by position, and it does not itself raise any change
 * notification. GetItemViewType maps each cell to one of three view types. OnCreateViewHolder
 * inflates the matching layout, and for jobs the picker type chooses which layout.
 * OnBindViewHolder fills the views through RunInUI and wires each row tap to the shared subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Support.Droid.Features.TimeTracking
{
	/// <summary>
	/// T is both the item type inside grouped input and the element type of the tap subject, so in
	/// practice it is Job or TaskCode.
	/// </summary>
	internal class JobTaskAdapterBase<T> : RecyclerView.Adapter 
        where T : class
    {
        /// <summary>
        /// GetItemViewType returns -1 when no constant fits, and OnCreateViewHolder rejects that
        /// value.
        /// </summary>
        protected const int JobHeaderViewType = 0;
		protected const int JobCellViewType = 1;
		protected const int TaskCellViewType = 2;

        /// <summary>
        /// OnBindViewHolder recasts this with as to Subject&lt;Job&gt; or Subject&lt;TaskCode&gt;,
        /// so the subject must have been created with that T for taps to reach it.
        /// </summary>
        private readonly Subject<T> _itemTappedSub;
        private readonly Handler _mainUiHandler;
        private readonly ReportingService _reporting;

		private readonly PickerAdapterType _adapterType;

        /// <summary>
        /// Keys run from 0 to Count-1 in list order, so lookups by adapter position act like list
        /// indexing.
        /// </summary>
        protected Dictionary<int, CellBase> CellItems { get; set; } = new Dictionary<int, CellBase>();

        public JobTaskAdapterBase(Subject<T> itemTappedSub, ReportingService reporting, PickerAdapterType adapterType)
        {
            _itemTappedSub = itemTappedSub;
            _reporting = reporting;
			_adapterType = adapterType;
            _mainUiHandler = new Handler(Looper.MainLooper);
        }

        /// <summary>
        /// The whole cell map is replaced once the background build finishes. An input that
        /// IsNullOrEmpty yields an empty map instead.
        /// </summary>
        public async Task SetData<TModel>(IEnumerable<TModel> data)
			where TModel: class
        {
            if (!data.IsNullOrEmpty())
            {
				CellItems = await Task.Run(() =>
				{
					var index = 0;
					var list = new List<CellBase>();

					// Grouped input gets one header per non-empty group, sorted by the enum value
					// of its group type. Each group's items are then inserted directly after its
					// header.
					if (data is IEnumerable<JobTaskGroup<T>> groups)
					{
						var orderedGroups = groups.Where(jg => !jg.IsNullOrEmpty())
							.Select(x => new HeaderItem(x.GroupTitle, x.GroupType))
							.OrderBy(g => g.Type);

						list.AddRange(orderedGroups);

						// The items of every group are gathered by group type and wrapped as
						// CellItem<T>. They get a view type only when T is Job or TaskCode.
						var allOfType0 = groups.SelectMany(g => g.Select(i => new { type = g.GroupType, item = i })).EmptyIfNull().Where(x => x.type == JobTaskGroupType.RecentlyUsed).Select(a => new CellItem<T>(a.item));
						var allOfType1 = groups.SelectMany(g => g.Select(i => new { type = g.GroupType, item = i })).EmptyIfNull().Where(x => x.type == JobTaskGroupType.AssignedToMe).Select(a => new CellItem<T>(a.item));
						var allOfType2 = groups.SelectMany(g => g.Select(i => new { type = g.GroupType, item = i })).EmptyIfNull().Where(x => x.type == JobTaskGroupType.NotAssignedToMe).Select(a => new CellItem<T>(a.item));

						// FindIndex runs again after each insertion, so later headers are found at
						// their shifted positions. For example, headers [Recent, NotAssigned]
						// become [Recent, r1, NotAssigned] and then [Recent, r1, NotAssigned, n1,
						// n2]. Items whose type has no header are dropped. If two groups share a
						// type, all their items follow the first matching header.
						var insertIndex0 = list.FindIndex(x => x is HeaderItem h && h.Type == JobTaskGroupType.RecentlyUsed);
						if (insertIndex0 >= 0) list.InsertRange(insertIndex0 + 1, allOfType0);

						var insertIndex1 = list.FindIndex(x => x is HeaderItem h && h.Type == JobTaskGroupType.AssignedToMe);
						if (insertIndex1 >= 0) list.InsertRange(insertIndex1 + 1, allOfType1);

						var insertIndex2 = list.FindIndex(x => x is HeaderItem h && h.Type == JobTaskGroupType.NotAssignedToMe);
						if (insertIndex2 >= 0) list.InsertRange(insertIndex2 + 1, allOfType2);
					}
					else if (data is IEnumerable<Job> jobs)
					{
						// Flat job or task lists are wrapped one cell per element, with no
						// headers.
						list.AddRange(jobs.Select(j => new CellItem<Job>(j)));
					}
					else if (data is IEnumerable<TaskCode> tasks)
					{
						list.AddRange(tasks.Select(t => new CellItem<TaskCode>(t)));
					}

					// The post-increment gives each cell its list position as its key.
					return list.ToDictionary(a => index++);
				});
            }
            else
            {
                CellItems = new Dictionary<int, CellBase>();
            }
        }

		public override int GetItemViewType(int position)
		{
			// -1 here reaches the default branch of OnCreateViewHolder, which reports and throws.
			if (CellItems.IsNullOrEmpty()) return -1;

			return CellItems[position] switch
			{
				HeaderItem _ => JobHeaderViewType,
				CellItem<Job> _ => JobCellViewType,
				CellItem<TaskCode> _ => TaskCellViewType,
				_ => -1
			};
		}

        /// <summary>
        /// The count always equals the number of dictionary keys, which matches the valid
        /// positions.
        /// </summary>
        public override int ItemCount => (CellItems == null) ? 0 : CellItems.Count;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var inflater = LayoutInflater.From(parent.Context);

			switch (viewType)
			{
				case JobHeaderViewType:
                    return new HeaderViewHolder(inflater.Inflate(Resource.Layout.item_jobtask_groupcell, parent, false));

				case JobCellViewType:
					// Both job holders derive from JobCellViewHolder, so binding is the same
					// whatever layout the picker type selects.
					if (_adapterType == PickerAdapterType.JobPicker)
					{
						return new JobPickerViewHolder(inflater.Inflate(Resource.Layout.item_job_picker_cell, parent, false));
					}
                    return new JobSearchViewHolder(inflater.Inflate(Resource.Layout.item_jobcard_cell, parent, false));

				case TaskCellViewType:
                    return new TaskCellViewHolder(inflater.Inflate(Resource.Layout.item_task_picker_cell, parent, false));

				default:
					// The exception is sent to the reporting service before it is thrown, so the
					// failure is recorded even if a caller handles it.
					var ex = new ArgumentException("Error in OnCreateViewHolder - could not resolve viewType.", nameof(viewType));
					_reporting.HandledException(ex);
					throw ex;
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
        {
            var item = CellItems[position] as CellBase;

			if (item is HeaderItem headerItem)
			{
				var headerCell = viewHolder as HeaderViewHolder;
				RunInUI(() =>
				{
					headerCell.TitleTextView.Text = headerItem.Title;
				}, _mainUiHandler);
			}
			else if (item is CellItem<Job> jobCellItem)
			{
				var jobCell = viewHolder as JobCellViewHolder;
				var jobSub = _itemTappedSub as Subject<Job>;
				// A new listener is set on every bind, which replaces the old one on a recycled
				// view, so a tap always reports the row's current item.
				jobCell.ItemView.SetOnClickListener(new OnClickListener((v) =>
				{
					jobSub.OnNext(jobCellItem.Item);
				}));

				RunInUI(() =>
				{
					// The default color comes from a color resource. A non-empty Color string
					// replaces it through ParseColor, which throws on text it cannot parse.
					var jobColor = new Android.Graphics.Color(ContextCompat.GetColor(jobCell.ItemView.Context, Resource.Color.jobsearch_cell_default_job));
					if (!string.IsNullOrEmpty(jobCellItem.Item.Color))
					{
						jobColor = Android.Graphics.Color.ParseColor(jobCellItem.Item.Color);
					}
					jobCell.JobColorLayout.SetBackgroundColor(jobColor);
					jobCell.JobNameTextView.Text = jobCellItem.Item.Name.Trim();

					// An empty job number hides the view with Gone, so it takes no space.
					// Visibility is set again in both branches because recycled views keep the
					// state from their last bind.
					if (string.IsNullOrEmpty(jobCellItem.Item.JobNumber))
					{
						jobCell.JobNumberTextView.Visibility = ViewStates.Gone;
					}
					else
					{
						jobCell.JobNumberTextView.Visibility = ViewStates.Visible;
						jobCell.JobNumberTextView.Text = string.IsNullOrEmpty(jobCellItem.Item?.JobNumber) ? string.Empty : jobCellItem.Item.JobNumber.Trim();
					}
				}, _mainUiHandler);
			}
			else if (item is CellItem<TaskCode> taskCellItem)
			{
				var taskCell = viewHolder as TaskCellViewHolder;
				var taskSub = _itemTappedSub as Subject<TaskCode>;
				taskCell.ItemView.SetOnClickListener(new OnClickListener((v) =>
				{
					taskSub.OnNext(taskCellItem.Item);
				}));

				RunInUI(() =>
				{
					taskCell.TaskNameTextView.Text = taskCellItem.Item.Name.Trim();
					// The task code follows the same pattern: Gone when empty, otherwise made
					// visible again and trimmed.
					if (string.IsNullOrEmpty(taskCellItem.Item.Code))
					{
						taskCell.TaskCodeTextView.Visibility = ViewStates.Gone;
					}
					else
					{
						taskCell.TaskCodeTextView.Visibility = ViewStates.Visible;
						taskCell.TaskCodeTextView.Text = taskCellItem.Item.Code.Trim();
					}
				}, _mainUiHandler);
			}
		}

        /// <summary>
        /// The action runs at once when the caller is on the main looper. Otherwise it is posted to
        /// the main-thread handler and runs later.
        /// </summary>
        private void RunInUI(Action action, Handler handler)
        {
            if (Looper.MainLooper.Equals(Looper.MyLooper()))
            {
                action();
            }
            else
            {
                handler.Post(() =>
                {
                    action();
                });
            }
        }
	}



	/// <summary>
	/// This holder binds the job picker layout, whose view IDs differ from those of the search
	/// card.
	/// </summary>
	internal class JobPickerViewHolder : JobCellViewHolder
	{
		public JobPickerViewHolder(View view) : base(view)
		{
			JobNumberTextView = view.FindViewById<TextView>(Resource.Id.jobpicker_job_number);
			JobNameTextView = view.FindViewById<TextView>(Resource.Id.jobpicker_job_name);
			JobColorLayout = view.FindViewById<RelativeLayout>(Resource.Id.jobpicker_job_color_view);
		}
	}

	/// <summary>
	/// This holder binds the job card layout used when the adapter is not a job picker.
	/// </summary>
	internal class JobSearchViewHolder : JobCellViewHolder
	{
		public JobSearchViewHolder(View view) : base(view)
		{
			JobNumberTextView = view.FindViewById<TextView>(Resource.Id.jobcell_job_number);
			JobNameTextView = view.FindViewById<TextView>(Resource.Id.jobcell_job_name);
			JobColorLayout = view.FindViewById<RelativeLayout>(Resource.Id.jobcell_job_color_view);
		}
	}

    /// <summary>
    /// The properties are settable so each subclass can fill them from its own layout.
    /// </summary>
    internal class JobCellViewHolder : RecyclerView.ViewHolder
    {
        public TextView JobNumberTextView { get; set; }
        public TextView JobNameTextView { get; set; }
		public RelativeLayout JobColorLayout { get; set; }

		public JobCellViewHolder(View view) : base(view)
        {
		}
    }

	/// <summary>
	/// The task row shows a name and a code that can be hidden.
	/// </summary>
	internal class TaskCellViewHolder : RecyclerView.ViewHolder
	{
		public TextView TaskNameTextView { get; }
		public TextView TaskCodeTextView { get; }

		public TaskCellViewHolder(View view) : base(view)
        {
			TaskNameTextView = view.FindViewById<TextView>(Resource.Id.task_picker_task_name);
			TaskCodeTextView = view.FindViewById<TextView>(Resource.Id.task_picker_task_code);
        }
    }

    internal class HeaderViewHolder : RecyclerView.ViewHolder 
    {
        public TextView TitleTextView { get; }

        public HeaderViewHolder(View view) : base(view)
        {
            TitleTextView = view.FindViewById<TextView>(Resource.Id.jobtask_group_label);
		}
    }

    /// <summary>
    /// This empty base lets headers and items share one dictionary and be told apart by pattern
    /// matching.
    /// </summary>
    internal class CellBase { }

	internal class HeaderItem : CellBase
	{
		public string Title { get; }

		/// <summary>
		/// The type decides the order of the headers and where each group's items are inserted.
		/// </summary>
		public JobTaskGroupType Type { get; }

		public HeaderItem(string title, JobTaskGroupType type)
		{
			Title = title;
			Type = type;
		}
	}

	/// <summary>
	/// This wraps one row's model. Its closed type (CellItem&lt;Job&gt; or
	/// CellItem&lt;TaskCode&gt;) is what selects the view type.
	/// </summary>
	internal class CellItem<T> : CellBase
	{
		public T Item { get; }

		public CellItem(T item)
		{
			Item = item;
		}
	}
}
