// Stand-in for the Android host: AndroidX.Fragment.App and AndroidX.Activity. Fragment transactions (add, replace,
// remove, hide, show, back stack) run the fragment lifecycle (OnAttach, OnCreate, OnCreateView, OnViewCreated,
// OnActivityCreated, OnStart, OnResume and the reverse) up to the state of the activity or parent fragment; a
// DialogFragment shows its dialog; activity results and permission requests come back to the fragment.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Activity;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Lifecycle;

namespace AndroidX.Lifecycle
{
	public interface ILifecycleOwner
	{
	}
}

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : Android.App.Activity, ILifecycleOwner
	{
		private FragmentManager _fragments;
		private OnBackPressedDispatcher _dispatcher;

		public FragmentActivity() { }
		public FragmentActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public FragmentManager SupportFragmentManager => _fragments ?? (_fragments = new FragmentManager(this));
		public OnBackPressedDispatcher OnBackPressedDispatcher => _dispatcher ?? (_dispatcher = new OnBackPressedDispatcher(this));

		internal LayoutInflater LayoutInflaterWithFragments => new LayoutInflater(this) { FragmentManager = SupportFragmentManager };

		public override void SetContentView(int layoutResID)
		{
			Window.ContentParent.RemoveAllViews();
			LayoutInflaterWithFragments.Inflate(layoutResID, Window.ContentParent, true);
		}

		/// <summary>Back: the dispatcher's callbacks, then the fragment back stack, then finish.</summary>
		public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();

		public virtual void OnAttachFragment(Fragment fragment) { }

		public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) => new ActivityResultLauncher(this, contract, callback);

		internal override void DispatchHostState() => _fragments?.DispatchState();

		internal override void DispatchCreateOptionsMenu(IMenu menu)
		{
			var menuFragments = FragmentManager.MenuFragments(_fragments).ToList();
			foreach (var fragment in menuFragments)
				fragment.OnCreateOptionsMenu(menu, MenuInflater);
			foreach (var fragment in menuFragments)
				fragment.OnPrepareOptionsMenu(menu);
		}

		internal override bool DispatchOptionsItemSelected(IMenuItem item) => FragmentManager.MenuFragments(_fragments).Any(f => f.OnOptionsItemSelected(item));
	}

	public class Fragment : Java.Lang.Object, ILifecycleOwner
	{
		internal int State;
		internal FragmentManager Manager;
		internal bool IsOnBackStack;
		private FragmentManager _children;
		private Dictionary<int, object> _savedViewState;

		public Fragment() { }
		protected Fragment(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		internal int ContainerId { get; set; }
		internal ViewGroup InLayoutContainer { get; set; }

		public FragmentActivity Activity => Manager?.HostActivity;
		public Context Context => Activity;
		public Bundle Arguments { get; set; }
		public FragmentManager FragmentManager => Manager;
		public FragmentManager ChildFragmentManager => _children ?? (_children = new FragmentManager(this));
		internal FragmentManager ChildrenOrNull => _children;
		public Fragment ParentFragment => Manager?.ParentFragment;
		public View View { get; internal set; }
		public string Tag { get; internal set; }
		public int Id => ContainerId;
		private bool _hasOptionsMenu;

		/// <summary>Setting it on a fragment added and shown invalidates the activity's options menu.</summary>
		public bool HasOptionsMenu
		{
			get => _hasOptionsMenu;
			set
			{
				if (_hasOptionsMenu == value)
					return;
				_hasOptionsMenu = value;
				if (IsAdded && !IsHidden)
					Activity?.InvalidateOptionsMenu();
			}
		}
		public bool RetainInstance { get; set; }
		public bool IsAdded => Manager != null && State > 0;
		public bool IsHidden { get; internal set; }
		public bool IsVisible => IsAdded && !IsHidden && View != null && View.Parent != null && View.IsShown;
		public bool IsResumed => State == FragmentManager.Resumed;
		public bool IsRemoving { get; internal set; }
		public Android.Content.Res.Resources Resources => (Context ?? AndroidHost.Application)?.Resources ?? Android.Content.Res.Resources.System;
		public LayoutInflater LayoutInflater => new LayoutInflater(Activity) { FragmentManager = ChildFragmentManager };

		public string GetString(int resId) => Resources.GetString(resId);
		public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

		public void StartActivity(Intent intent) => AndroidHost.StartActivity(intent, Activity, -1, null);

		public void StartActivityForResult(Intent intent, int requestCode)
			=> AndroidHost.StartActivity(intent, Activity, requestCode, (result, data) => OnActivityResult(requestCode, (int)result, data));

		/// <summary>Every permission is granted on the stand-in.</summary>
		public void RequestPermissions(string[] permissions, int requestCode)
			=> Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));

		public bool ShouldShowRequestPermissionRationale(string permission) => false;

		public ActivityResultLauncher RegisterForActivityResult(ActivityResultContract contract, IActivityResultCallback callback) => new ActivityResultLauncher(this, contract, callback);

		public virtual void OnAttach(Context context) { }
		public virtual void OnInflate(Context context, IAttributeSet attrs, Bundle savedInstanceState) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }
		public virtual void OnHiddenChanged(bool hidden) { }
		public virtual void OnLowMemory() { }
		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
		public virtual void OnPrepareOptionsMenu(IMenu menu) { }
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		/// <summary>Creates the view (a DialogFragment also its dialog).</summary>
		internal virtual void PerformCreateView(LayoutInflater inflater, ViewGroup container)
		{
			View = OnCreateView(inflater, container, null);
			if (View != null)
			{
				if (container != null && View.Parent == null)
					container.AddView(View);
				if (IsHidden)
					View.Visibility = ViewStates.Gone;
				OnViewCreated(View, null);
			}
			OnActivityCreated(null);
			RestoreViewState();
		}

		/// <summary>What Android keeps of the views with ids while the fragment has no view (the text of an EditText, whether a
		/// CompoundButton is checked), to give it back to the views made again.</summary>
		private void SaveViewState()
		{
			_savedViewState = View?.Descendants().Where(v => v.Id > 0 && (v is EditText || v is CompoundButton)).GroupBy(v => v.Id)
				.ToDictionary(g => g.Key, g => g.Last() is CompoundButton check ? (object)check.Checked : ((TextView)g.Last()).Text);
		}

		private void RestoreViewState()
		{
			if (_savedViewState == null || View == null)
				return;
			foreach (var view in View.Descendants().Where(v => _savedViewState.ContainsKey(v.Id)).ToList())
			{
				if (view is CompoundButton check && _savedViewState[view.Id] is bool isChecked)
					check.Checked = isChecked;
				else if (view is EditText edit && _savedViewState[view.Id] is string text)
					edit.Text = text;
			}
			_savedViewState = null;
		}

		internal virtual void PerformStart() => OnStart();
		internal virtual void PerformStop() => OnStop();

		/// <summary>Raised when the view is destroyed (a pager adapter removes its pages then).</summary>
		internal event Action ViewDestroyed;

		internal virtual void PerformDestroyView()
		{
			SaveViewState();
			OnDestroyView();
			if (View?.Parent is ViewGroup parent)
				parent.RemoveView(View);
			View = null;
			ViewDestroyed?.Invoke();
		}
	}

	public class DialogFragment : Fragment, IDialogInterfaceOnCancelListener, IDialogInterfaceOnDismissListener
	{
		public const int StyleNormal = 0;
		private bool _cancelable = true;
		private bool _dismissed;
		private bool _viewDestroyed;

		public DialogFragment() { }
		protected DialogFragment(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public Dialog Dialog { get; private set; }
		public bool ShowsDialog { get; set; } = true;
		public int Theme { get; private set; }

		public bool Cancelable
		{
			get => _cancelable;
			set
			{
				_cancelable = value;
				Dialog?.SetCancelable(value);
			}
		}

		public void SetStyle(int style, int theme) => Theme = theme;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);
		public virtual void OnCancel(IDialogInterface dialog) { }

		public virtual void OnDismiss(IDialogInterface dialog)
		{
			if (!_viewDestroyed && !_dismissed)
				DismissInternal();
		}

		public virtual void Show(FragmentManager manager, string tag)
		{
			_dismissed = false;
			manager.BeginTransaction().Add(this, tag).Commit();
		}

		public int Show(FragmentTransaction transaction, string tag)
		{
			_dismissed = false;
			return transaction.Add(this, tag).Commit();
		}

		public virtual void Dismiss() => DismissInternal();

		private void DismissInternal()
		{
			if (_dismissed)
				return;
			_dismissed = true;
			Dialog?.Dismiss();
			if (IsOnBackStack)
				Manager?.PopBackStack();
			else if (Manager != null)
				Manager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
		}

		internal override void PerformCreateView(LayoutInflater inflater, ViewGroup container)
		{
			if (!ShowsDialog)
			{
				base.PerformCreateView(inflater, container);
				return;
			}
			_viewDestroyed = false;
			Dialog = OnCreateDialog(null);
			Dialog.SetCancelable(_cancelable);
			Dialog.SetOnCancelListener(this);
			Dialog.SetOnDismissListener(this);
			View = OnCreateView(inflater, null, null);
			if (View != null)
			{
				Dialog.SetContentView(View);
				OnViewCreated(View, null);
			}
			OnActivityCreated(null);
		}

		internal override void PerformStart()
		{
			base.PerformStart();
			if (ShowsDialog && !_dismissed)
				Dialog?.Show();
		}

		internal override void PerformStop()
		{
			Dialog?.Hide();
			base.PerformStop();
		}

		internal override void PerformDestroyView()
		{
			_viewDestroyed = true;
			Dialog?.Dismiss();
			base.PerformDestroyView();
			Dialog = null;
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		public const int PopBackStackInclusive = 1;
		internal const int Created = 1;
		internal const int ViewCreated = 2;
		internal const int Started = 3;
		internal const int Resumed = 4;

		private readonly FragmentActivity _activity;
		private readonly List<Fragment> _added = new List<Fragment>();
		private readonly List<BackStackRecord> _backStack = new List<BackStackRecord>();
		private readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
		private readonly List<IOnBackStackChangedListener> _listeners = new List<IOnBackStackChangedListener>();
		private int _nextId;
		private bool _needMenuInvalidate;

		internal FragmentManager(FragmentActivity activity) { _activity = activity; }
		internal FragmentManager(Fragment parent) { ParentFragment = parent; }

		internal Fragment ParentFragment { get; }
		internal FragmentActivity HostActivity => _activity ?? ParentFragment?.Activity;

		public IList<Fragment> Fragments => _added.ToList();
		public int BackStackEntryCount => _backStack.Count;
		public bool IsDestroyed => HostState == 0 && HostActivity?.IsDestroyed != false;

		/// <summary>The state the fragments here follow: the activity's, or the parent fragment's.</summary>
		internal int HostState
		{
			get
			{
				if (ParentFragment != null)
					return ParentFragment.State;
				switch (_activity.State)
				{
					case Android.App.Activity.LifeState.Created: return ViewCreated;
					case Android.App.Activity.LifeState.Started:
					case Android.App.Activity.LifeState.Paused: return Started;
					case Android.App.Activity.LifeState.Resumed: return Resumed;
					case Android.App.Activity.LifeState.Stopped: return ViewCreated;
					default: return 0;
				}
			}
		}

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public IBackStackEntry GetBackStackEntryAt(int index) => _backStack[index];

		public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.ContainerId == id) ?? _added.LastOrDefault(f => f.View?.Id == id);

		public Fragment FindFragmentByTag(string tag) => _added.LastOrDefault(f => f.Tag == tag) ?? _backStack.SelectMany(r => r.Ops).Select(o => o.Fragment).LastOrDefault(f => f.Tag == tag && f.Manager == this);

		public void AddOnBackStackChangedListener(IOnBackStackChangedListener listener) => _listeners.Add(listener);
		public void RemoveOnBackStackChangedListener(IOnBackStackChangedListener listener) => _listeners.Remove(listener);

		public bool ExecutePendingTransactions()
		{
			var any = false;
			while (true)
			{
				FragmentTransaction next;
				lock (_pending)
				{
					if (_pending.Count == 0)
						return any;
					next = _pending[0];
					_pending.RemoveAt(0);
				}
				Execute(next);
				any = true;
			}
		}

		public void PopBackStack() => Looper.MainLooper.Post(() => PopBackStackImmediate());
		public void PopBackStack(string name, int flags) => Looper.MainLooper.Post(() => PopBackStackImmediate(name, flags));
		public void PopBackStack(int id, int flags) => Looper.MainLooper.Post(() => PopBackStackImmediate(id, flags));

		public bool PopBackStackImmediate()
		{
			ExecutePendingTransactions();
			if (_backStack.Count == 0)
				return false;
			Pop(1);
			return true;
		}

		public bool PopBackStackImmediate(string name, int flags)
		{
			ExecutePendingTransactions();
			var index = name == null ? -1 : _backStack.FindLastIndex(r => r.Name == name);
			return PopTo(index, name == null, flags);
		}

		public bool PopBackStackImmediate(int id, int flags)
		{
			ExecutePendingTransactions();
			var index = id < 0 ? -1 : _backStack.FindLastIndex(r => r.Id == id);
			return PopTo(index, id < 0, flags);
		}

		private bool PopTo(int index, bool all, int flags)
		{
			if (_backStack.Count == 0)
				return false;
			if (all)
				index = (flags & PopBackStackInclusive) != 0 ? 0 : _backStack.Count - 1;
			else if (index < 0)
				return false;
			else if ((flags & PopBackStackInclusive) == 0)
				index++;
			var count = _backStack.Count - index;
			if (count <= 0)
				return false;
			Pop(count);
			return true;
		}

		private void Pop(int count)
		{
			for (var i = 0; i < count; i++)
			{
				var record = _backStack[_backStack.Count - 1];
				_backStack.RemoveAt(_backStack.Count - 1);
				foreach (var op in Enumerable.Reverse(record.Ops))
				{
					switch (op.Kind)
					{
						case OpKind.Add:
							RemoveFragment(op.Fragment, false);
							break;
						case OpKind.Replace:
							RemoveFragment(op.Fragment, false);
							foreach (var old in op.Replaced)
								AddFragment(old, old.ContainerId, old.Tag);
							break;
						case OpKind.Remove:
							AddFragment(op.Fragment, op.Fragment.ContainerId, op.Fragment.Tag);
							break;
						case OpKind.Hide:
							SetHidden(op.Fragment, false);
							break;
						case OpKind.Show:
							SetHidden(op.Fragment, true);
							break;
					}
				}
			}
			Changed(true);
		}

		internal void Enqueue(FragmentTransaction transaction)
		{
			lock (_pending)
				_pending.Add(transaction);
			Looper.MainLooper.Post(() => ExecutePendingTransactions());
		}

		internal void RunNow(FragmentTransaction transaction)
		{
			ExecutePendingTransactions();
			Execute(transaction);
		}

		internal int NextId() => ++_nextId;

		private void Execute(FragmentTransaction transaction)
		{
			var record = transaction.AddToBackStackName != null || transaction.OnBackStack ? new BackStackRecord(transaction.Id, transaction.AddToBackStackName) : null;
			foreach (var op in transaction.Ops)
			{
				switch (op.Kind)
				{
					case OpKind.Add:
						AddFragment(op.Fragment, op.ContainerId, op.Tag);
						break;
					case OpKind.Replace:
						op.Replaced = _added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList();
						foreach (var old in op.Replaced)
							RemoveFragment(old, record != null);
						AddFragment(op.Fragment, op.ContainerId, op.Tag);
						break;
					case OpKind.Remove:
						RemoveFragment(op.Fragment, record != null);
						break;
					case OpKind.Hide:
						SetHidden(op.Fragment, true);
						break;
					case OpKind.Show:
						SetHidden(op.Fragment, false);
						break;
				}
				if (record != null)
				{
					record.Ops.Add(op);
					op.Fragment.IsOnBackStack = true;
				}
			}
			if (record != null)
				_backStack.Add(record);
			Changed(record != null);
		}

		private void Changed(bool backStackChanged)
		{
			if (backStackChanged)
				foreach (var listener in _listeners.ToList())
					listener.OnBackStackChanged();
			var activity = HostActivity;
			if (_needMenuInvalidate && activity != null)
				AndroidHost.BuildOptionsMenu(activity);
			_needMenuInvalidate = false;
		}

		/// <summary>Whether the fragment or one of its children has an options menu: adding, showing, hiding or removing it
		/// rebuilds the activity's menu.</summary>
		private static bool HasMenu(Fragment fragment) => fragment.HasOptionsMenu || fragment.ChildrenOrNull?._added.Any(HasMenu) == true;

		private void AddFragment(Fragment fragment, int containerId, string tag)
		{
			if (_added.Contains(fragment))
				return;
			fragment.ContainerId = containerId;
			if (tag != null)
				fragment.Tag = tag;
			fragment.IsRemoving = false;
			_added.Add(fragment);
			MoveToState(fragment, HostState);
			_needMenuInvalidate |= HasMenu(fragment);
		}

		private void RemoveFragment(Fragment fragment, bool keepInstance)
		{
			if (!_added.Remove(fragment))
				return;
			_needMenuInvalidate |= HasMenu(fragment);
			fragment.IsRemoving = true;
			MoveToState(fragment, keepInstance ? Math.Min(fragment.State, Created) : 0);
			if (!keepInstance)
				fragment.IsOnBackStack = false;
		}

		private void SetHidden(Fragment fragment, bool hidden)
		{
			if (fragment.IsHidden == hidden)
				return;
			fragment.IsHidden = hidden;
			_needMenuInvalidate |= HasMenu(fragment);
			if (fragment.View != null)
				fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
			fragment.OnHiddenChanged(hidden);
		}

		/// <summary>A &lt;fragment android:name="..."&gt; of a layout file, added at once into its container.</summary>
		internal void AddFromLayout(string className, ViewGroup container, string tag)
		{
			var type = LayoutInflater.FindType(className, typeof(Fragment)) ?? throw new InflateException($"Binary XML file: fragment class {className} not found");
			var fragment = (Fragment)Activator.CreateInstance(type);
			if (container.Id == -1)
				container.Id = View.GenerateViewId();
			fragment.ContainerId = container.Id;
			fragment.Tag = tag;
			fragment.InLayoutContainer = container;
			_added.Add(fragment);
			fragment.Manager = this;
			fragment.OnInflate(HostActivity, null, null);
			MoveToState(fragment, HostState);
		}

		/// <summary>Brings each fragment here to the host's state (called when the host's state changes), then runs the
		/// transactions committed meanwhile, as a state change does on Android.</summary>
		internal void DispatchState()
		{
			var target = HostState;
			foreach (var fragment in _added.ToList())
				MoveToState(fragment, target);
			ExecutePendingTransactions();
		}

		private void MoveToState(Fragment fragment, int target)
		{
			while (fragment.State < target)
			{
				switch (fragment.State)
				{
					case 0:
						fragment.Manager = this;
						fragment.OnAttach(HostActivity);
						if (ParentFragment == null)
							HostActivity?.OnAttachFragment(fragment);
						fragment.OnCreate(null);
						fragment.State = Created;
						break;
					case Created:
						fragment.State = ViewCreated;
						fragment.PerformCreateView(new LayoutInflater(HostActivity) { FragmentManager = fragment.ChildFragmentManager }, FindContainer(fragment));
						fragment.ChildrenOrNull?.DispatchState();
						break;
					case ViewCreated:
						fragment.State = Started;
						fragment.PerformStart();
						fragment.ChildrenOrNull?.DispatchState();
						break;
					case Started:
						fragment.State = Resumed;
						fragment.OnResume();
						fragment.ChildrenOrNull?.DispatchState();
						break;
				}
			}
			while (fragment.State > target)
			{
				switch (fragment.State)
				{
					case Resumed:
						fragment.State = Started;
						fragment.ChildrenOrNull?.DispatchState();
						fragment.OnPause();
						break;
					case Started:
						fragment.State = ViewCreated;
						fragment.ChildrenOrNull?.DispatchState();
						fragment.PerformStop();
						break;
					case ViewCreated:
						fragment.State = Created;
						fragment.ChildrenOrNull?.DispatchState();
						fragment.PerformDestroyView();
						break;
					case Created:
						fragment.State = 0;
						fragment.ChildrenOrNull?.DispatchState();
						fragment.OnDestroy();
						fragment.OnDetach();
						fragment.Manager = null;
						break;
				}
			}
		}

		private ViewGroup FindContainer(Fragment fragment)
		{
			if (fragment.InLayoutContainer != null)
				return fragment.InLayoutContainer;
			if (fragment.ContainerId == 0)
				return null;
			var root = ParentFragment != null ? ParentFragment.View : HostActivity?.Window.DecorView;
			var container = root?.FindViewById(fragment.ContainerId) as ViewGroup;
			if (container == null)
				throw new Java.Lang.IllegalStateException($"No view found for id 0x{fragment.ContainerId:x} ({ResourceTable.GetName(fragment.ContainerId)}) for fragment {fragment.GetType().Name}");
			return container;
		}

		/// <summary>The fragments whose menus count: added, not hidden, with HasOptionsMenu, children after their parent.</summary>
		internal static IEnumerable<Fragment> MenuFragments(FragmentManager manager)
		{
			if (manager == null)
				yield break;
			foreach (var fragment in manager._added.ToList())
			{
				if (fragment.IsHidden || fragment.State < ViewCreated)
					continue;
				if (fragment.HasOptionsMenu)
					yield return fragment;
				foreach (var child in MenuFragments(fragment.ChildrenOrNull))
					yield return child;
			}
		}

		internal enum OpKind { Add, Replace, Remove, Hide, Show }

		internal sealed class Op
		{
			public OpKind Kind;
			public Fragment Fragment;
			public int ContainerId;
			public string Tag;
			public List<Fragment> Replaced = new List<Fragment>();
		}

		private sealed class BackStackRecord : Java.Lang.Object, IBackStackEntry
		{
			public BackStackRecord(int id, string name) { Id = id; Name = name; }

			public int Id { get; }
			public string Name { get; }
			public List<Op> Ops { get; } = new List<Op>();
		}

		public interface IBackStackEntry
		{
			int Id { get; }
			string Name { get; }
		}

		public interface IOnBackStackChangedListener
		{
			void OnBackStackChanged();
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		public const int TransitFragmentOpen = 4097;
		public const int TransitFragmentFade = 4099;
		private readonly FragmentManager _manager;
		private bool _committed;

		internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

		internal List<FragmentManager.Op> Ops { get; } = new List<FragmentManager.Op>();
		internal string AddToBackStackName { get; private set; }
		internal bool OnBackStack { get; private set; }
		internal int Id { get; private set; } = -1;

		public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op(FragmentManager.OpKind.Add, fragment, containerViewId, null);
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Op(FragmentManager.OpKind.Add, fragment, containerViewId, tag);
		public FragmentTransaction Add(Fragment fragment, string tag) => Op(FragmentManager.OpKind.Add, fragment, 0, tag);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op(FragmentManager.OpKind.Replace, fragment, containerViewId, null);
		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Op(FragmentManager.OpKind.Replace, fragment, containerViewId, tag);
		public FragmentTransaction Remove(Fragment fragment) => Op(FragmentManager.OpKind.Remove, fragment, fragment.ContainerId, null);
		public FragmentTransaction Hide(Fragment fragment) => Op(FragmentManager.OpKind.Hide, fragment, fragment.ContainerId, null);
		public FragmentTransaction Show(Fragment fragment) => Op(FragmentManager.OpKind.Show, fragment, fragment.ContainerId, null);

		public FragmentTransaction AddToBackStack(string name)
		{
			AddToBackStackName = name;
			OnBackStack = true;
			return this;
		}

		public FragmentTransaction SetTransition(int transit) => this;
		public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
		public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

		/// <summary>Runs on the main looper; returns the back stack id (or -1).</summary>
		public int Commit()
		{
			Seal();
			_manager.Enqueue(this);
			return Id;
		}

		public int CommitAllowingStateLoss() => Commit();

		public void CommitNow()
		{
			Seal();
			_manager.RunNow(this);
		}

		private void Seal()
		{
			if (_committed)
				throw new Java.Lang.IllegalStateException("commit already called");
			_committed = true;
			if (OnBackStack)
				Id = _manager.NextId();
		}

		private FragmentTransaction Op(FragmentManager.OpKind kind, Fragment fragment, int containerId, string tag)
		{
			Ops.Add(new FragmentManager.Op { Kind = kind, Fragment = fragment, ContainerId = containerId, Tag = tag });
			return this;
		}
	}

	/// <summary>Pages of a ViewPager, one fragment each.</summary>
	public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
	{
		public const int BehaviorResumeOnlyCurrentFragment = 1;

		protected FragmentPagerAdapter(FragmentManager fm) { Manager = fm; }
		protected FragmentPagerAdapter(FragmentManager fm, int behavior) { Manager = fm; }

		internal FragmentManager Manager { get; }

		public abstract Fragment GetItem(int position);

		internal override Fragment PageFragment(int position) => GetItem(position);
	}

	public abstract class FragmentStatePagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
	{
		public const int BehaviorResumeOnlyCurrentFragment = 1;

		protected FragmentStatePagerAdapter(FragmentManager fm) { Manager = fm; }
		protected FragmentStatePagerAdapter(FragmentManager fm, int behavior) { Manager = fm; }

		internal FragmentManager Manager { get; }

		public abstract Fragment GetItem(int position);

		internal override Fragment PageFragment(int position) => GetItem(position);
	}
}

