/*
 * Presents a searchable list of employees in a dialog for picking a mention, reporting search
 * text, selection, visibility and cancel to a presenter through Rx subjects. The presenter sends
 * results back through LoadMentions, which hands them to MentionsListAdapter on the UI thread. The
 * adapter turns row clicks into employee ids, which the fragment relays. ViewReady fires only
 * after the adapter and search listener exist, and completes when the dialog is dismissed or
 * destroyed.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.Views;
using System;
using System.Linq;
using System.Reactive.Subjects;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using System.Collections.Generic;
using IDialogInterface = Android.Content.IDialogInterface;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using Android.Content;

namespace VelraNia.Mobile.Droid.Features.Comments
{
    public class MentionListViewFragment :
        DialogFragment,
        IMentionListView,
        SearchView.IOnQueryTextListener
    {
        private SearchView _searchView;
        private MentionsListAdapter _adapter;
        /// <summary>
        /// Held so the click subscription to the current adapter can be released on dismiss, on
        /// destroy, or when the view is re-created.
        /// </summary>
        private IDisposable _employeeClickedSub;

        #region IMentionListView Members

        /// <summary>
        /// Shows an error message when the presenter signals one.
        /// </summary>
        /// <param name="message">The text describing the error.</param>
        public void OnError(string message)
        {
            // Posted through RunOnUiThread so the presenter may call from any thread; the fragment
            // must be attached, since Activity is used.
            Activity.RunOnUiThread(
                delegate
                {
                    Toast.MakeText(Context, message, ToastLength.Short).Show();
                });
        }

        /// <summary>
        /// Displays the collection of mentions the presenter wants to present.
        /// </summary>
        /// <param name="employees">The employee mentions to present.</param>
        public void LoadMentions(IEnumerable<Employee> employees)
        {
            Activity.RunOnUiThread(
                delegate
                {
                    // ToList copies the sequence before it reaches the adapter, and
                    // NotifyDataSetChanged redraws every row. _adapter exists only after
                    // OnViewCreated, so this must not run before ViewReady fires.
                    _adapter.SetData(employees.ToList());
                    _adapter.NotifyDataSetChanged();
                });
        }

        #endregion

        /// <summary>
        /// Carries employee ids, not Employee objects, as relayed from the adapter.
        /// </summary>
        private readonly Subject<int> _onUserSelectedMention = new Subject<int>();
        public IObservable<int> OnUserSelectedMention { get { return _onUserSelectedMention; } }


        private readonly Subject<IView> _viewReady = new Subject<IView>();
        public IObservable<IView> ViewReady { get { return _viewReady; } }

        private readonly Subject<bool> _viewIsVisible = new Subject<bool>();
        IObservable<bool> IView.IsVisible { get { return _viewIsVisible; } }

        private readonly Subject<string> _onMentionSearchTextChanged = new Subject<string>();
        public IObservable<string> OnMentionSearchTextChanged { get { return _onMentionSearchTextChanged; } }

        private readonly Subject<object> _dialogCancelSub = new Subject<object>();
        public IObservable<object> OnDialogCancel => _dialogCancelSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.mention_list_view, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var rv = view.FindViewById<RecyclerView>(Resource.Id.mentionSearchRv);
            rv.SetLayoutManager(new LinearLayoutManager(Context));

            rv.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

            _adapter = new MentionsListAdapter();
            // Disposing first means a re-created view forwards clicks from its new adapter only,
            // not from the old one as well.
            _employeeClickedSub?.Dispose();
            _employeeClickedSub = _adapter.EmployeeClickedSubject
                .Subscribe(emp =>
                {
                    _onUserSelectedMention.OnNext(emp);
                });

            rv.SetAdapter(_adapter);

            _searchView = view.FindViewById<SearchView>(Resource.Id.searchEmp);
            _searchView.QueryHint = LocalizedStrings.SearchEmployees;
            _searchView.SetOnQueryTextListener(this);
            // Not iconified, so the search field shows expanded and takes focus at once.
            _searchView.SetIconifiedByDefault(false);
            _searchView.RequestFocus();

            // Emitted last, so a presenter reacting to it can call LoadMentions against a ready
            // adapter.
            _viewReady.OnNext(this);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            // Raised after base handling when the dialog is cancelled, for example by back or an
            // outside tap.
            _dialogCancelSub.OnNext(this);
        }

        public override void OnResume()
        {
            base.OnResume();
            _viewIsVisible.OnNext(true);
        }

        public override void OnPause()
        {
            // Visibility false is sent before base.OnPause, the reverse of the order used in
            // OnResume.
            _viewIsVisible.OnNext(false);
            base.OnPause();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            // Completing here and again in OnDestroy does no harm, because an Rx Subject ignores
            // notifications after completion.
            _viewReady.OnCompleted();
            _employeeClickedSub?.Dispose();
            base.OnDismiss(dialog);
        }

        public override void OnDestroy()
        {
            _viewReady.OnCompleted();
            _employeeClickedSub?.Dispose();
            _employeeClickedSub = null;
            base.OnDestroy();
        }

        #region ISearchView.OnQueryTextListener

        public bool OnQueryTextChange(string newText)
        {
            _onMentionSearchTextChanged.OnNext(newText);
            // Each keystroke forwards the full current query; returning true tells SearchView the
            // change was handled.
            return true;
        }

        public bool OnQueryTextSubmit(string newText)
        {
            // Returning false leaves submit handling to SearchView; only text changes reach the
            // presenter.
            return false;
        }

        #endregion
    }

    /// <summary>
    /// Keeps employees in a map keyed by row, so OnBindViewHolder can look them up by adapter
    /// position.
    /// </summary>
    public class MentionsListAdapter : RecyclerView.Adapter
    {
        Dictionary<int, Employee> _employees = new Dictionary<int, Employee>();
        public Subject<int> EmployeeClickedSubject = new Subject<int>();
        public override int ItemCount => _employees.Count;

        public void SetData(List<Employee> list)
        {
            // Replaces the data as a whole; callers must notify the adapter afterwards, as
            // LoadMentions does. Lookup by position assumes IndexedByRow keys run from 0 to Count
            // - 1.
            _employees = list.IndexedByRow();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var employee = _employees[position];
            var vh = holder as MentionViewHolder;
            vh.Bind(employee);
            // A new listener is set on every bind and captures this row's employee, so a recycled
            // row reports the employee it currently shows.
            vh.ItemView.SetOnClickListener(new OnClickListener(v =>
            {
                EmployeeClickedSubject.OnNext(employee.EmployeeId);
            }));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // attachToRoot is false because RecyclerView attaches item views itself.
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_mention_search, parent, false);
            return new MentionViewHolder(view);
        }

        class MentionViewHolder : RecyclerView.ViewHolder
        {
            private readonly TextView _initials;
            private readonly TextView _employeeName;

            public MentionViewHolder(View itemView) : base(itemView)
            {
                _initials = itemView.FindViewById<TextView>(Resource.Id.initials);
                _employeeName = itemView.FindViewById<TextView>(Resource.Id.employeeName);
            }

            internal void Bind(Employee employee)
            {
                _initials.Text = employee.AvatarText;
                // Employee.Color must be a string Color.ParseColor accepts, such as #RRGGBB;
                // otherwise the call throws.
                _initials.Background.SetTint(Android.Graphics.Color.ParseColor(employee.Color));
                _employeeName.Text = employee.FullName;
            }
        }
    }
}
