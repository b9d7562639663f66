namespace VelraNia.Mobile.Droid.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Plugin.CurrentActivity;
    using AndroidX.Fragment.App;
    using Android.Views;
    using AndroidX.AppCompat.App;
    using Java.Lang;

    using Fragment = AndroidX.Fragment.App.Fragment;

    /// <summary>
    ///     Navigation helper that pushes/pops android fragment
    ///     navigation stack.
    /// </summary>
    public static class NavigationHelper
    {
        /// <summary>
        /// One permit, so only one pop or replay touches the back stack at a time. WaitAsync queues
        /// callers without blocking the UI thread.
        /// </summary>
        private static readonly SemaphoreSlim _navigationHelperLock = new SemaphoreSlim(1);
        /// <summary>
        /// Pops the fragment manager refused with IllegalStateException. Each one holds either an
        /// Id or a Tag, and PopIfPending replays them.
        /// </summary>
        private static List<NavigationHelperStack> _savedPopList = new List<NavigationHelperStack>();

        /// <summary>
        ///     Push a new fragment
        /// </summary>
        /// <param name="fragment">New fragment to switch to</param>
        /// <param name="tag">Fragment tag for reference</param>
        /// <param name="title">Title shown on the navigation bar. Shows the back button.</param>
        /// <param name="activity">
        ///     (Optional, my be needed in some cases) Activity Hosting this
        ///     fragment
        /// </param>
        /// <param name="showBackButton">
        /// (Optional) will show the back button in the action bar.
        /// </param>
        public static int Push(Fragment fragment, string tag, string title, AppCompatActivity activity = null, bool showBackButton = true)
        {
            // Stays int.MinValue when nothing is committed. Off the UI thread the lambda is
            // posted, so the method can return before the commit runs.
            var returnValue = int.MinValue;

            // A current activity that is not an AppCompatActivity gives null, and then nothing
            // happens.
            activity = activity ?? CrossCurrentActivity.Current.Activity as AppCompatActivity;

            // With an empty back stack Push does nothing.
            if (activity != null && activity.SupportFragmentManager.BackStackEntryCount > 0)
            {
                // The new fragment goes into the container that holds the last fragment in the
                // list.
                var currentFragment = activity.SupportFragmentManager.Fragments[activity.SupportFragmentManager.Fragments.Count - 1];
                if (currentFragment != null)
                {
                    var currentView = currentFragment.View.Parent;
                    var parentView = currentView as ViewGroup;
                    if (parentView != null)
                    {
                        activity.RunOnUiThread(() =>
                        {
                            // Commit returns the back stack entry id because of AddToBackStack.
                            // The entry is named by title, not by tag.
                            returnValue = activity.SupportFragmentManager.BeginTransaction()
                                .SetTransition(FragmentTransaction.TransitFragmentOpen)
                                .Replace(parentView.Id, fragment, tag)
                                .AddToBackStack(title)
                                .Commit();

                            // Needs to be done after the transaction has been committed otherwise UI isn't rendered.
                            activity.SupportActionBar.Title = title;
                            // Pop shows the action bar again.
                            if (!showBackButton)
                            {
                                activity?.SupportActionBar?.Hide();
                            }
                        });
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        ///     Pop the current fragment backwards X iterations
        /// </summary>
        /// <param name="count">Number of views to pop back one iteration.</param>
        /// <param name="inclusive">If false, will pop up to but not including the current page, otherwise will will pop up to and including the focused page.</param>
        /// <param name="activity">Activity Hosting this fragment</param>
        public static void Pop(int count = 1, bool inclusive = true, AppCompatActivity activity = null)
        {
            activity = activity ?? CrossCurrentActivity.Current.Activity as AppCompatActivity;

            if (activity != null)
            {
                activity.RunOnUiThread(async () =>
                {
                    try
                    {
                        // This comes before the lock, so a bar hidden by Push comes back even
                        // while another pop holds the lock.
                        activity?.SupportActionBar?.Show();

                        await _navigationHelperLock.WaitAsync();

                        // Saved pops are added to the count so their entries are popped too. For
                        // example, count 1 with 2 saved gives 3.
                        count = count + _savedPopList.Count;

                        // Non-inclusive keeps the target entry, so one more entry has to exist.
                        var realCount = count + (!inclusive ? 1 : 0);

                        if (activity.SupportFragmentManager.BackStackEntryCount > realCount)
                        {
                            var flag = inclusive ? FragmentManager.PopBackStackInclusive : 0;
                            // Takes the count-th entry from the top. For example, with 5 entries
                            // and count 2 this is index 3, and the inclusive flag pops indices 3
                            // and 4.
                            var entry = activity.SupportFragmentManager.GetBackStackEntryAt(activity.SupportFragmentManager.BackStackEntryCount - count);
                            try
                            {
                                // Throws IllegalStateException when the manager cannot pop yet.
                                // The pop is then kept for PopIfPending.
                                activity.SupportFragmentManager.PopBackStackImmediate(entry.Id, flag);
                            }
                            catch (IllegalStateException)
                            {
                                _savedPopList.Add(new NavigationHelperStack { Id = entry.Id, Flags = flag });
                            }
                        }
                    }
                    finally
                    {
                        if (_navigationHelperLock.CurrentCount == 0)
                        {
                            _navigationHelperLock.Release();
                        }
                    }
                });
            }
        }

        /// <summary>
        ///     Pop the all the way back to a specific fragment.
        /// </summary>
        /// <param name="fragmentId">Id of the fragment to pop to</param>
        /// <param name="inclusive">If false, will pop up to but not including the current page, otherwise will will pop up to and including the focused page.</param>
        /// <param name="activity">Activity Hosting this fragment</param>
        public static void PopTo(int fragmentId, bool inclusive = true, AppCompatActivity activity = null)
        {
            activity = activity ?? CrossCurrentActivity.Current.Activity as AppCompatActivity;

            if (activity != null)
            {
                activity.RunOnUiThread(async () =>
                {
                    await _navigationHelperLock.WaitAsync();

                    // Non-inclusive needs at least two entries, so one stays on the stack.
                    var realCount = !inclusive ? 1 : 0;

                    if (activity.SupportFragmentManager.BackStackEntryCount > realCount)
                    {
                        var flag = inclusive ? FragmentManager.PopBackStackInclusive : 0;
                        // Pops only when an entry with this id is on the back stack.
                        var hasEntry = HasBackStackEntry(activity.SupportFragmentManager, fragmentId);
                        if (hasEntry)
                        {
                            try
                            {
                                activity.SupportFragmentManager.PopBackStackImmediate(fragmentId, flag);
                            }
                            catch (IllegalStateException)
                            {
                                _savedPopList.Add(new NavigationHelperStack { Id = fragmentId, Flags = flag });
                            }
                        }
                    }

                    _navigationHelperLock.Release();
                });
            }
        }

        /// <summary>
        ///     Pop the all the way back to a specific fragment.
        /// </summary>
        /// <param name="fragmentName">Tag of the fragment to pop to</param>
        /// <param name="inclusive">If false, will pop up to but not including the current page, otherwise will will pop up to and including the focused page.</param>
        /// <param name="activity">Activity Hosting this fragment</param>
        public static void PopTo(string fragmentName, bool inclusive = true, AppCompatActivity activity = null)
        {
            activity = activity ?? CrossCurrentActivity.Current.Activity as AppCompatActivity;

            if (activity != null)
            {
                activity.RunOnUiThread(async () =>
                {
                    await _navigationHelperLock.WaitAsync();

                    var realCount = !inclusive ? 1 : 0;

                    if (activity.SupportFragmentManager.BackStackEntryCount > realCount)
                    {
                        var flag = inclusive ? FragmentManager.PopBackStackInclusive : 0;
                        var entry = activity.SupportFragmentManager.FindFragmentByTag(fragmentName);
                        // Pops only when a fragment with this tag is currently added.
                        if (entry != null)
                        {
                            try
                            {
                                activity.SupportFragmentManager.PopBackStackImmediate(fragmentName, flag);
                            }
                            catch (IllegalStateException)
                            {
                                _savedPopList.Add(new NavigationHelperStack { Tag = fragmentName, Flags = flag });
                            }
                        }
                    }

                    _navigationHelperLock.Release();
                });
            }
        }

        /// <summary>
        ///     Pops all the way back to the root.
        /// </summary>
        /// <param name="inclusive">Whether or not to being down to the root fragment as well.</param>
        /// <param name="activity">Activity Hosting this fragment</param>
        public static void PopToRoot(bool inclusive = false, AppCompatActivity activity = null)
        {
            activity = activity ?? CrossCurrentActivity.Current.Activity as AppCompatActivity;

            if (activity != null)
            {
                activity.RunOnUiThread(async () =>
                {
                    await _navigationHelperLock.WaitAsync();

                    if (activity.SupportFragmentManager.BackStackEntryCount > 0)
                    {
                        var flag = inclusive ? FragmentManager.PopBackStackInclusive : 0;
                        // Index 0 is the oldest entry. Non-inclusive keeps it; inclusive clears
                        // the whole stack.
                        var entry = activity.SupportFragmentManager.GetBackStackEntryAt(0);
                        try
                        {
                            activity.SupportFragmentManager.PopBackStackImmediate(entry.Id, flag);
                        }
                        catch (IllegalStateException)
                        {
                            _savedPopList.Add(new NavigationHelperStack { Id = entry.Id, Flags = flag });
                        }
                    }

                    _navigationHelperLock.Release();
                });
            }
        }

        /// <summary>
        /// Linear scan over the back stack entry ids.
        /// </summary>
        private static bool HasBackStackEntry(FragmentManager manager, int id)
        {
            for (var i = 0; i < manager.BackStackEntryCount; i++)
            {
                if (manager.GetBackStackEntryAt(i).Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replays pops that were refused earlier. It does nothing when none are saved.
        /// </summary>
        public static void PopIfPending(AppCompatActivity activity = null)
        {
            activity = activity ?? CrossCurrentActivity.Current.Activity as AppCompatActivity;

            if (_savedPopList != null && _savedPopList.Count > 0 && activity != null)
            {
                activity.RunOnUiThread(async () =>
                {
                    await _navigationHelperLock.WaitAsync();

                    // Newest saved pop runs first. Reverse changes the list in place, and the list
                    // is replaced afterwards.
                    _savedPopList.Reverse();
                    foreach (var fragment in _savedPopList)
                    {
                        // Never pops when one entry or fewer remains.
                        if (activity.SupportFragmentManager.BackStackEntryCount > 1)
                        {
                            try
                            {
                                // int.MinValue is the default Id, so it marks a pop saved by tag.
                                if (fragment.Id != int.MinValue)
                                {
                                    activity.SupportFragmentManager.PopBackStackImmediate(fragment.Id, fragment.Flags);
                                }
                                else
                                {
                                    activity.SupportFragmentManager.PopBackStackImmediate(fragment.Tag, fragment.Flags);
                                }
                            }
                            catch (IllegalStateException) { }
                        }
                    }

                    // Cleared even when a replay threw or was skipped, so each saved pop is tried
                    // only once.
                    _savedPopList = new List<NavigationHelperStack>();

                    _navigationHelperLock.Release();
                });
            }
        }
    }

    /// <summary>
    /// One deferred pop. Only Id or Tag is set, and the other keeps its default.
    /// </summary>
    public class NavigationHelperStack
    {
        public string Tag { get; set; } = string.Empty;
        public int Id { get; set; } = int.MinValue;
        public int Flags { get; set; } = int.MinValue;
    }
}