namespace Android.App
{
	public enum FragmentTransit
	{
		None = 0,
		FragmentOpen = 4097,
		FragmentClose = 8194,
		FragmentFade = 4099,
	}
}

namespace AndroidX.Activity
{
	public abstract class OnBackPressedCallback : Java.Lang.Object
	{
		protected OnBackPressedCallback(bool enabled) { Enabled = enabled; }

		public bool Enabled { get; set; }

		internal OnBackPressedDispatcher Dispatcher { get; set; }

		public abstract void HandleOnBackPressed();

		public void Remove() => Dispatcher?.Callbacks.Remove(this);
	}

	/// <summary>Back goes to the newest enabled callback, else pops the fragment back stack, else finishes the activity.</summary>
	public sealed class OnBackPressedDispatcher : Java.Lang.Object
	{
		private readonly AndroidX.Fragment.App.FragmentActivity _activity;

		internal OnBackPressedDispatcher(AndroidX.Fragment.App.FragmentActivity activity) { _activity = activity; }

		internal List<OnBackPressedCallback> Callbacks { get; } = new List<OnBackPressedCallback>();

		public void AddCallback(OnBackPressedCallback onBackPressedCallback)
		{
			onBackPressedCallback.Dispatcher = this;
			Callbacks.Add(onBackPressedCallback);
		}

