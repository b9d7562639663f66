/*
 * Backs a RecyclerView of tasks with a full list and a filtered view of it. Search text is
 * lowercased and trimmed, then matched against each task's name and code joined by a space. The
 * matches are rebuilt into a position-keyed dictionary off the UI thread before the view is told
 * to refresh. Binding bolds the first match in the name and in the code separately, and a tap
 * raises TaskPicked with the bound task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Common;

namespace VelraNia.Mobile.Droid.Common
{
    public class TaskPickerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The unfiltered source; a null input list becomes an empty list.
        /// </summary>
        private List<TaskCode> _baseTasks;
        /// <summary>
        /// Current rows keyed by display position 0 to n-1, so the position passed to binding is
        /// the lookup key.
        /// </summary>
        private Dictionary<int, TaskCode> _tasks;

        public override int ItemCount
        {
            get { return _tasks?.Count ?? 0; }
        }

        public event EventHandler<TaskPickedEventArgs> TaskPicked;

        public TaskPickerAdapter(IEnumerable<TaskCode> tasks)
        {
            _baseTasks = tasks?.ToList() ?? new List<TaskCode>();
            _tasks = new Dictionary<int, TaskCode>();

            // Field initialisers run before this body, so the search is still empty here and every
            // task is assembled. The call is not awaited, so ItemCount is zero until it finishes.
            SetFilterFromSearchText(_currentSearch);
        }

        private string _currentSearch = string.Empty;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (ViewHolder)holder;
            var task = _tasks[position];

            // A null name or code is shown as empty text.
            var taskName = task?.Name == null ? string.Empty : task.Name.Trim();
            var taskNumber = task?.Code == null ? string.Empty : task.Code.Trim();

            if (string.IsNullOrWhiteSpace(_currentSearch))
            {
                viewHolder.TaskName.Text = taskName;
                viewHolder.TaskNumber.Text = taskNumber;
            }
            else
            {
                // For example, the name "Roof Repair" with the search "rep" gives index 5, so
                // characters 5 to 8 are bolded. A search like "air 12" can pass the filter across
                // the joining space yet bold neither field.
                var taskNameMatchIndex = taskName.ToLower().IndexOf(_currentSearch);
                var taskNumberMatchIndex = taskNumber.ToLower().IndexOf(_currentSearch);

                if (taskNameMatchIndex >= 0)
                {
                    var spannableString = new SpannableString(taskName);
                    spannableString.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), taskNameMatchIndex, taskNameMatchIndex + _currentSearch.Length, SpanTypes.InclusiveInclusive);
                    viewHolder.TaskName.SetText(spannableString, TextView.BufferType.Spannable);
                }
                else
                {
                    viewHolder.TaskName.Text = taskName;
                }

                if (taskNumberMatchIndex >= 0)
                {
                    var spannableString = new SpannableString(taskNumber);
                    spannableString.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Bold), taskNumberMatchIndex, taskNumberMatchIndex + _currentSearch.Length, SpanTypes.InclusiveInclusive);
                    viewHolder.TaskNumber.SetText(spannableString, TextView.BufferType.Spannable);
                }
                else
                {
                    viewHolder.TaskNumber.Text = taskNumber;
                }
            }

            // A new listener is set on each bind so a recycled row always reports the task
            // currently bound to it.
            viewHolder.ItemView.Clickable = true;
            viewHolder.ItemView.SetOnClickListener(
                new OnClickListener(v =>
                {
                    TaskPicked?.Invoke(this, new TaskPickedEventArgs(task));
                })
            );
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.TaskPickerItem, parent, false);
            return new ViewHolder(view);
        }

        public async Task SetFilterFromSearchText(string search)
        {
            // Null becomes empty, and an empty or whitespace search restores the full list.
            _currentSearch = search?.ToLower()?.Trim() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(_currentSearch))
            {
                await AssembleItems(_baseTasks);
                return;
            }
            // Where is lazy, so the matching actually runs when AssembleItems enumerates it on a
            // worker thread, reading _currentSearch at that moment.
            var filteredTasks = await Task.Run(() =>
                _baseTasks.Where(x => 
                    (x.Name + " " + x.Code).ToLower().Contains(_currentSearch)
                )
            );
            await AssembleItems(filteredTasks);
        }

        private async Task AssembleItems(IEnumerable<TaskCode> tasks)
        {
            _tasks = await Task.Run(() =>
            {
                if (!tasks.IsNullOrEmpty())
                {
                    int id = 0;
                    // Keys come from a counter incremented per element, so three matches get keys
                    // 0, 1 and 2.
                    return tasks.ToDictionary(_ => id++);
                }

                return new Dictionary<int, TaskCode>();
            });

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Caches a row's two text views so binding avoids repeated lookups.
        /// </summary>
        class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView TaskName { get; }
            public TextView TaskNumber { get; }

            public ViewHolder(View view) : base(view)
            {
                TaskName = view.FindViewById<TextView>(Resource.Id.taskName);
                TaskNumber = view.FindViewById<TextView>(Resource.Id.taskNumber);
            }
        }
    }
}
