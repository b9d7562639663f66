/*
 * Turns job or task records into a sectioned list for a RecyclerView picker, with a header above
 * the recently used rows and a header above the full list. Each constructor, update or add call
 * projects records into Item rows held in two base lists, then AssembleItems rebuilds the
 * position-keyed dictionary the adapter reads and calls NotifyDataSetChanged.
 * SetFilterFromSearchText assembles filtered copies of the base lists and stores the lowered
 * search text, which OnBindViewHolder uses to bold the first match in each row. Tapping a row
 * hands its Item to the job or task listener according to its ItemType.
 */
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Droid.Features.JobPicker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Droid.Common
{
    public class JobTaskPickerAdapter : RecyclerView.Adapter
    {
        #region Private Constants

        /// <summary>
        /// View type codes returned by GetItemViewType and matched in OnCreateViewHolder: header
        /// rows use 100 and selectable rows use 101.
        /// </summary>
        private const int HeaderItem = 100;
        private const int ListItem = 101;

        #endregion


        #region Private Variables

        /// <summary>
        /// Unfiltered rows from the last full list and recent list supplied; filtering reads these
        /// but never replaces them, so clearing the search brings every row back.
        /// </summary>
        private List<Item> _baseItems;
        private List<Item> _baseRecentItems;
        /// <summary>
        /// Rows as displayed, keyed by position from 0 with no gaps, so a key equals the
        /// RecyclerView adapter position. It stays null until the first assembly finishes, and
        /// ItemCount treats null as zero rows.
        /// </summary>
        private Dictionary<int, Item> _items;
        /// <summary>
        /// Lowercased, trimmed search text; null or empty means rows are shown without bold
        /// highlighting.
        /// </summary>
        private string _currentSearch;

        /// <summary>
        /// Only the listener passed to the constructor that ran is set; the other one stays null.
        /// </summary>
        private readonly IOnJobSelectedListener _jobPickerListener;
        private readonly IOnTaskSelectedListener _taskPickerListener;
        /// <summary>
        /// Chooses the colour set used for rows and headers, and whether header text is bold.
        /// </summary>
        private readonly bool _isFragment;

        #endregion


        #region Public Properties

        public override int ItemCount => _items?.Count ?? 0;

        #endregion


        #region Constructor

        /// <summary>
        /// Builds a task picker. AssembleItems is started without being awaited, so the constructor
        /// may return before _items is filled; once the background build finishes, _items is
        /// assigned and NotifyDataSetChanged refreshes the list. A null argument leaves the
        /// matching base list null.
        /// </summary>
        public JobTaskPickerAdapter(IEnumerable<TaskCode> tasks, IEnumerable<TaskCode> recentlyUsedTasks, IOnTaskSelectedListener taskPickerListener, bool isFragment = false)
        {
            _taskPickerListener = taskPickerListener;
            _isFragment = isFragment;
            if (tasks != null)
            {
                _baseItems = tasks
                  .Select(x => new Item
                  {
                      Id = x.TaskId,
                      SubTitle = x.CodeTrim,
                      Title = x.NameTrim,
                      Data = x,
                      ItemType = Item.JobTaskPickerItemType.Task,
                      IsHeader = false,
                      LastUsed = x.LastUsed
                  })
                  .ToList();
            }

            if (recentlyUsedTasks != null)
            {
                _baseRecentItems = recentlyUsedTasks
                  .Select(x => new Item
                  {
                      Id = x.TaskId,
                      SubTitle = x.CodeTrim,
                      Title = x.NameTrim,
                      Data = x,
                      ItemType = Item.JobTaskPickerItemType.Task,
                      IsHeader = false,
                      LastUsed = x.LastUsed
                  })
                  .ToList();
            }

            AssembleItems(_baseItems, _baseRecentItems);
        }


        /// <summary>
        /// Builds a job picker in the same way, with taps on rows going to the job listener.
        /// </summary>
        public JobTaskPickerAdapter(IEnumerable<Job> jobs, IEnumerable<Job> recentlyUsedJobs, IOnJobSelectedListener jobPickerListener, bool isFragment = false)
        {
            _jobPickerListener = jobPickerListener;
            _isFragment = isFragment;
            if (jobs != null)
            {
                _baseItems = jobs
                  .Select(x => new Item
                  {
                      Id = x.JobId,
                      SubTitle = x.JobNumberTrim,
                      Title = x.NameTrim,
                      Data = x,
                      ItemType = Item.JobTaskPickerItemType.Job,
                      IsHeader = false,
                      LastUsed = x.LastUsed
                  })
                  .ToList();
            }

            if (recentlyUsedJobs != null)
            {
                _baseRecentItems = recentlyUsedJobs
                  .Select(x => new Item
                  {
                      Id = x.JobId,
                      SubTitle = x.JobNumberTrim,
                      Title = x.NameTrim,
                      Data = x,
                      ItemType = Item.JobTaskPickerItemType.Job,
                      IsHeader = false,
                      LastUsed = x.LastUsed
                  })
                  .ToList();
            }

            AssembleItems(_baseItems, _baseRecentItems);
        }


        /// <summary>
        /// Replaces the job rows, projecting them on a thread-pool thread through Task.Run. A null
        /// argument keeps the previous base list for that section instead of clearing it. Rows are
        /// assembled from the full base lists, not from filtered ones.
        /// </summary>
        public async Task UpdateAdapterData(IEnumerable<Job> jobs, IEnumerable<Job> recentlyUsedJobs)
        {
            if (jobs != null)
            {
                _baseItems = await Task.Run(() => jobs
                          .Select(x => new Item
                          {
                              Id = x.JobId,
                              SubTitle = x.JobNumberTrim,
                              Title = x.NameTrim,
                              Data = x,
                              ItemType = Item.JobTaskPickerItemType.Job,
                              IsHeader = false,
                              LastUsed = x.LastUsed
                          })
                          .ToList());
            }

            if (recentlyUsedJobs != null)
            {
                _baseRecentItems = await Task.Run(() => recentlyUsedJobs
                  .Select(x => new Item
                  {
                      Id = x.JobId,
                      SubTitle = x.JobNumberTrim,
                      Title = x.NameTrim,
                      Data = x,
                      ItemType = Item.JobTaskPickerItemType.Job,
                      IsHeader = false,
                      LastUsed = x.LastUsed
                  })
                  .ToList());
            }

            await AssembleItems(_baseItems, _baseRecentItems);
        }


        /// <summary>
        /// Task counterpart of the job overload, with the same null handling and the same assembly
        /// from full base lists.
        /// </summary>
        public async Task UpdateAdapterData(IEnumerable<TaskCode> tasks, IEnumerable<TaskCode> recentlyUsedTasks)
        {
            if (tasks != null)
            {
                _baseItems = await Task.Run(() => tasks
                          .Select(x => new Item
                          {
                              Id = x.TaskId,
                              SubTitle = x.CodeTrim,
                              Title = x.NameTrim,
                              Data = x,
                              ItemType = Item.JobTaskPickerItemType.Task,
                              IsHeader = false,
                              LastUsed = x.LastUsed
                          })
                          .ToList());
            }

            if (recentlyUsedTasks != null)
            {
                _baseRecentItems = await Task.Run(() => recentlyUsedTasks
                  .Select(x => new Item
                  {
                      Id = x.TaskId,
                      SubTitle = x.CodeTrim,
                      Title = x.NameTrim,
                      Data = x,
                      ItemType = Item.JobTaskPickerItemType.Task,
                      IsHeader = false,
                      LastUsed = x.LastUsed
                  })
                  .ToList());
            }
            await AssembleItems(_baseItems, _baseRecentItems);
        }

        /// <summary>
        /// Adds one job row by building a new list with Append and ToList, starting from an empty
        /// list when none exists yet. A null job leaves the list unchanged, but the rows are still
        /// reassembled and the view refreshed.
        /// </summary>
        public async Task AddJob(Job job)
        {
            if(job != null)
            {
                _baseItems = await Task.Run(() => (_baseItems ?? new List<Item>()).Append(new Item
                {
                    Id = job.JobId,
                    SubTitle = job.JobNumberTrim,
                    Title = job.NameTrim,
                    Data = job,
                    ItemType = Item.JobTaskPickerItemType.Job,
                    IsHeader = false,
                    LastUsed = job.LastUsed
                }).ToList());
            }


            await AssembleItems(_baseItems, _baseRecentItems);

        }

        /// <summary>
        /// Task counterpart of AddJob, with the same handling of a null argument.
        /// </summary>
        public async Task AddTask(TaskCode task)
        {
            if (task != null)
            {
                _baseItems = await Task.Run(() => (_baseItems ?? new List<Item>()).Append(new Item
                {
                    Id = task.TaskId,
                    SubTitle = task.CodeTrim,
                    Title = task.NameTrim,
                    Data = task,
                    ItemType = Item.JobTaskPickerItemType.Task,
                    IsHeader = false,
                    LastUsed = task.LastUsed
                }).ToList());
            }

            await AssembleItems(_baseItems, _baseRecentItems);

        }


        #endregion


        #region ViewHolder Classes

        /// <summary>
        /// Holds the title and number text views of a selectable row, looked up once when the row
        /// layout is inflated.
        /// </summary>
        class ViewHolder : RecyclerView.ViewHolder
        {
            #region Public Properties

            public Android.Widget.TextView ItemName { get; set; }
            public Android.Widget.TextView ItemNumber { get; set; }

            #endregion


            #region Constructors

            public ViewHolder(Android.Views.View view) : base(view)
            {
                ItemName = view.FindViewById<Android.Widget.TextView>(Resource.Id.itemName);
                ItemNumber = view.FindViewById<Android.Widget.TextView>(Resource.Id.itemNumber);
            }

            #endregion
        }

        /// <summary>
        /// Holds the single text view of a section header row.
        /// </summary>
        class HeaderViewHolder : RecyclerView.ViewHolder
        {
            #region Public Properties

            public Android.Widget.TextView Header { get; set; }

            #endregion


            #region Constructor

            public HeaderViewHolder(Android.Views.View view) : base(view)
            {
                Header = view.FindViewById<Android.Widget.TextView>(Resource.Id.headerText);
            }
            #endregion
        }

        #endregion


        /// <summary>
        /// Fills a recycled holder according to its type. For a selectable row with no search, the
        /// title and subtitle are shown as plain text and an empty subtitle hides its view; with a
        /// search, the first match in each text is set in bold.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ViewHolder viewHolder)
            {
                var item = _items[position];
                var name = item.Title;
                var number = item.SubTitle;
				// Both colours are set on every bind so a recycled holder never keeps the colour
				// it had before.
				var textColor = _isFragment ? Utils.GetResourceColor(viewHolder.ItemName.Context, Resource.Color.rt_menu_active_text_color) : Utils.GetResourceColor(viewHolder.ItemName.Context, Resource.Color.nokia_black_blue);
				viewHolder.ItemName.SetTextColor(textColor);
                viewHolder.ItemNumber.SetTextColor(textColor);
                if (string.IsNullOrWhiteSpace(_currentSearch))
                {
                    viewHolder.ItemName.Text = name;
                    // Visibility is set in both branches because a recycled holder may still carry
                    // the visibility left by another row.
                    if (string.IsNullOrWhiteSpace(number))
                    {
                        viewHolder.ItemNumber.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else
                    {
                        viewHolder.ItemNumber.Text = number;
                        viewHolder.ItemNumber.Visibility = Android.Views.ViewStates.Visible;
                    }
                }
                else
                {
                    // The match index is found in the lowercased name and the span is applied to
                    // the original text at that index. Example: name "Cable" with search "ab"
                    // gives index 1, so characters 1 up to 3, "ab", are bold.
                    var nameLower = name.ToLower();
                    var index = nameLower.IndexOf(_currentSearch);
                    if (index >= 0)
                    {
                        var nameFormatted = new Android.Text.SpannableString(name);
                        nameFormatted.SetSpan(new Android.Text.Style.StyleSpan(Android.Graphics.TypefaceStyle.Bold), index, index + _currentSearch.Length, Android.Text.SpanTypes.ExclusiveInclusive);
                        viewHolder.ItemName.SetText(nameFormatted, Android.Widget.TextView.BufferType.Spannable);
                    }
                    else
                    {
                        viewHolder.ItemName.Text = name;
                    }

                    // A null subtitle becomes empty so IndexOf can run, and then finds no match
                    // for a non-empty search. A row kept by the filter only because the match
                    // spans the title, the space and the subtitle gets no bold text in either
                    // view.
                    var numberLower = number?.ToLower() ?? string.Empty;
                    var numberIndex = numberLower.IndexOf(_currentSearch);
                    if (numberIndex >= 0)
                    {
                        var numberFormatted = new Android.Text.SpannableString(number);
                        numberFormatted.SetSpan(new Android.Text.Style.StyleSpan(Android.Graphics.TypefaceStyle.Bold), numberIndex, numberIndex + _currentSearch.Length, Android.Text.SpanTypes.ExclusiveInclusive);
                        viewHolder.ItemNumber.SetText(numberFormatted, Android.Widget.TextView.BufferType.Spannable);
                        viewHolder.ItemNumber.Visibility = Android.Views.ViewStates.Visible;
                    }
                    else if (string.IsNullOrWhiteSpace(number))
                    {
                        viewHolder.ItemNumber.Visibility = Android.Views.ViewStates.Gone;
                    }
                    else
                    {
                        viewHolder.ItemNumber.Text = number;
                        viewHolder.ItemNumber.Visibility = Android.Views.ViewStates.Visible;
                    }
                }
                viewHolder.ItemView.Clickable = true;
                // Each bind replaces the previous listener with one that captures this row's Item,
                // so a recycled view reports the row it now shows. Job rows go to the job listener
                // and every other row to the task listener.
                viewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
                {
                    if(item.ItemType == Item.JobTaskPickerItemType.Job)
                    {
                        _jobPickerListener.OnJobSelected(new JobTaskPickedEventArgs(item));
                    }
                    else
                    {
                        _taskPickerListener.OnTaskSelected(new JobTaskPickedEventArgs(item));
                    }
                }));
            }
            else if (holder is HeaderViewHolder headerHolder)
            {
                var item = _items[position];
                headerHolder.Header.Text = item.Title;
                // In fragment mode the header uses the active colour in bold; otherwise it uses
                // the other colour at normal weight, reset on every bind because holders are
                // reused.
                if (_isFragment)
                {
					headerHolder.Header.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(headerHolder.ItemView.Context, Resource.Color.rt_menu_active_text_color));
					headerHolder.Header.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                }
                else
                {
					headerHolder.Header.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(headerHolder.ItemView.Context, Resource.Color.nokia_black_blue));
					headerHolder.Header.SetTypeface(null, Android.Graphics.TypefaceStyle.Normal);
                }
            }

        }

        /// <summary>
        /// Inflates the layout that matches the code from GetItemViewType; any other code throws.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(Android.Views.ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case HeaderItem:
                    var headerView = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.jobtask_picker_list_header, parent, false);
                    return new HeaderViewHolder(headerView);
                case ListItem:
                    var listItemView = Android.Views.LayoutInflater.From(parent.Context).Inflate(Resource.Layout.jobtask_picker_list_item, parent, false);
                    return new ViewHolder(listItemView);
                default:
                    throw new ArgumentOutOfRangeException($"Unkown view type {viewType} when creating view hold for JobTaskPicker.");
            }
        }

        /// <summary>
        /// Reads the row by position from _items, so it is only valid for positions below
        /// ItemCount.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = _items[position];
            return item.IsHeader ? HeaderItem : ListItem;
        }

        /// <summary>
        /// Rebuilds _items from the given lists in this order: a recently used header and the
        /// recent rows if there are any, then an all-jobs header if any job row is present, then an
        /// all-tasks header if any task row is present, then every item in list order. Example: 2
        /// recent and 3 job rows give key 0 header, 1 to 2 recent, 3 header and 4 to 6 jobs, so
        /// seven rows in all. The dictionary is built on a thread-pool thread and assigned after
        /// the await, and NotifyDataSetChanged follows on the resuming context.
        /// </summary>
        private async Task AssembleItems(IEnumerable<Item> items, IEnumerable<Item> recentItems)
        {
            // A null or empty main list clears the rows first; if the recent list is empty too,
            // the view refreshes to an empty list.
            if (items.IsNullOrEmpty())
            {
                _items = new Dictionary<int, Item>();
            }

            if (!items.IsNullOrEmpty() || !recentItems.IsNullOrEmpty())
            {
                // Null becomes an empty sequence so the Where calls and the loop below can run
                // when only recent rows exist.
                items = items ?? Enumerable.Empty<Item>();
                _items = await Task.Run(() =>
                {
                    var itemNum = 0;
                    var newItems = new Dictionary<int, Item>();
                    if (!recentItems.IsNullOrEmpty())
                    {

                        newItems.Add(itemNum++, new Item { IsHeader = true, Title = LocalizedStrings.RecentlyUsed });
                        foreach (var item in recentItems)
                        {
                            newItems.Add(itemNum++, item);
                        }
                    }

                    var jobItems = items.Where(x => x.ItemType == Item.JobTaskPickerItemType.Job);
                    // Each header is added at most once, before the item loop, so it sits above
                    // every item that follows.
                    if (!jobItems.IsNullOrEmpty())
                    {
                        newItems.Add(itemNum++, new Item { IsHeader = true, Title = LocalizedStrings.AllJobs });
                    }

                    var taskItems = items.Where(x => x.ItemType == Item.JobTaskPickerItemType.Task);
                    if (!taskItems.IsNullOrEmpty())
                    {
                        newItems.Add(itemNum++, new Item { IsHeader = true, Title = LocalizedStrings.AllTasks });
                    }

                    foreach (var item in items)
                    {
                        newItems.Add(itemNum++, item);
                    }

                    return newItems;
                });
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Stores the search and rebuilds the rows. A null, empty or whitespace search assembles
        /// the full lists. Otherwise a row is kept when its title, a space and its subtitle,
        /// lowercased, contain the search: title "Main Street" with subtitle "J-104" gives "main
        /// street j-104", which matches "street j". The filtered lists go straight to AssembleItems
        /// and the base lists are left as they were.
        /// </summary>
        public async Task SetFilterFromSearchText(string search)
        {
            _currentSearch = search?.ToLower()?.Trim() ?? string.Empty;
            if (string.IsNullOrWhiteSpace(_currentSearch))
            {
                await AssembleItems(_baseItems, _baseRecentItems);
            }
            else
            {
                var (baseItems, baseRecentItems) = await Task.Run(() => (_baseItems.Where(x => (x.Title + " " + x.SubTitle).ToLower().Contains(_currentSearch)).ToList(),
                                                                         (_baseRecentItems ?? new List<Item>()).Where(x => (x.Title + " " + x.SubTitle).ToLower().Contains(_currentSearch)).ToList()));
                await AssembleItems(baseItems, baseRecentItems);
            }
        }

        #region Supporting Classes

        /// <summary>
        /// One picker row. A header sets only IsHeader and Title; a selectable row also carries its
        /// id, its type, its last-used time and the source record.
        /// </summary>
        public class Item
        {
            public int Id { get; set; }

            public string Title { get; set; }
            public string SubTitle { get; set; }

            public JobTaskPickerItemType ItemType { get; set; }

            /// <summary>
            /// The Job or TaskCode record the row was built from.
            /// </summary>
            public object Data { get; set; }

            public bool IsHeader { get; set; }

            public DateTime? LastUsed { get; set; }

            public enum JobTaskPickerItemType
            {
                Job,
                Task
            }

        }
        #endregion
    }
}