		public void AddCallback(ILifecycleOwner owner, OnBackPressedCallback onBackPressedCallback) => AddCallback(onBackPressedCallback);

		public void OnBackPressed()
		{
			var callback = Callbacks.LastOrDefault(c => c.Enabled);
			if (callback != null)
			{
				callback.HandleOnBackPressed();
				return;
			}
			if (_activity.SupportFragmentManager.BackStackEntryCount > 0 && _activity.SupportFragmentManager.PopBackStackImmediate())
				return;
			_activity.Finish();
		}
	}
}

namespace AndroidX.Activity.Result
{
	public sealed class ActivityResult : Java.Lang.Object
	{
		public ActivityResult(int resultCode, Intent data) { ResultCode = resultCode; Data = data; }

		public int ResultCode { get; }
		public Intent Data { get; }
	}

	public interface IActivityResultCallback
	{
		void OnActivityResult(Java.Lang.Object result);
	}

	/// <summary>Starts the activity (or asks for the permissions, which are granted) and hands the result to the callback.</summary>
	public class ActivityResultLauncher : Java.Lang.Object
	{
		private readonly Java.Lang.Object _owner;
		private readonly ActivityResultContract _contract;
		private readonly IActivityResultCallback _callback;

		internal ActivityResultLauncher(Java.Lang.Object owner, ActivityResultContract contract, IActivityResultCallback callback)
		{
			_owner = owner;
			_contract = contract;
			_callback = callback;
		}

