/*
 * Shows a searchable dialog list of employees for picking a mention, acting as the Android side of
 * IMentionListView. After the view is built it emits ViewReady, and every change to the search
 * text goes out through OnMentionSearchTextChanged. LoadMentions replaces the adapter's list on
 * the UI thread, and a tap in MentionsListAdapter is forwarded as the employee id through
 * OnUserSelectedMention. Visibility follows OnResume and OnPause, and cancelling the dialog emits
 * OnDialogCancel.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.Views;
using VelraNia.Support.Droid.Common;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Java.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Support.Droid.Features.Comment
{
    public class MentionListViewFragment : DialogFragment, IMentionListView, IView, SearchView.IOnQueryTextListener
    {
        public IObservable<int> OnUserSelectedMention => _onUserSelectedMention;
        public IObservable<IView> ViewReady => _viewReady;
        /// <summary>
        /// Implemented explicitly, so it can only be reached through an IView reference.
        /// </summary>
        IObservable<bool> IView.IsVisible => _viewIsVisible;
        public IObservable<string> OnMentionSearchTextChanged => _onMentionSearchTextChanged;
        public IObservable<object> OnDialogCancel => _dialogCancelSub;

        /// <summary>
        /// Placeholder text shown in the empty search field.
        /// </summary>
        private const string SearchHint = "Search Employees";

        private SearchView _searchView;
        private MentionsListAdapter _adapter;
        private IDisposable _employeeClickedSub;
        private readonly Subject<int> _onUserSelectedMention = new Subject<int>();
        private readonly Subject<IView> _viewReady = new Subject<IView>();
        private readonly Subject<bool> _viewIsVisible = new Subject<bool>();
        private readonly Subject<string> _onMentionSearchTextChanged = new Subject<string>();
        private readonly Subject<object> _dialogCancelSub = new Subject<object>();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_mentions_list, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var mentionsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.mention_list);
            mentionsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            var decoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical);
            mentionsRecyclerView.AddItemDecoration(decoration);

            _adapter = new MentionsListAdapter();

            // The adapter's subject is bridged into this fragment's own subject, so observers can
            // subscribe before the adapter exists. The bridge is disposed on dismiss or destroy.
            _employeeClickedSub = _adapter.EmployeeClickedSubject.Subscribe(emp =>
                _onUserSelectedMention.OnNext(emp));

            mentionsRecyclerView.SetAdapter(_adapter);

            _searchView = view.FindViewById<SearchView>(Resource.Id.mention_list_search);
            _searchView.QueryHint = SearchHint;
            _searchView.SetOnQueryTextListener(this);
            // Keeps the search field expanded rather than collapsed to an icon, so that
            // RequestFocus can put the cursor straight into it.
            _searchView.SetIconifiedByDefault(false);
            _searchView.RequestFocus();

            // Emitted last, once the adapter and search view are in place, because LoadMentions
            // and the query listener depend on them.
            _viewReady.OnNext(this);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            _dialogCancelSub.OnNext(this);
        }

        public override void OnResume()
        {
            base.OnResume();
            _viewIsVisible.OnNext(true);
        }

        public override void OnPause()
        {
            // False is sent before base.OnPause, mirroring OnResume, which sends true after
            // base.OnResume.
            _viewIsVisible.OnNext(false);
            base.OnPause();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            _viewReady.OnCompleted();
            // The null-conditional call covers the case where OnViewCreated never ran and no
            // subscription was made. OnDestroy repeats this same teardown.
            _employeeClickedSub?.Dispose();
            base.OnDismiss(dialog);
        }

        public override void OnDestroy()
        {
            _viewReady.OnCompleted();
            _employeeClickedSub?.Dispose();
            base.OnDestroy();
        }

        public void OnError(string message)
        {
            // The toast is posted to the activity's UI thread, so this method can be called from
            // any thread.
            Activity.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
        }

        public void LoadMentions(IEnumerable<Employee> employees)
        {
            // The list swap and NotifyDataSetChanged run together on the UI thread, so the
            // RecyclerView never reads the new list before it is told about the change. The
            // employees sequence is also enumerated there.
            Activity.RunOnUiThread(() =>
            {
                _adapter.SetData(employees.ToList());
                _adapter.NotifyDataSetChanged();
            });
        }

        public bool OnQueryTextChange(string newText)
        {
            _onMentionSearchTextChanged.OnNext(newText);
            // Returning true marks the text change as handled by this listener.
            return true;
        }

        public bool OnQueryTextSubmit(string newText)
        {
            // Returning false leaves the SearchView's default submit action in place; the search
            // text has already been sent on every change.
            return false;
        }
    }

    /// <summary>
    /// SetData swaps the list without notifying the RecyclerView, so callers follow it with
    /// NotifyDataSetChanged, as LoadMentions does.
    /// </summary>
    public class MentionsListAdapter : RecyclerView.Adapter
    {
        private class MentionViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _initials;
            private readonly TextView _employeeName;

            public MentionViewHolder(View itemView) : base(itemView)
            {
                _initials = itemView.FindViewById<TextView>(Resource.Id.mention_employee_initials);
                _employeeName = itemView.FindViewById<TextView>(Resource.Id.mention_employee_name);
            }

            internal void Bind(Employee employee)
            {
                _initials.Text = employee.AvatarText;
                // employee.Color must be a string that Color.ParseColor accepts, such as #RRGGBB.
                // SetTint then colors the background drawable behind the initials.
                _initials.Background.SetTint(Android.Graphics.Color.ParseColor(employee.Color));
                _employeeName.Text = employee.FullName;
            }
        }

        /// <summary>
        /// Starts as an empty list so that ItemCount is 0 before the first SetData call.
        /// </summary>
        private List<Employee> _list = Enumerable.Empty<Employee>().ToList();
        public Subject<int> EmployeeClickedSubject = new Subject<int>();

        public void SetData(List<Employee> list)
        {
            _list = list;
        }

        public override int ItemCount => _list.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The item is captured at bind time, so a click emits the EmployeeId of the employee
            // shown in this row.
            var item = _list[position];

            (holder as MentionViewHolder).Bind(item);

            (holder as MentionViewHolder).ItemView.SetOnClickListener(new OnClickListener(v =>
                EmployeeClickedSubject.OnNext(item.EmployeeId)));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.item_mention, parent, false);

            return new MentionViewHolder(view);
        }
    }
}