		public void Launch(Intent input) => Launch((Java.Lang.Object)input);

		public void Launch(string input) => Launch(new Java.Lang.String(input));

		public void Launch(string[] input)
		{
			var result = new JavaDictionary();
			foreach (var permission in input)
				result[permission] = true;
			Looper.MainLooper.Post(() => _callback.OnActivityResult(result));
		}

		public void Launch(Java.Lang.Object input)
		{
			if (_contract is ActivityResultContracts.StartActivityForResult && input is Intent intent)
			{
				var activity = _owner as Android.App.Activity ?? (_owner as AndroidX.Fragment.App.Fragment)?.Activity;
				AndroidHost.StartActivity(intent, activity, -1, (code, data) => _callback.OnActivityResult(new ActivityResult((int)code, data)));
				return;
			}
			Looper.MainLooper.Post(() => _callback.OnActivityResult(new Java.Lang.Boolean(true)));
		}
	}
}

namespace AndroidX.Activity.Result.Contract
{
	public abstract class ActivityResultContract : Java.Lang.Object
	{
	}

	public sealed class ActivityResultContracts
	{
		public sealed class StartActivityForResult : ActivityResultContract
		{
		}

		public sealed class RequestPermission : ActivityResultContract
		{
		}

		public sealed class RequestMultiplePermissions : ActivityResultContract
		{
		}
	}
}
